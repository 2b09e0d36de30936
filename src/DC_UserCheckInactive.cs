/*
 * Pairs each network id with an active flag, read from a parsed list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DC_UserCheckInactive : DataClass
{
	public List<DC_UserCheckInactiveItem> list;
}

[Serializable]
public class DC_UserCheckInactiveItem
{
	public string networkid;
	public bool active;
}
