/*
 * Picks the login screen language from the saved preference or else the system language, then
 * saves it and broadcasts LocaleSelect. It then downloads the matching login strings and refreshes
 * every LocaleLabel in the scene. SetRU and SetEN switch the language directly.
 */
using UnityEngine;
using System.Collections;

public class UILoginLocalization : MonoBehaviour
{
	public static string localization;
	
	public UILabel labelLoc;
	
	// Use this for initialization
	void Start ()
	{
		if (PlayerPrefs.HasKey("localization"))
		{
			localization = PlayerPrefs.GetString("localization", "en");
		}
		else
		{
			// Only five languages map to a code; any other system language falls back to "en".
			switch (Application.systemLanguage)
			{
			case SystemLanguage.Russian:
				localization = "ru";
				break;
			case SystemLanguage.German:
				localization = "de";
				break;
			case SystemLanguage.French:
				localization = "fr";
				break;
			case SystemLanguage.Spanish:
				localization = "es";
				break;
			case SystemLanguage.English:
			default:
				localization = "en";
				break;
			}
		}
		
		SetLocale();
	}
	
	public void SetRU()
	{
		localization = "ru";
		SetLocale();
	}
	
	public void SetEN()
	{
		localization = "en";
		SetLocale();
	}
	
	private void SetLocale()
	{
		labelLoc.text = localization.ToUpper();
		GameEventDispatcher.GameEvent(ClientEvent.LocaleSelect, localization);
		
        PlayerPrefs.SetString("localization", localization);
        PlayerPrefs.Save();

        // Each call starts a new download, so every language switch fetches the strings again.
        StartCoroutine(WaitForLoadLocaleStrings());
	}

    IEnumerator WaitForLoadLocaleStrings()
    {
        string url = "http://cdn.game-content.example/tl2/mobile_dev/locale/" + localization + "/login.properties";

        WWW loader = new WWW(url);

        yield return loader;

        // On a failed download the current locale strings stay in place; the loader is disposed
        // either way.
        if (loader.isDone && loader.error == null)
        {
            CyroNor.Utils.LocaleManager.SetLocaleData(loader.text);
            LocaleLabel[] labels = FindObjectsOfType<LocaleLabel>();
            foreach (var label in labels)
            {
                label.SetText(false);
            }
        }

        loader.Dispose();
    }
}
