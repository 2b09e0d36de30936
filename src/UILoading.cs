/*
 * Loading indicator that queues WWW requests from LoadingAdd events and stays visible until each
 * one is finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class UILoading : GameEvent
{
	public UIPanel panel;
	
	public List<WWW> loaders;
	
	// Use this for initialization
	void Start ()
	{
		Hide();
	}
	
	public override void OnGameEvent (ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.LoadingAdd:
			if (loaders == null)
			{
				loaders = new List<WWW>();
			}
			
			loaders.Add((WWW)args[0]);
			
			Show();
			break;
		}
	}
	
	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
	}
	
	public void Hide()
	{
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	void Update()
	{
		if (loaders == null || loaders.Count == 0)
			return;
		
		try
		{
			// Only the head is checked, so at most one request leaves per frame; a request whose
			// check throws is dropped as if finished.
			if (loaders[0].isDone)
			{
				loaders.RemoveAt(0);
			}
		
		}
		catch
		{
			loaders.RemoveAt(0);
		}
		
		if (loaders.Count == 0)
		{
			Hide();
		}
	}
}
