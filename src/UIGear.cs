/*
 * Lets the player set the car's top speed by dragging a handle along a track of Sectors.
 * UpdateGear places the handle from the car's current limit. Update drags the handle under the
 * mouse, clamps it, snaps its height to the sector below it and shows the matching speed.
 * Releasing at a new speed opens a dialog: Yes sends the value, No puts the handle back.
 */
using UnityEngine;
using System.Collections.Generic;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Utils;

public class UIGear : GameEvent {
	
	[System.Serializable]
	public class Sector
	{
		public int x1;
		public int x2;
		public int y;
	}
	
	public Transform heandler;
	public UILabel labelSpeed;
	public Texture dialogIcon;

    public List<Sector> sectors;
	
	private bool over;
	private bool down;
	private int mask;
	private Vector3 lastMousePosition;
	private DC_CarData car;
	private float halfPath;
	private float deltaSpeed;
	private int setSpeed;
	
	void Start()
	{
		mask = 1 << heandler.gameObject.layer;
		// Moving the handle by halfPath, the left end of the first sector, changes the speed by a
		// tenth of modelMaxSpeed.
		halfPath = sectors[0].x1;
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.PlayerDataChanged:
			UpdateGear();
			break;
		}
	}
	
	public void UpdateGear()
	{
		car = Player.instance.currentCar;
		
		halfPath = sectors[0].x1;
		// deltaSpeed counts tenths of the model speed that have been removed. With model 200 and
		// limit 180 it is 20/20 = 1, so the handle sits near halfPath.
		deltaSpeed = (float)(car.modelMaxSpeed - car.maxSpeed) / (car.modelMaxSpeed / 10f);
		Vector3 pos = heandler.localPosition;
		pos.x = halfPath * deltaSpeed;
		if (deltaSpeed > 0)
		{
			pos.x -= 0.5f;
		}
		else
		{
			pos.x += 0.5f;
		}
		heandler.localPosition = pos;
		labelSpeed.text = TextUtil.GetMaxSpeed(car);
	}
	
	void Update()
	{
		// Nothing happens until UpdateGear has cached a car.
		if (car == null)
		{
			return;
		}
		over = false;
		RaycastHit hit;
		if (Physics.Raycast(UICamera.currentCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, mask))
		{
			if (hit.collider.transform == heandler)
			{
				over = true;
			}
		}
		
		if (over && Input.GetMouseButtonDown(0) && Player.curFriend == null)
		{
			down = true;
			lastMousePosition = Input.mousePosition;
		}
		
		Vector3 pos = heandler.localPosition;
		if (down)
		{
			float delta = lastMousePosition.x - Input.mousePosition.x;
			lastMousePosition = Input.mousePosition;
			pos.x -= delta;
		}
		// Clamping reads sectors[0] and sectors[3], so the list needs at least four entries
		// ordered along x.
		if (pos.x < sectors[0].x1)
		{
			pos.x = sectors[0].x1;
		}
		if (pos.x > sectors[3].x2)
		{
			pos.x = sectors[3].x2;
		}
		
		foreach (Sector sector in sectors)
		{
			if (pos.x >= sector.x1 && pos.x <= sector.x2)
			{
				pos.y = sector.y;
				break;
			}
		}
		
		heandler.localPosition = pos;
		
		// This is the inverse of UpdateGear: at pos.x == halfPath with model 200, the label reads
		// 200 - 20 = 180.
		int speed = car.modelMaxSpeed - (int)(pos.x/halfPath * (car.modelMaxSpeed / 10f));
		labelSpeed.text = TextUtil.GetMaxSpeedInt(speed);
		
		if (down && Input.GetMouseButtonUp(0))
		{
			down = false;
			// setSpeed starts at 0 and is stored before the dialog opens. After Yes, a release at
			// the same speed opens nothing.
			if (setSpeed != speed)
			{
				setSpeed = speed;
				Select();
			}
		}
	}
	
	public void Select()
	{
		DC_DialogData data = new DC_DialogData();
        data.title = LocaleManager.GetString("SET_MAX_SPEED_WIN_HEADER");
        data.text = LocaleManager.GetString("SET_MAX_SPEED_WIN_TEXT");
        data.price = LocaleManager.GetString("SET_MAX_SPEED_WIN_PRICE");
		data.icon = dialogIcon;
		data.iconBorder = false;
		data.textYes = LocaleManager.GetString("BTN_MSG_WINDOW_APPLY");
		data.textNo = LocaleManager.GetString("BTN_MSG_WINDOW_CANCEL");
		data.callBackYes = SetMaxSpeed;
		data.callBackNo = ResetSpeed;
		GameEventDispatcher.GameEvent(ClientEvent.WindowDialogShow, data);
	}
	
	private void SetMaxSpeed()
	{
		Request.SetMaxSpeed(setSpeed);
	}
	
	/// <summary>
	/// Cancel moves the handle back to the car's stored limit and syncs setSpeed with it.
	/// </summary>
	private void ResetSpeed()
	{
		UpdateGear();
		setSpeed = car.maxSpeed;
	}
}
