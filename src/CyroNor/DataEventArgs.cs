using System;

namespace CyroNor
{
	/// <summary>Carries a server message (or null) to the handlers of client and server events.</summary>
	public class DataEventArgs : EventArgs
	{
		public ExpandoObject Data;

		public DataEventArgs(ExpandoObject data)
		{
			Data = data;
		}
	}
}
