/*
 * Holds a single list of string entries and nothing else.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DC_FriendGetEnergyInvites : DataClass
{
    public List<string> list;
}
