/*
 * A dated chat message with role flags, sender ids and the sender's network info.
 */
using System;

[Serializable]
public class DC_ChatMessage : DataClass
{
	public long date;
	public bool isMod;
    public bool isKing;
	public string text;
	public string nt;
	public string nid;
	public DC_NetworkInfo networkInfo;
}
