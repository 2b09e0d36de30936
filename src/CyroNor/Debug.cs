using System;

namespace CyroNor
{
	/// <summary>The game's log: each call writes its arguments on one line.</summary>
	public static class Debug
	{
		public static void Log(params object[] args)
		{
			Console.WriteLine(string.Join(" ", args));
		}

		public static void LogWarning(params object[] args)
		{
			Log("Warning:", string.Join(" ", args));
		}

		public static void LogError(params object[] args)
		{
			Log("Error:", string.Join(" ", args));
		}
	}
}
