/*
 * Three label components that show today's day, localized month name and year when they start.
 */
using UnityEngine;
using System;
using CyroNor.Utils;

[RequireComponent(typeof(UILabel))]
public class UILabelDay : MonoBehaviour 
{
	void Start() 
	{
		var label = this.gameObject.GetComponent<UILabel>();
		label.text = DateTime.Now.Day.ToString();
	}
}


[RequireComponent(typeof(UILabel))]
public class UILabelMonth : MonoBehaviour 
{
	void Start() 
	{
		var label = this.gameObject.GetComponent<UILabel>();
		// DateTime months run from 1 to 12, so January reads PHOTO_MAGAZINE_MONTH_0 and December
		// reads PHOTO_MAGAZINE_MONTH_11.
		string month_key = "PHOTO_MAGAZINE_MONTH_" + (DateTime.Now.Month-1).ToString();
		label.text = LocaleManager.GetString(month_key);
	}
}


[RequireComponent(typeof(UILabel))]
public class UILabelYear : MonoBehaviour 
{
	void Start() 
	{
		var label = this.gameObject.GetComponent<UILabel>();
		label.text = DateTime.Now.Year.ToString();
	}
}
