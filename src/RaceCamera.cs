/*
 * On Awake, sizes the orthographic camera so that one world unit matches one screen pixel and its
 * bottom edge sits at y=0. It also enables the audio listener only when sound is on.
 */
using UnityEngine;
using CyroNor.TunerLife;

public class RaceCamera : MonoBehaviour {
    void Awake() {
		// Integer division: a 1081-pixel screen gives size 540.
		GetComponent<Camera>().orthographicSize = Screen.height / 2;
		GetComponent<Camera>().transform.position = new Vector3(0, GetComponent<Camera>().orthographicSize, GetComponent<Camera>().transform.position.z);

        GetComponent<AudioListener>().enabled = MainApp.sound;
	}
}
