/*
 * Runs the graffiti editor: GraffitiEditShow and GraffitiEditHide events slide its panel and swap
 * the garage panels, and Update tints the spray from a rainbow strip by the color panel's scroll
 * position. The drawing lives in a Texture2D on the graffiti UITexture. Save and Delete both
 * request a key and set flags; when ResponseCustomizeGetKey arrives while waitToken is set, the
 * flags decide whether the PNG is uploaded as multipart form data or a delete URL is requested.
 * Close restores the pixels captured when the editor opened.
 */
using UnityEngine;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Snipe;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using CyroNor.Utils;

public class UIGraffiti : GameEvent {
	public UIPanel panel;
	public BoxCollider fader;
	public Texture2D rainbow;
	public UIPanel panelColors;
	public UISprite spray;
	public UISlider slider;
	public UITexture graffiti;
	public Texture2D graffitiClear;
	/// <summary>
	/// Pixels of the drawing at the last Show, which Close uses to undo the session.
	/// </summary>
	private Color32[] savedPixels;
	public bool show = false;
	/// <summary>
	/// 0 picks the rainbow color at the panel position, 1 white, 2 black.
	/// </summary>
	private int colorType;
	/// <summary>
	/// Rainbow column used last frame; a change resets colorType to the rainbow.
	/// </summary>
	private int mPos;
	private DC_CustomizeGetKey token;
	private bool waitToken = false;
	private bool sendGraffiti = false;
	private bool deleteGraffiti = false;
	/// <summary>
	/// Seconds the editor has been shown, reset in Show.
	/// </summary>
	private float timer = 0;

	void Start() {
		colorType = 0;
	}

	public override void OnGameEvent(ClientEvent eName, params object[] args) {
		switch (eName) {
		case ClientEvent.GraffitiEditShow:
			GameEventDispatcher.GameEvent(ClientEvent.FriendListHide);
			GameEventDispatcher.GameEvent(ClientEvent.GadgetButtonsHide);
			if (Player.curFriend != null) {
				GameEventDispatcher.GameEvent(ClientEvent.FriendCarsPanelHide);
			} else {
				GameEventDispatcher.GameEvent(ClientEvent.PlayerCarsPanelHide);
			}
			Show();
			break;
		
		case ClientEvent.GraffitiEditHide:
			GameEventDispatcher.GameEvent(ClientEvent.GadgetButtonsShow);
			if (Player.curFriend != null) {
				GameEventDispatcher.GameEvent(ClientEvent.FriendCarsPanelShow);
			} else {
				GameEventDispatcher.GameEvent(ClientEvent.PlayerCarsPanelShow);
			}
			Hide();
			break;

		case ClientEvent.ResponseCustomizeGetKey:
			// Key responses are ignored unless Save or Delete asked for one, and only the first
			// response is acted on.
			if(!waitToken) return;
			waitToken = false;
			token = DataClass.Parse<DC_CustomizeGetKey>(args[0] as CyroNor.ExpandoObject);
			if(sendGraffiti) SendGraffiti();
			if(deleteGraffiti) DeleteGraffiti();
			break;
		}
	}

	public void Show() {
		if (show) {
			return;
		}
		show = true;
		fader.enabled = true;
		timer = 0;
		// Tweens in group 1 slide the panel in and Hide plays group 2 instead; each is restarted
		// from factor 0.
		TweenPosition[] tps = panel.GetComponents<TweenPosition>();
		foreach (TweenPosition tp in tps) {
			if (tp.tweenGroup == 1) {
				tp.tweenFactor = 0f;
				tp.PlayForward();
			}
		}
		// The first time the editor opens, the drawing starts as a copy of the blank texture.
		// Later opens keep the current drawing and snapshot its pixels in savedPixels so Close can
		// restore them.
		if(!graffiti.gameObject.activeSelf) {
			savedPixels = graffitiClear.GetPixels32();
			Texture2D newTexture = new Texture2D(graffitiClear.width, graffitiClear.height);
			newTexture.SetPixels32(savedPixels);
			newTexture.Apply();
			graffiti.mainTexture = newTexture;
			graffiti.gameObject.SetActive(true);
		}
		else savedPixels = (graffiti.mainTexture as Texture2D).GetPixels32();
	}

	public void Hide() {
		show = false;
		fader.enabled = false;
		TweenPosition[] tps = panel.GetComponents<TweenPosition>();
		foreach (TweenPosition tp in tps) {
			if (tp.tweenGroup == 2) {
				tp.tweenFactor = 0f;
				tp.PlayForward();
			}
		}
	}
	
