/*
 * Plain serializable holder for a message's title, text and error strings.
 */
using UnityEngine;
using System;

[Serializable]
public class DC_Message
{
	public string title;
	public string text;
	public string error;
}
