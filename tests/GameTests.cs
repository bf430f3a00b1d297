/*
 * Drives the Game scene over a real loopback socket. The constructor loads the scene and waits for
 * the tank's client to connect. A background task then queues every line the client sends, while
 * the test thread writes server lines back to it. Each test feeds input through CF2Input's tables,
 * steps Engine.Frame by hand and polls with Run or Receive. It then checks objects, stats, UI text
 * and the captured console. Engine state is static, so the constructor clears the input tables and
 * reloads the scene for every test, and Dispose quits the game and closes both sockets.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ControlFreak2;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Each test plays the server on 127.0.0.1:25665 for the Game scene's tank; the local client is number 1.
public class GameTests : IDisposable {
	readonly TcpListener listener = new (IPAddress.Loopback, 25665);
	readonly StringWriter log = new ();
	readonly ConcurrentQueue<string> lines = new ();
	readonly TcpClient server;
	readonly StreamWriter send;
	readonly Task reading;
	readonly GameObject tank;
	readonly Transform tower;
	readonly PlayerStats stats;
	readonly ExpPointsSpawner spawner;

	public GameTests () {
		Console.SetOut (log);
		CF2Input.axes.Clear ();
		CF2Input.keys.Clear ();
		listener.Start ();
		Program.Register ();
		Application.LoadLevel ("Game");
		spawner = GameObject.Find ("ExpPointerSpawner").GetComponent<ExpPointsSpawner> ();
		// No exp points spawn while this is 0; the tests that want points raise it themselves.
		spawner.MaxObject = 0;
		var accept = listener.AcceptTcpClientAsync ();
		// Waits, at most 300 frames, until the client has connected and the game has set
		// PlayerInput.thisObj.
		Run (() => accept.IsCompleted && PlayerInput.thisObj);
		// One frame more: the tank's first FixedUpdate turns its tower.
		Frames (1);
		server = accept.Result;
		send = new StreamWriter (server.GetStream ()) { AutoFlush = true };
		var received = new StreamReader (server.GetStream ());
		// ReadLine blocks, so the client's lines are read on another task into a concurrent queue
		// that Receive drains.
		reading = Task.Run (() => {
			for (string line; (line = received.ReadLine ()) != null; )
				lines.Enqueue (line);
		});
		tank = PlayerInput.thisObj;
		// The first child is towerObj, the first object the Game builder puts under the tank.
		tower = tank.transform.GetChild (0);
		stats = PlayerInput.myPlayer;
	}

	public void Dispose () {
		Application.Quit ();
		server.Close ();
		listener.Stop ();
	}

	/// <summary>
	/// The condition is checked before each frame, so one that is already true costs no frame; 300
	/// frames are 6 s of game time.
	/// </summary>
	static void Run (Func<bool> until) {
		for (int frame = 0; !until (); frame++) {
			Assert.True (frame < 300, "timed out");
			Frames (1);
		}
	}

	static void Frames (int count) {
		for (; count > 0; count--) {
			Engine.Frame ();
			// The short sleep gives the socket threads time to move lines between frames.
			Thread.Sleep (5);
		}
	}

	/// <summary>
	/// Lines that don't match are dropped; lines after the match stay queued.
	/// </summary>
	void Receive (Func<string, bool> match) {
		Run (() => {
			while (lines.TryDequeue (out var line))
				if (match (line))
					return true;
			return false;
		});
	}

	/// <summary>
	/// Space is held until the client reports a shot with an empty st/ part; st/1 then comes back
	/// as the relay server echoes a shot to its sender, client 1 being the local tank.
	/// </summary>
	void Fire () {
		CF2Input.keys.Add (KeyCode.Space);
		Receive (line => line.Contains ("st/]"));
		CF2Input.keys.Remove (KeyCode.Space);
		send.WriteLine ("st/1");
	}

	[Fact]
	public void ConnectPlacesTheTankAndShowsTheHudUntilTheServerCloses () {
		var canvas = GameObject.Find ("Canvas");
		Assert.InRange (tank.transform.position.x, -50, 50);
		Assert.InRange (tank.transform.position.y, -50, 50);
		Assert.True (canvas.activeSelf);
		spawner.MaxObject = 2;
		send.WriteLine ("pp/2/0/0/0");
		// pp/2 makes Player2 appear, and two exp points fill the two slots.
		Run (() => GameObject.Find ("Player2") && GameObject.FindGameObjectsWithTag ("ExpPoint").Length == 2);
		// Losing the server hides the canvas and removes every tank and exp point.
		server.Close ();
		Run (() => !canvas.activeSelf);
		Assert.Empty (GameObject.FindGameObjectsWithTag ("Player"));
		Assert.Empty (GameObject.FindGameObjectsWithTag ("ExpPoint"));
	}

	[Fact]
	public void SyncSendsThePositionTheTowerAngleAndTheStats () {
		// German culture writes 2,5 for 2.5, and the expected line is built invariantly, so the
		// client must format with dots.
		CultureInfo.CurrentCulture = new CultureInfo ("de-DE");
		CF2Input.axes ["Mouse Y"] = 1;
		var p = tank.transform.position;
		// After ps/ come exp, level, health, max health, damage and shot speed, the order the next
		// test reads them back in; 180 is the tower angle that Mouse Y = 1 gives.
		Receive (line => line == FormattableString.Invariant ($"p/{p.x}/{p.y}/{p.z}/180]ps/0/0/100/100/10/55/"));
	}

	[Fact]
	public void OtherPlayersArePlacedMovedGivenStatsAndRemoved () {
		CultureInfo.CurrentCulture = new CultureInfo ("de-DE");
		// Two lines arrive in one write, and both players must appear.
		send.Write ("pp/2/10/20/0\npp/3/1/2/0\n");
		Run (() => GameObject.Find ("Player3"));
		var other = GameObject.Find ("Player2");
		send.WriteLine ("pp/2/11.5/21/0/45]ps/2/50/3/80/150/20/45");
		Run (() => other.transform.position.x == 11.5);
		Assert.Equal (new Vector3 (11.5f, 21, 0), other.transform.position);
		// The fifth pp field turns the tower child, here to 45 degrees.
		Assert.Equal (45, other.transform.GetChild (0).rotation.eulerAngles.z, 3);
		var s = other.GetComponent<PlayerStats> ();
		Assert.Equal ((50, 3, 80, 150, 20, 45f), (s.exp, s.lvl, s.health, s.maxHealth, s.ShootDMG, s.ShootSpeed));
		send.WriteLine ("rp/2");
		Run (() => !other);
	}

	[Fact]
	public void PickupsArePlacedOncePerIdAndABadPartIsSkipped () {
		// pp/2/x has no number for x, so Player2 never appears, yet the parts after it still
		// apply; mp with id 7 comes twice but Obj7 appears once, and Obj8 never does.
		send.WriteLine ("mp/0/7/1/2/0]mp/1/8/1/2/0]pp/2/x/0/0]pp/3/1/2/0");
		Run (() => GameObject.Find ("Player3"));
		send.WriteLine ("mp/0/7/3/4/0]pp/4/0/0/0");
		Run (() => GameObject.Find ("Player4"));
		Assert.Single (Object.FindObjectsOfType<GameObject> (), g => g.name == "Obj7");
		Assert.Null (GameObject.Find ("Obj8"));
		Assert.Null (GameObject.Find ("Player2"));
	}

	[Fact]
	public async Task QuitClosesTheConnection () {
		Application.Quit ();
		// Quit must end the connection so the reading task sees the end of the stream; WaitAsync
		// fails the test after 5 s.
		await reading.WaitAsync (TimeSpan.FromSeconds (5));
	}

	[Fact]
	public void AxesDriveAndAimTheTankInsideTheSquareAndTheCameraFollows () {
		var start = tank.transform.position;
		CF2Input.axes ["Horizontal"] = 1;
		CF2Input.axes ["Vertical"] = 1;
		CF2Input.axes ["Mouse X"] = 1;
		Frames (10);
		// Horizontal 1 moves the tank toward negative x, and Mouse X 1 turns the tower to 270
		// degrees.
		Assert.True (tank.transform.position.x < start.x - 1 && tank.transform.position.y > start.y + 1);
		Assert.Equal (270, tower.rotation.eulerAngles.z, 3);
		CF2Input.axes.Clear ();
		Frames (60);
		var offset = Camera.main.transform.position - tank.transform.position;
		Assert.True (Math.Abs (offset.x) < 0.01 && Math.Abs (offset.y) < 0.01);
		// Near the corner at 129.9, input that pushes further out leaves the tank where it is.
		tank.transform.position = new Vector3 (129.9f, 129.9f, 0.1f);
		CF2Input.axes ["Horizontal"] = -1;
		CF2Input.axes ["Vertical"] = 1;
		Frames (5);
		Assert.Equal (new Vector3 (129.9f, 129.9f, 0.1f), tank.transform.position);
	}

	[Fact]
	public void SpaceFiresOneBulletAlongTheTowerForOneSecond () {
		Fire ();
		// Two more echoes arrive, yet only one bullet is expected.
		send.WriteLine ("st/1]st/1");
		Run (() => GameObject.Find ("Bullet(Clone)"));
		var bullet = GameObject.Find ("Bullet(Clone)");
		var start = bullet.transform.position;
		Frames (10);
		var moved = bullet.transform.position - start;
		Assert.Equal (tower.up.x, moved.x / moved.magnitude, 3);
		Assert.Equal (tower.up.y, moved.y / moved.magnitude, 3);
		Assert.Single (Object.FindObjectsOfType<Bullet> ());
		// 55 frames are 1.1 s of game time, and by then the bullet is gone.
		Frames (45);
		Assert.False (bullet);
	}

	[Fact]
	public void BulletsOfAnotherPlayerHitTheLocalTankAndLocalBulletsTakeHalfTheExpOfATankWithNoHealth () {
		var p = tank.transform.position;
		// Player2 sits 10 below the tank and fires with st/2.
		send.WriteLine ("pp/2/" + p.x + "/" + (p.y - 10) + "/0]st/2");
		Run (() => GameObject.Find ("Player2"));
		Assert.Empty (Object.FindObjectsOfType<Bullet> ());
		Frames (30);
		send.WriteLine ("st/2");
		// One hit takes 10 of the tank's 100 health.
		Run (() => stats.health == 90);
		var at = p + tower.up * 10;
		// Player2 moves 10 ahead along the tower with 50 exp and no health; the local shot earns
		// half of that, 25.
		send.WriteLine ("pp/2/" + at.x + "/" + at.y + "/0]ps/2/50/1/0/100/10/55");
		Run (() => GameObject.Find ("Player2").transform.position.x == at.x);
		Fire ();
		Run (() => stats.exp == 25);
	}

	[Fact]
	public void ExpPointsFillTheirSlotsShowTheirHealthAndGiveExpWhenShot () {
		spawner.MaxObject = 3;
		Frames (5);
		var points = GameObject.FindGameObjectsWithTag ("ExpPoint");
		Assert.Equal (3, points.Length);
		Assert.All (points, g => Assert.True (Math.Abs (g.transform.position.x) <= 100 && Math.Abs (g.transform.position.y) <= 100));
		var point = points [0].GetComponent<ExpPoint> ();
		point.health = 15;
		Frames (1);
		// Health 15 of the starting 30 scales the bar to 0.5.
		Assert.Equal (0.5, point.HealthBar.localScale.x, 4);
		point.health = 10;
		point.transform.position = tank.transform.position + tower.up * 8;
		Fire ();
		// Killing the point adds its AddExp of 20, and two frames later its slot is filled again.
		Run (() => stats.exp == 20);
		Frames (2);
		Assert.False (point);
		Assert.Equal (3, GameObject.FindGameObjectsWithTag ("ExpPoint").Length);
	}

	[Fact]
	public void ExpRaisesTheLevelUntilMaxLvl () {
		stats.health = 50;
		stats.exp = 150;
		Frames (2);
		// Exp 150 past MaxExp 100 leaves 50, raises MaxExp to 200 and refills health; the slider
		// shows 50/200 = 0.25.
		Assert.Equal ((1, 50, 200, 100), (stats.lvl, stats.exp, stats.MaxExp, stats.health));
		Assert.Equal ("level: 1", GameObject.Find ("TextLevel").GetComponent<Text> ().text);
		Assert.Equal (0.25f, GameObject.Find ("Slider").GetComponent<Slider> ().value);
		stats.lvl = stats.MaxLvl;
		stats.exp = 500;
		Frames (2);
		// At MaxLvl the exp is kept and the level stays.
		Assert.Equal ((30, 500), (stats.lvl, stats.exp));
	}

	[Fact]
	public void UpgradesSpendLevelsWithinTheirCaps () {
		var players = GameObject.Find ("PlayerSpawner");
		stats.lvl = 4;
		Frames (1);
		var panel = GameObject.Find ("UpdateUI");
		foreach (var i in new [] { 1, 2, 3 })
			players.SendMessage ("UpdateStats", i);
		Frames (1);
		// Three upgrades at level 4, so each counter reads 1 of its cap of 10.
		Assert.Equal (("Max health: 1/10", "Gun Damage: 1/10", "Gun Speed: 1/10"),
			(GameObject.Find ("MHText").GetComponent<Text> ().text, GameObject.Find ("DGText").GetComponent<Text> ().text, GameObject.Find ("SGText").GetComponent<Text> ().text));
		stats.maxHealth = 600;
		players.SendMessage ("UpdateStats", 1);
		players.SendMessage ("UpdateStats", 2);
		players.SendMessage ("UpdateStats", 2);
		Frames (1);
		Assert.False (panel.activeSelf);
		// Expected: max health held at 600, damage from 10 to 30, speed from 55 to 50, four
		// upgrades for four levels, and the panel hidden.
		Assert.Equal ((600, 30, 50f, 4), (stats.maxHealth, stats.ShootDMG, stats.ShootSpeed, stats.updates));
	}

	[Fact]
	public void DeathRequestsAnAdAndSpawnsANewTank () {
		stats.health = 0;
		Frames (2);
		Assert.False (tank);
		// Death logs an ad request, and a new tank takes over PlayerInput.thisObj.
		Assert.Contains ("Appodeal.show 131", log.ToString ());
		Assert.True (PlayerInput.thisObj);
		Thread.Sleep (100);
		lines.Clear ();
		Frames (10);
		Thread.Sleep (100);
		// The new tank reports again: 10 frames give between 1 and 10 lines.
		Assert.InRange (lines.Count, 1, 10);
	}
}
