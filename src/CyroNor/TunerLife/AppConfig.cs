namespace CyroNor.TunerLife
{
	/// <summary>
	/// Addresses read from the game config, and the image paths built from them. The client
	/// folder and the upload server address end with "/"; the resource server address does not.
	/// </summary>
	public static class AppConfig
	{
		public static string ClientServerAddress = string.Empty;
		public static string ResourceServerAddress = string.Empty;
		public static string UploadServerAddress = string.Empty;
		public static string serverHost = string.Empty;
		public static int serverPort;
		public static string locale = string.Empty;

		/// <summary>
		/// Shop pictures and other files of the localised client folder.
		/// </summary>
		public static string ClientPath
		{
			get { return ClientServerAddress; }
		}

		/// <summary>
		/// Client files kept on the resource server: cars, parts, bots and photo magazine girls.
		/// </summary>
		public static string AssetsPath
		{
			get { return ResourceServerAddress + "/client/"; }
		}

		public static string TutorialSoundsPath
		{
			get { return AssetsPath + "sounds/tutorial/"; }
		}

		/// <summary>
		/// A car body in one view and colour, e.g. model 12, view "side", colour 3 gives
		/// AssetsPath + "cars/12/side_3.png"; small pictures end with "_small.png".
		/// </summary>
		public static string GetCarSpritePath(int model_id, string view, int color_id, bool small)
		{
			return AssetsPath + "cars/" + model_id + "/" + view + "_" + color_id + (small ? "_small" : string.Empty) + ".png";
		}

		/// <summary>
		/// The wheels of a car in one view, e.g. model 12, view "angle", disk 5 gives
		/// AssetsPath + "cars/12/angle_wheel_5.png".
		/// </summary>
		public static string GetWheelsSpritePath(int model_id, string view, int wheel_id, bool small)
		{
			return AssetsPath + "cars/" + model_id + "/" + view + "_wheel_" + wheel_id + (small ? "_small" : string.Empty) + ".png";
		}

		/// <summary>
		/// A player's vinyl as drawn for one view (2 front, 3 angle, 4 side), kept with the
		/// uploads in folders of 10000 ids like the graffiti: user 123456, vinyl 7, view 4 gives
		/// UploadServerAddress + "upload/vinyl/12/123456_7_4.png".
		/// </summary>
		public static string GetVinylImagePath(string user_id, int vinyl_id, int view)
		{
			int id;
			int.TryParse(user_id, out id);
			return UploadServerAddress + "upload/vinyl/" + (id / 10000) + "/" + user_id + "_" + vinyl_id + "_" + view + ".png";
		}

		/// <summary>
		/// Upload of a drawing made by one player on another's car (graffiti slot 0 is shown in
		/// the garage as "upload/custom/&lt;folder&gt;/&lt;target&gt;_0.png"). The key comes from
		/// customize.getKey; long_drawing is set when the editor was open for more than 10 s.
		/// </summary>
		public static string GetDrawingImageUploadPath(int user_id, int target_id, int slot, string key, bool long_drawing)
		{
			return UploadServerAddress + "upload.php?uid=" + user_id + "&target=" + target_id + "&slot=" + slot + "&key=" + System.Uri.EscapeDataString(key ?? string.Empty) + "&long=" + (long_drawing ? 1 : 0);
		}

		public static string GetDeleteImagePath(int user_id, int target_id, int slot, string key)
		{
			return UploadServerAddress + "delete.php?uid=" + user_id + "&target=" + target_id + "&slot=" + slot + "&key=" + System.Uri.EscapeDataString(key ?? string.Empty);
		}
	}
}
