/*
 * Keeps the local player connected to a TCP game server and mirrors other players and pickups from
 * the server's messages. Start registers the static instance and creates a SocketServer, whose
 * background thread retries the connection every five seconds. Once connected, Update spawns the
 * local player. Spawning starts two coroutines: SyncServer streams the player's state upward, and
 * readSocket polls for incoming lines and hands each one to GetMessage. Messages are records
 * ending in ']' whose '/'-separated fields start with a tag.
 */
using UnityEngine;
using System.Collections;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using UnityEngine.UI;

public class PlayerSpawner : MonoBehaviour {

	//static
	public static PlayerSpawner ps;

	private GameObject Player;
	private GameObject plTower;

	//connects
	private SocketServer posSocket;

	//scripts
	private PlayerStats plstats;

	//game
	public GameObject convas;
	public GameObject myPlayer;
	public GameObject UpdateUI;
	public Text MHText, DGText, SGText;
	public GameObject[] ObjectPickups;
	public string Host = "203.0.113.10";
	private bool shooting = false;

	void Start () {
		// readSocket and PlayerStats reach this component through the static ps, so it must be set
		// before any socket line is handled.
		ps = this;
		posSocket = new SocketServer(Host, 25665);
	}

	void OnApplicationQuit () {
		// Clearing connectRun ends the reconnect loop after its current sleep and ends
		// readSocket's polling loop.
		posSocket.connectRun = false;
		posSocket.closeSocket ();
	}

	void Update () {
		// The connect thread assigns mySocket only after the reader and writer exist, so a
		// connected mySocket means writeSocket and readSocket can use them.
		if (posSocket.mySocket != null && posSocket.mySocket.Connected) {
			//чобы всегда было хоть 1 обЬект
			if (Player == null) {
				CreatePlayerObject();
			}
		} else {
			// While disconnected, this runs every frame: it hides the canvas and clears every
			// Player and ExpPoint object.
			convas.SetActive(false);
			if(Player != null) {
				Destroy(Player);
			}
			foreach(GameObject play in GameObject.FindGameObjectsWithTag("Player")) {
				Destroy(play);
			}
			foreach(GameObject play in GameObject.FindGameObjectsWithTag("ExpPoint")) {
				Destroy(play);
			}
		}

		if (plstats != null) {
			// This is the same guard PlayerStats.UpdateStats uses, so the panel is visible exactly
			// while an upgrade can still be spent.
			if(plstats.updates < plstats.lvl && plstats.updates <= 30) {
				if(!UpdateUI.activeSelf) {
					UpdateUI.SetActive(true);
				}
				// Integer step counts, for example maxHealth 200 gives (200-100)/50 = 2/10 and
				// ShootDMG 30 gives 2/10; ShootSpeed 45 gives 10-(40/5) = 2/10, and the default 55
				// gives 0/10.
				MHText.text = "Max health: " +((plstats.maxHealth - 100) / 50) + "/10";
				DGText.text = "Gun Damage: " +((plstats.ShootDMG - 10) / 10) + "/10";
				SGText.text = "Gun Speed: " +((10f - (plstats.ShootSpeed - 5f) / 5f)) + "/10";
			} else if(UpdateUI.activeSelf) {
				UpdateUI.SetActive(false);
			}
		}
	}

	public void CreatePlayerObject() {
		convas.SetActive (true);
		Player = Instantiate (myPlayer, new Vector3 (Random.Range(-50,50),Random.Range(-50,50), 0.1f), Quaternion.identity) as GameObject;
		Player.GetComponent<PlayerInput>().ItsMy();
		plTower = Player.transform.FindChild("towerObj").gameObject;
		// plstats is read from PlayerInput's static myPlayer right after ItsMy runs on the new
		// object.
		plstats = PlayerInput.myPlayer;
		// Stopping first leaves only one SyncServer and one readSocket loop running after a
		// respawn; a pending read survives in SocketServer.nextLine and is picked up by the new
		// readSocket.
		StopAllCoroutines();
		StartCoroutine(SyncServer());
		StartCoroutine(posSocket.readSocket ());
	}
	public void UpdateStats(int i) {
		plstats.UpdateStats(i);
	}
	public void Shot() {
		shooting = true;
	}

	/// <summary>
	/// For example, position (1.5, -2, 0.1) with the turret at 90 degrees sends "p/1.5/-2/0.1/90]",
	/// then "st/]" if a shot is flagged, then the "ps/" stats, all ending in a newline. Invariant
	/// formatting keeps '.' as the decimal mark.
	/// </summary>
	IEnumerator SyncServer() {
		while(Player != null) {
			if (posSocket.mySocket != null && posSocket.mySocket.Connected) {
				Vector3 p = Player.transform.position;
				Quaternion q = plTower.transform.rotation;
				string mess = System.FormattableString.Invariant($"p/{p.x}/{p.y}/{p.z}/{q.eulerAngles.z}]");
				if(shooting) {
					yield return new WaitForSeconds(0.001f);
					mess += "st/]";
					shooting = false;
				}
				if(plstats != null) {
					mess += "ps/" + plstats.exp + "/" + plstats.lvl + "/" + plstats.health + "/" + plstats.maxHealth + "/" + plstats.ShootDMG + "/" + plstats.ShootSpeed + "/";
				}
				posSocket.writeSocket(mess+"\n");
			}
			yield return new WaitForSeconds(0.01f);
		}
		yield return null ;
	}

