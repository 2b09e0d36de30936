/*
 * Carries a single key string, filled by DataClass.Parse like the other payloads.
 */
using System;

[Serializable]
public class DC_CustomizeGetKey : DataClass
{
	public string key;
}
