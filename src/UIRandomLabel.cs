/*
 * Shows the localized string of one randomly chosen key from texts when the label starts.
 */
using UnityEngine;

using CyroNor;
using CyroNor.Utils;

[RequireComponent(typeof(UILabel))]
public class UIRandomLabel : MonoBehaviour
{
	public string[] texts;
	
	void Start()
	{
		int index = Random.Range(0, texts.Length);

		GetComponent<UILabel>().text = LocaleManager.GetString(texts[index]);
	}
}
