/*
 * Builds the MainMenu scene afresh for each test with console output captured. Each test sends
 * menu button messages by name, then checks the logged ad, Chartboost and page requests and the
 * level that gets loaded.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's state is static: the tests run one at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public class MenuTests {
	readonly StringWriter log = new ();

	public MenuTests () {
		Console.SetOut (log);
		Program.Register ();
		Application.LoadLevel ("MainMenu");
	}

	[Fact]
	public void PlayRequestsAnAdAndLoadsPreGame () {
		GameObject.Find ("MainMenu").SendMessage ("LoadLevel");
		Assert.Contains ("Appodeal.show 131", log.ToString ());
		Assert.Equal ("PreGame", Application.loadedLevelName);
	}

	[Fact]
	public void MoreGamesShowsChartboostAtTheHomeScreen () {
		GameObject.Find ("MainMenu").SendMessage ("MoreG");
		Assert.Contains ("Chartboost.showMoreApps HomeScreen", log.ToString ());
	}

	[Fact]
	public void SocialPagesOpenTheirAddresses () {
		foreach (var page in new [] { "Facebook", "Twitter", "Vk" })
			GameObject.Find ("MainMenu").SendMessage (page);
		// The three pages open in the order sent, each logged on its own line.
		Assert.Contains ("OpenURL https://www.facebook.com/example.game/\nOpenURL https://twitter.com/examplegame\nOpenURL https://vk.com/example.game\n", log.ToString ());
	}

	[Fact]
	public void PreGameLoadsTheGame () {
		GameObject.Find ("MainMenu").SendMessage ("LoadLevel");
		// The PreGame object exists only after LoadLevel has built that scene.
		GameObject.Find ("PreGame").SendMessage ("Game");
		Assert.Equal ("Game", Application.loadedLevelName);
	}
}
