// The engine host's part: the three scenes, built here in place of Unity's scene files with blank
// placeholders for art, and the clicks, input and frames, read from standard input.
using System;
using System.Threading;
using ControlFreak2;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Runs the game headless from standard input. It registers the three scene builders in
/// Engine.Scenes, loads MainMenu, and then treats each input line as a command until input ends. At
/// that point Application.Quit sends OnApplicationQuit to the live objects. The axis and key
/// commands fill the CF2Input tables that the game reads for input. The run command steps
/// Engine.Frame and then prints every live object, text and slider. Any other line sends a message
/// to a live object found by name. The Game builder links the spawner, tank, bullet and exp point
/// prefabs through their fields.
/// </summary>
public static class Program {
	public static void Main () {
		Register ();
		Application.LoadLevel ("MainMenu");
		for (string line; (line = Console.ReadLine ()) != null; ) {
			var words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length < 2)
				continue;
			// An axis name may hold spaces: "axis Mouse X 0.5" joins the middle words into "Mouse
			// X" and parses 0.5 from the last word.
			if (words [0] == "axis")
				CF2Input.axes [string.Join (" ", words [1..^1])] = float.Parse (words [^1]);
			else if (words [0] == "key" && words [2] == "1")
				CF2Input.keys.Add (Enum.Parse<KeyCode> (words [1]));
			else if (words [0] == "key")
				CF2Input.keys.Remove (Enum.Parse<KeyCode> (words [1]));
			else if (words [0] == "run") {
				// Each frame sleeps 20 ms, matching the fixed 0.02 s a frame adds to game time, so
				// game time keeps roughly to real time for the network side.
				for (int i = int.Parse (words [1]); i > 0; i--) {
					Engine.Frame ();
					Thread.Sleep (20);
				}
				Print ();
			} else
				GameObject.Find (words [0])?.SendMessage (words [1], words.Length > 2 ? int.Parse (words [2]) : null);
		}
		Application.Quit ();
	}

	static void Print () {
		foreach (var g in Object.FindObjectsOfType<GameObject> ())
			Console.WriteLine (g.name + " [" + g.tag + "] " + g.transform.position);
		foreach (var t in Object.FindObjectsOfType<Text> ())
			Console.WriteLine (t.gameObject.name + ": " + t.text);
		foreach (var s in Object.FindObjectsOfType<Slider> ())
			Console.WriteLine (s.gameObject.name + ": " + s.value);
	}

	public static void Register () {
		Engine.Scenes ["MainMenu"] = () => Make ("MainMenu").AddComponent<MainMenu> ();
		Engine.Scenes ["PreGame"] = () => Make ("PreGame").AddComponent<PreGame> ();
		Engine.Scenes ["Game"] = Game;
	}

	static GameObject Make (string name, GameObject parent = null) {
		var g = new GameObject (name);
		if (parent)
			g.transform.parent = parent.transform;
		return g;
	}

	static void Game () {
		// Camera.main finds the camera by this tag.
		new GameObject ("Main Camera") { tag = "MainCamera" }.AddComponent<Camera> ().transform.position = new Vector3 (0, 0, 20);
		var canvas = Make ("Canvas");
		Make ("Slider", canvas).AddComponent<Slider> ();
		Make ("TextLevel", canvas).AddComponent<Text> ();
		var spawner = Make ("PlayerSpawner").AddComponent<PlayerSpawner> ();
		spawner.Host = "127.0.0.1";
		spawner.convas = canvas;
		var panel = spawner.UpdateUI = Make ("UpdateUI", canvas);
		spawner.MHText = Make ("MHText", panel).AddComponent<Text> ();
		spawner.DGText = Make ("DGText", panel).AddComponent<Text> ();
		spawner.SGText = Make ("SGText", panel).AddComponent<Text> ();
		spawner.ObjectPickups = new [] { Engine.Prefab ("Pickup") };

		var bullet = Engine.Prefab ("Bullet");
		bullet.AddComponent<Bullet> ();
		// AddRelativeForce divides by mass, so an impulse of 1 adds 2500 to this bullet's
		// velocity.
		bullet.AddComponent<Rigidbody2D> ().mass = 0.0004f;
		bullet.AddComponent<CircleCollider2D> ();

		var tank = spawner.myPlayer = Engine.Prefab ("Tank");
		tank.tag = "Player";
		var input = tank.AddComponent<PlayerInput> ();
		input.Bullet = bullet;
		input.MoveSpeed = 20;
		// towerObj and Pistol are children of the tank prefab, so Instantiate points each clone's
		// towerObj and towerPistol at that clone's own children.
		input.towerObj = Make ("towerObj", tank).transform;
		input.towerPistol = Make ("Pistol", input.towerObj.gameObject).transform;
		input.towerPistol.localPosition = new Vector3 (0, 3);
		var stats = tank.AddComponent<PlayerStats> ();
		stats.Health = Make ("HealthBar", tank).transform;
		stats.health = 100;
		stats.MaxExp = 100;
		stats.MaxLvl = 30;
		tank.AddComponent<CircleCollider2D> ().radius = 2;

		var point = Engine.Prefab ("ExpPoint");
		point.tag = "ExpPoint";
		var exp = point.AddComponent<ExpPoint> ();
		exp.health = 30;
		exp.AddExp = 20;
		exp.HealthBar = Make ("HealthBar", point).transform;
		point.AddComponent<CircleCollider2D> ().radius = 1;
		var points = Make ("ExpPointerSpawner");
		points.transform.localScale = new Vector3 (200, 200, 1);
		points.AddComponent<ExpPointsSpawner> ().Objectman = new [] { point };
	}
}