	/// <summary>
	/// A null or empty message is ignored. A record with a bad number throws FormatException or
	/// OverflowException, which skips only that record.
	/// </summary>
	void GetMessage(string mess) 
	{
		if (mess != null && mess.Length != 0) {
		string[] data = mess.Split(']');
		for(int i = 0; i < data.Length; i++) {
		string[] sstr = data[i].Split('/');
		try {
		if (sstr.Length != 0) {
				// For example, "pp/7/1.5/2/0.1/45" moves Player7 to (1.5, 2, 0.1) and turns its
				// first child to 45 degrees; if Player7 does not exist, it is created at that spot
				// with no rotation applied.
				if (sstr [0].Equals ("pp") && sstr.Length >= 5) {
						Vector3 vect = new Vector3 (float.Parse (sstr [2], CultureInfo.InvariantCulture), float.Parse (sstr [3], CultureInfo.InvariantCulture), float.Parse (sstr [4], CultureInfo.InvariantCulture));
						if (GameObject.Find ("Player" + sstr [1]) == null) {
								GameObject obj = Instantiate (myPlayer, vect, Quaternion.identity) as GameObject;
								obj.name = "Player" + sstr [1];
						} else {
							GameObject obj = GameObject.Find ("Player" + sstr [1]);
							obj.transform.position = vect;
							if (sstr.Length >= 6) {
								obj.transform.GetChild(0).rotation = Quaternion.Euler(new Vector3(0f, 0f,  float.Parse (sstr [5], CultureInfo.InvariantCulture)));
							}
						}
				}
				if (sstr [0].Equals ("rp") && sstr.Length >= 2)
				{
						if (GameObject.Find ("Player" + sstr [1]))
								Destroy (GameObject.Find ("Player" + sstr [1]));
								
				}

				if (sstr [0].Equals ("st") && sstr.Length >= 2) {
					if(GameObject.Find ("Player" + sstr [1])) {
							GameObject.Find ("Player" + sstr [1]).GetComponent<PlayerInput> ().shoot ();
					} else {
						// A shot from an id with no matching object is played on the local player.
						this.Player.GetComponent<PlayerInput> ().shoot ();
					}
				}
				if(sstr [0].Equals("ps") && sstr.Length >= 8) {
					GameObject plobj = GameObject.Find("Player" + sstr[1]);
					if(plobj != null) {
						PlayerStats stats = plobj.GetComponent<PlayerStats>();
						// A maxHealth field of zero skips the whole stats update for that player.
						if(int.Parse(sstr[5]) != 0) {
							stats.exp = int.Parse(sstr[2]);
							stats.lvl = int.Parse(sstr[3]);
							stats.health = int.Parse(sstr[4]);
							stats.maxHealth = int.Parse(sstr[5]);
							stats.ShootDMG = int.Parse(sstr[6]);
							stats.ShootSpeed = int.Parse(sstr[7]);
						}
					}
				}
				if (sstr [0].Equals ("mp") && sstr.Length >= 6) {
					int pickup;
					// For example, "mp/2/15/3/4/0" spawns ObjectPickups[2] at (3, 4, 0) named
					// Obj15, but only if Obj15 is not already present and the index is in range.
					if(GameObject.Find ("Obj"+sstr [2]) == null && int.TryParse(sstr [1], out pickup) && pickup >= 0 && pickup < ObjectPickups.Length) {
						Vector3 vect = new Vector3 (float.Parse (sstr [3], CultureInfo.InvariantCulture), float.Parse (sstr [4], CultureInfo.InvariantCulture), float.Parse (sstr [5], CultureInfo.InvariantCulture));
						Instantiate(ObjectPickups[pickup], vect, Quaternion.identity).name = "Obj" + sstr [2];
					}
				}
			}
		} catch (System.FormatException) {
		} catch (System.OverflowException) {
		}
		}
		}
	}

	/// <summary>
	/// The connect thread writes mySocket and the streams, while the Unity thread reads them and
	/// uses connectRun as the shared stop flag.
	/// </summary>
	private class SocketServer {
		public TcpClient mySocket;
		public NetworkStream theStream;
		private StreamWriter theWriter;
		private StreamReader theReader;
		private Task<string> nextLine;
		private int Port;
		private string Host;
		public bool connectRun = true;

		public SocketServer(string host, int port) {
			Host = host;
			Port = port;
			// Connecting on its own thread keeps the blocking TcpClient constructor off the main
			// thread.
			new Thread(new ThreadStart(setupSocket)).Start();
		}

		void setupSocket() {
			while (connectRun) {
				if (mySocket == null || !mySocket.Connected) {
					try {
						TcpClient client = new TcpClient(Host, Port);
						theStream = client.GetStream();
						theWriter = new StreamWriter(theStream);
						theReader = new StreamReader(theStream);
						// mySocket is assigned last so the socket is visible to others only once
						// its streams are ready.
						mySocket = client;
						Debug.Log("Connected");
					} catch (System.Exception e) {
						mySocket = null;
						Debug.Log("Socket error: " + e);
					}
				}
				Thread.Sleep(5000);
			}
		}

		public void writeSocket(string theLine) {
			theWriter.Write(theLine);
			theWriter.Flush();
		}

		/// <summary>
		/// At most one ReadLineAsync is pending at a time and is polled on each yield. A faulted
		/// read is passed on as null, which GetMessage ignores.
		/// </summary>
		public IEnumerator readSocket() {
			while (connectRun) {
				if (nextLine == null) {
					nextLine = theReader.ReadLineAsync();
				}
				if (nextLine.IsCompleted) {
					PlayerSpawner.ps.GetMessage(nextLine.IsFaulted ? null : nextLine.Result);
					nextLine = null;
				}
				yield return new WaitForSeconds(0.0001f);
			}
			yield return new WaitForSeconds(0.01f);
		}

		public void closeSocket() {
			// If no connection was ever made, there is nothing to close.
			if (mySocket == null) {
				return;
			}
			theWriter.Close();
			theReader.Close();
			mySocket.Close();
		}
	}
}
