/*
 * A chat entry with date, text, sender ids, role flags and a remove flag.
 */
using System;

[Serializable]
public class DC_ChatAdd : DataClass
{
	public bool isKing;
	public bool isMod;
	public long date;
	public string text;
	public string nt;
	public string nid;
	public bool remove;
}