	void Update() {
		if (!show) {
			return;
		}
		timer += Time.deltaTime;
		// Maps the clip offset into 0..349, then onto the rainbow width. C# % keeps the dividend's
		// sign, hence the wrap below; e.g. offset −200 gives −107 % 350 = −107, wrapped to 243,
		// and a 512-px strip gives 243 × 512 / 350 = 355.
		int panelPos = (int)(panelColors.clipOffset.x + 93) % 350;

		if (panelPos < 0) {
			panelPos += 350;
		}

		int pos = panelPos * rainbow.width / 350;

		// Scrolling the rainbow overrides a white or black pick.
		if (mPos != pos) {
			colorType = 0;
			mPos = pos;
		}

		switch (colorType) {
		case 0:
			spray.color = rainbow.GetPixel(pos, 0);
			break;
		case 1:
			spray.color = Color.white;
			break;
		case 2:
			spray.color = Color.black;
			break;
		default:
			break;
		}
	}

	public void SetColorWhite() {
		colorType = 1;
	}

	public void SetColorBlack() {
		colorType = 2;
	}

	public void Close() {
		// Rebuilds the drawing from savedPixels at the current texture's size, discarding strokes
		// made since Show.
		Texture2D newTexture = new Texture2D(graffiti.mainTexture.width, graffiti.mainTexture.height);
		newTexture.SetPixels32(savedPixels);
		newTexture.Apply();
		// The discarded drawing's texture goes with it.
		Destroy(graffiti.mainTexture);
		graffiti.mainTexture = newTexture;
		GameEventDispatcher.GameEvent(ClientEvent.GraffitiEditHide);
	}

	public void Save() {
		// The upload itself happens only when the key response arrives.
		waitToken = true;
		sendGraffiti = true;
		deleteGraffiti = false;
		Request.GetKey();
		GameEventDispatcher.GameEvent(ClientEvent.GraffitiEditHide);
	}

	public void Delete() {
		waitToken = true;
		sendGraffiti = false;
		deleteGraffiti = true;
		Request.GetKey();
		// A blank copy is shown right away, without waiting on the server delete.
		Color32[] pixels = graffitiClear.GetPixels32();
		Texture2D newTexture = new Texture2D(graffitiClear.width, graffitiClear.height);
		newTexture.SetPixels32(pixels);
		newTexture.Apply();
		graffiti.mainTexture = newTexture;
		GameEventDispatcher.GameEvent(ClientEvent.GraffitiEditHide);
	}

	private void DeleteGraffiti() {
		DC_UserInfo userInfo = Player.GetUserInfo();
		// Passes the player's infoUID for both ids, 0 and the received key.
		string url = AppConfig.GetDeleteImagePath(userInfo.infoUID, userInfo.infoUID, 0, token.key);
		// The request is fired and its result is not checked.
		new WWW(url);
	}

	private void SendGraffiti() {
		DC_UserInfo userInfo = Player.GetUserInfo();
		DC_UserInfo targetInfo = Player.GetUserInfo();
		if (Player.curFriend != null) {
			targetInfo = Player.curFriend.userInfo;
		}
		// Targets the friend being viewed if any, otherwise the player; the last argument says
		// whether more than 10 seconds passed since Show.
		string url = AppConfig.GetDrawingImageUploadPath(userInfo.infoUID, targetInfo.infoUID, 0, token.key, timer>10);
		SendImage(url);
	}

	private void SendImage(string url) {
		Texture2D sendTex = graffiti.mainTexture as Texture2D;

		// The body is the multipart header, the PNG bytes and the closing boundary copied back to
		// back, and the same boundary goes into the Content-Type header.
		byte[] imageData = sendTex.EncodeToPNG();

		string formDataBoundary = "---------------------------7d76d1b56035e";
		string formHeader = "--" + formDataBoundary + "\r\n" +
		                    "Content-Disposition: form-data; name=\"file\"; filename=\"picture.png\"\r\n" +
		                    "Content-Type: image/png\r\n\r\n";
		string formFooter = "\r\n--" + formDataBoundary + "\r\n";

		byte[] formHeaderData = System.Text.Encoding.ASCII.GetBytes(formHeader);
		byte[] formFooterData = System.Text.Encoding.ASCII.GetBytes(formFooter);
		byte[] dataForServer = new byte[formHeaderData.Length + imageData.Length + formFooterData.Length];

		int pos = 0;
		formHeaderData.CopyTo(dataForServer, pos);
		pos += formHeaderData.Length;
		imageData.CopyTo(dataForServer, pos);
		pos += imageData.Length;
		formFooterData.CopyTo(dataForServer, pos);
		new WWW(url, dataForServer, new Dictionary<string, string> { { "Content-Type", "multipart/form-data; boundary=" + formDataBoundary } });
	}
}
