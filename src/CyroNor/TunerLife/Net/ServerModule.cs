/*
 * Base for server modules. The constructor subscribes to the server's DataReceived, and each
 * non-null payload goes to OnResponse, which subclasses override to route by message type.
 */
using System.Dynamic;

namespace CyroNor.TunerLife.Net
{
	public class ServerModule
	{
		protected Server mServer;

		public ServerModule(Server server)
		{
			mServer = server;
			mServer.DataReceived += DataReceived;
		}

		private void DataReceived(DataEventArgs e)
		{
			if(e != null && e.Data != null)
			{
				OnResponse(e.Data);
			}
		}

		protected virtual void OnResponse(ExpandoObject data)
		{
		}
	}
}
