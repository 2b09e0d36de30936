namespace CyroNor.TunerLife.Net
{
	/// <summary>
	/// Group chat: the channel list, the player's channel, messages and mutes. The commands go
	/// out on the chat connection; replies and pushes are raised as the Server's Chat* events.
	/// </summary>
	public class Chat : ServerModule
	{
		private int mChannel = -1;

		public Chat(Server server) : base(server)
		{
		}

		/// <summary>
		/// The channel the player chose, -1 before any. Setting it asks the server to move the
		/// player there; the channel is asked for again whenever the channel list comes, so it is
		/// kept across chat reconnections.
		/// </summary>
		public int Channel
		{
			get { return mChannel; }
			set
			{
				mChannel = value;
				RequestChannel();
			}
		}

		public void RequestChannelList()
		{
			mServer.Request("chat.getChannels");
		}

		private void RequestChannel()
		{
			ExpandoObject data = new ExpandoObject();
			data["id"] = mChannel;
			mServer.Request("chat.setChannel", data);
		}

		protected override void OnResponse(ExpandoObject data)
		{
			bool ok = (string) data["errorCode"] == "ok";
			switch((string) data["type"])
			{
				case "chat.getChannels":
					if(ok)
					{
						mServer.DispatchEvent(mServer.ChatChannelList, data);
						if(mChannel >= 0)
							RequestChannel();
					}
					break;

				case "chat.setChannel":
					if(!ok)
					{
						mServer.DispatchEvent(mServer.ChatChannelChangeError, data);
						break;
					}
					mServer.DispatchEvent(mServer.ChatChannelChanged, data);
					// The reply may carry the channel's latest messages.
					if(data.HasMember("messages"))
						mServer.DispatchEvent(mServer.ChatInitialMessagesReceived, data);
					break;

				case "chat.add":
					mServer.DispatchEvent(mServer.ChatMessageReceived, data);
					break;

				case "chat.mute":
					mServer.DispatchEvent(ok ? mServer.ChatUserMuted : mServer.ChatMuteError, data);
					break;

				case "chat.muted":
					mServer.DispatchEvent(mServer.ChatMuted, data);
					break;
			}
		}
	}
}
