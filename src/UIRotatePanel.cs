/*
 * Steps the garage camera between preset views. Each SceneSetted event records the scene type, and
 * NextScene requests the next view in that type's loop. The same event fades the screenshot button
 * in only while Player.curFriend is null.
 */
using UnityEngine;

using CyroNor;

public class UIRotatePanel : GameEvent
{
    public UIPanel buttonRotate;
    public UIPanel buttonScreenShot;

	private GarageSceneType type;
        
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.SceneSetted :
			type = (GarageSceneType)(int)args[0];

            if (Player.curFriend == null)
                buttonScreenShot.GetComponent <TweenAlpha>().PlayForward();
            else
                buttonScreenShot.GetComponent<TweenAlpha>().PlayReverse();

			break;
		}
	}
	
	public void NextScene()
	{
		// Car views loop front, angle, side; vinyl views loop side, angle, front. Any other scene
		// type sends nothing.
		switch (type)
		{
		case GarageSceneType.CarFront :
			GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarAngle);
			break;
		case GarageSceneType.CarAngle :
			GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarSide);
			break;
		case GarageSceneType.CarSide :
			GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
			break;
			
		case GarageSceneType.VinylsSide :
			GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.VinylsAngle);
			break;
		case GarageSceneType.VinylsAngle :
			GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.VinylsFront);
			break;
		case GarageSceneType.VinylsFront :
			GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.VinylsSide);
			break;
		}
	}
	
	public void ShowPhotoMagazine()
	{
		CyroNor.PhotoMagazineWindow.Show();
	}
}
