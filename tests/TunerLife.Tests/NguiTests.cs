/*
 * Checks NGUI pieces built in code against the frame loop. The message window opens on a game
 * event, fills its title and message, and closes through an OK button wired to Hide, running the
 * close callback it was given. A second test plays and resets a tween that sits under an object
 * with no tween of its own. The constructor resets the engine loop, so each test starts without
 * objects left by others.
 */
using System;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class NguiTests
	{
		public NguiTests()
		{
			EngineLoop.Reset();
		}

		/// <summary>
		/// Creates a child panel carrying the alpha and scale tweens that a window fades and scales
		/// with.
		/// </summary>
		static UIPanel Panel(string name, Transform parent)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.AddComponent<TweenAlpha>();
			go.AddComponent<TweenScale>();
			return go.AddComponent<UIPanel>();
		}

		[Fact]
		public void MessageWindowShowsTheSentMessageAndItsButtonClosesIt()
		{
			// The message window as its prefab wires it: two fading panels, two labels, an OK button calling Hide.
			GameObject root = new GameObject("MessageWindow");
			UIMessageWindow window = root.AddComponent<UIMessageWindow>();
			window.panel = Panel("Panel", root.transform);
			window.panelFader = Panel("Fader", root.transform);
			window.labelTitle = new GameObject("Title").AddComponent<UILabel>();
			window.labelMessage = new GameObject("Message").AddComponent<UILabel>();
			UIButton ok = new GameObject("ButtonOK").AddComponent<UIButton>();
			ok.onClick.Add(new EventDelegate(window.Hide));
			// This first frame lets the window start; until shown, its panel stays at alpha 0.
			EngineLoop.RunFrame();
			Assert.Equal(0f, window.panel.alpha);

			bool closed = false;
			DC_Message message = new DC_Message { title = "Garage", text = "The car is yours" };
			// The event passes the message and an Action that the window calls once it is closed.
			GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, message, new Action(() => closed = true));
			EngineLoop.RunFrame();

			Assert.Equal("Garage", window.labelTitle.text);
			Assert.Equal("The car is yours", window.labelMessage.text);
			Assert.Equal(1f, window.panel.alpha);
			Assert.Equal(1f, window.panelFader.alpha);

			// Sends OnClick the way NGUI delivers a click; the button's onClick list then calls
			// Hide.
			ok.gameObject.SendMessage("OnClick");
			EngineLoop.RunFrame();

			Assert.True(closed);
			Assert.Equal(0f, window.panel.alpha);
			Assert.Equal(0f, window.panelFader.alpha);
		}

		[Fact]
		public void TweensBelowAnObjectWithNoTweenOfItsOwnPlayAndResetWithIt()
		{
			// As the race's result window: a parent with no tween, its labels fading in.
			GameObject root = new GameObject("Results");
			TweenAlpha fade = new GameObject("Label").AddComponent<TweenAlpha>();
			fade.transform.SetParent(root.transform, false);

			CyroNor.Utils.NGUIUtil.PlayAllTweensRecursively(root);
			// The tween is expected at its end (factor 1) straight after Play, with no frame run.
			Assert.Equal(1f, fade.tweenFactor);
			CyroNor.Utils.NGUIUtil.ResetAllTweensRecursively(root);
			Assert.Equal(0f, fade.tweenFactor);
		}
	}
}
