/*
 * Menu button handlers: LoadLevel shows an Appodeal ad and then loads the PreGame scene. The
 * others open the Chartboost more-apps screen or social pages in the browser.
 */
using UnityEngine;
using AppodealAds.Unity.Api;
using ChartboostSDK;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
	public void LoadLevel()
	{
		Appodeal.show (131);
		Application.LoadLevel ("PreGame");
	}

	public void MoreG ()
	{
		Chartboost.showMoreApps (CBLocation.HomeScreen);
	}

	public void Facebook ()
	{
		Application.OpenURL ("https://www.facebook.com/example.game/");
	}

	public void Twitter ()
	{
		Application.OpenURL ("https://twitter.com/examplegame");
	}

	public void Vk ()
	{
		Application.OpenURL ("https://vk.com/example.game");
	}
}
