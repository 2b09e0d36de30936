/*
 * Carries a mute message text together with the nid and nt values.
 */
using System;

[Serializable]
public class DC_ChatMute : DataClass
{
    public string msg;
    public string nid;
    public string nt;
}
