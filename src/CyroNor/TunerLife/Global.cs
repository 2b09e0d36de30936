using System.Globalization;
using System.Xml;
using CyroNor.Social;
using CyroNor.TunerLife.Net;

namespace CyroNor.TunerLife
{
	/// <summary>
	/// State shared across scenes: the server connection, settings from the config and the
	/// race being set up.
	/// </summary>
	public static class Global
	{
		public static Server Server;
		public static UnitySocialAPIProvider mGameCenterSocialProvider;

		/// <summary>
		/// Appended to upload URLs so a changed image is fetched again; set once per run.
		/// </summary>
		public static string AntiCacheURLSuffix = string.Empty;
		public static string WALL_POST_IMAGES_PATH = string.Empty;
		public static XmlElement postImagesConfig;

		/// <summary>
		/// Money figures are grouped by thousands with a space and shown without fractions:
		/// 12500 with "N" gives "12 500".
		/// </summary>
		public static readonly NumberFormatInfo MoneyFormatter = new NumberFormatInfo { NumberGroupSeparator = " ", NumberDecimalDigits = 0 };

		public static string challenge_user_network_id = string.Empty;
		public static string challenge_user_network_type = string.Empty;
		public static bool race_distance_long;
		public static int race_bet;
		public static bool race_bet_eur;
		public static bool mAcceptChallenge;
		public static int RepetiteveRaceWinsCount;
		public static bool ignore_daily_bonus;

		/// <summary>
		/// Reputation at which a level starts: level n needs 50 * n * (n - 1), so level 1 starts
		/// at 0, level 2 at 100, level 3 at 300 and level 4 at 600.
		/// </summary>
		public static int CalculateUserLevelLimit(int level)
		{
			return 50 * level * (level - 1);
		}

		/// <summary>
		/// The highest level whose limit the reputation has reached; at least 1.
		/// </summary>
		public static int CalculateUserLevel(int reputation)
		{
			int level = 1;
			while (reputation >= CalculateUserLevelLimit(level + 1))
				level++;
			return level;
		}
	}
}
