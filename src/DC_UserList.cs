/*
 * Holds a channel id and its chat messages, each parsed from a list item.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DC_UserList : DataClass
{
	public int channelID;
	public List<DC_ChatMessage> msgs;
}
