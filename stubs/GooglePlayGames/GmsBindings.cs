// Stand-in for the Google Play services Java bindings (Com.Google.Android.Gms) that src/Com/Google names.
namespace Com.Google.Android.Gms.Common.Api
{
	/// <summary>
	/// A connection to Google Play services; there is none off a phone, and nothing here opens one.
	/// </summary>
	public class GoogleApiClient
	{
	}

	/// <summary>
	/// A result still to come from Google Play services.
	/// </summary>
	public class PendingResult<R>
	{
	}

	/// <summary>
	/// The outcome of a Google Play services call.
	/// </summary>
	public class Status
	{
	}
}

namespace Com.Google.Android.Gms.Games.Stats
{
	/// <summary>
	/// The player-stats answer of Stats.loadPlayerStats.
	/// </summary>
	public class Stats_LoadPlayerStatsResultObject
	{
	}
}
