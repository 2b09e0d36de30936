using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyroNor;
using CyroNor.TunerLife;

/// <summary>
/// The chat window: the channels, the joined channel's messages as rows, the line the player says
/// and the notice of the player's mute.
/// </summary>
public class UIChat : GameEvent
{
	public UILabel labelChannels;
	public UILabel labelChannel;
	public Transform rootMessages;
	public UIChatMessageItem item;
	public UILabel labelMuted;

	private List<UIChatMessageItem> mRows = new List<UIChatMessageItem>();
	private Dictionary<string, int> mChannelIDs = new Dictionary<string, int>();
	// The chat module raises its events on the socket thread; they are handled in Update, in the order they came.
	private Queue<System.Action> mServerEvents = new Queue<System.Action>();

	/// <summary>
	/// True when the player is a chat moderator, who may mute other players.
	/// </summary>
	public static bool playerModer
	{
		get { return Player.instance != null && Player.instance.data != null && Player.instance.data.userInfo != null && Player.instance.data.userInfo.isModerator; }
	}

	protected override void Awake()
	{
		base.Awake();
		Global.Server.ChatChannelList += OnChannelList;
		Global.Server.ChatInitialMessagesReceived += OnInitialMessages;
		Global.Server.ChatMessageReceived += OnMessage;
	}

	void Start()
	{
		item.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		Global.Server.ChatChannelList -= OnChannelList;
		Global.Server.ChatInitialMessagesReceived -= OnInitialMessages;
		Global.Server.ChatMessageReceived -= OnMessage;
	}

	void Update()
	{
		lock(mServerEvents)
		{
			while(mServerEvents.Count > 0)
				mServerEvents.Dequeue()();
		}
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch(eName)
		{
		case ClientEvent.SceneSetted:
			if((GarageSceneType)(int)args[0] == GarageSceneType.Chat)
				Global.Server.Chat.RequestChannelList();
			break;
		case ClientEvent.ResponseChatGetNetworkInfo:
			// The rows of that player get their name now.
			foreach(UIChatMessageItem row in mRows)
			{
				if(row.user.networkInfo.id == ((DC_NetworkInfo)args[0]).id)
					SetRow(row, row.msg);
			}
			break;
		case ClientEvent.ResponseChatMute:
			DC_ChatMute mute = DataClass.Parse<DC_ChatMute>((ExpandoObject)args[0]);
			foreach(UIChatMessageItem row in mRows)
			{
				if(row.msg.nid == mute.nid && row.msg.nt == mute.nt)
					row.Mute();
			}
			break;
		case ClientEvent.ResponseChatMuted:
			labelMuted.text = DataClass.Parse<DC_ChatMute>((ExpandoObject)args[0]).msg;
			break;
		}
	}

	/// <summary>
	/// Joins the channel of that name.
	/// </summary>
	public void SetChannel(string name)
	{
		labelChannel.text = name;
		Global.Server.Chat.Channel = mChannelIDs[name];
	}

	public void Say(string text)
	{
		Request.ChatSay(text);
	}

	private void OnChannelList(DataEventArgs e)
	{
		lock(mServerEvents)
			mServerEvents.Enqueue(() => ShowChannels((ArrayList)e.Data["channels"]));
	}

	private void OnInitialMessages(DataEventArgs e)
	{
		lock(mServerEvents)
			mServerEvents.Enqueue(() => ShowMessages((ArrayList)e.Data["messages"]));
	}

	private void OnMessage(DataEventArgs e)
	{
		lock(mServerEvents)
			mServerEvents.Enqueue(() => AddRow(DataClass.Parse<DC_ChatMessage>(e.Data)));
	}

	/// <summary>
	/// The first time the list comes, the first channel is joined.
	/// </summary>
	private void ShowChannels(ArrayList list)
	{
		mChannelIDs.Clear();
		foreach(ExpandoObject channel in list)
			mChannelIDs[(string)channel["name"]] = (int)channel["id"];
		labelChannels.text = string.Join(", ", mChannelIDs.Keys);
		if(Global.Server.Chat.Channel < 0)
			SetChannel((string)((ExpandoObject)list[0])["name"]);
	}

	private void ShowMessages(ArrayList list)
	{
		Lib.RemoveObjects(rootMessages);
		mRows.Clear();
		foreach(ExpandoObject message in list)
		{
			DC_ChatMessage msg = DataClass.Parse<DC_ChatMessage>(message);
			if(msg.networkInfo != null)
				User.SetUserNetInfo(msg.networkInfo);
			AddRow(msg);
		}
	}

	private void AddRow(DC_ChatMessage msg)
	{
		UIChatMessageItem row = Lib.AddObject<UIChatMessageItem>(item, rootMessages, true);
		mRows.Add(row);
		SetRow(row, msg);
		rootMessages.GetComponent<UIGrid>().Reposition();
		// A sender seen for the first time is asked for by name.
		if(row.user.networkInfo.first_name == null)
			Request.GetNetworkInfo(msg.nid, msg.nt);
	}

	private void SetRow(UIChatMessageItem row, DC_ChatMessage msg)
	{
		DC_User user = User.GetUser(msg.nid, msg.nt);
		msg.networkInfo = user.networkInfo;
		row.SetData(msg, user);
	}
}
