// Stand-in for the game server (not rebuilt): it listens on 127.0.0.1:25665, numbers its clients from 1
// and relays each client's position, shots and stats to the others, one line for each line it reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

var clients = new Dictionary<int, StreamWriter> ();
var listener = new TcpListener (IPAddress.Loopback, 25665);
listener.Start ();
Console.WriteLine ("Listening on 127.0.0.1:25665");
for (int next = 1; ; next++) {
	int id = next;
	var stream = listener.AcceptTcpClient ().GetStream ();
	lock (clients)
		clients [id] = new StreamWriter (stream) { AutoFlush = true };
	new Thread (() => {
		var reader = new StreamReader (stream);
		try {
			for (string line; (line = reader.ReadLine ()) != null; ) {
				var parts = new List<string> ();
				foreach (var part in line.Split (']')) {
					if (part.StartsWith ("p/"))
						parts.Add ("pp/" + id + part.Substring (1));
					if (part.StartsWith ("ps/"))
						parts.Add ("ps/" + id + part.Substring (2).TrimEnd ('/'));
					if (part.StartsWith ("st/")) {
						parts.Add ("st/" + id);
						// GetMessage fires the local tank when no PlayerID object has the number.
						Send (id, "st/" + id);
					}
				}
				SendOthers (id, string.Join ("]", parts));
			}
		} catch (IOException) {
		}
		lock (clients)
			clients.Remove (id);
		SendOthers (id, "rp/" + id);
	}).Start ();
}

void Send (int to, string line) {
	lock (clients)
		try {
			if (clients.TryGetValue (to, out var writer))
				writer.WriteLine (line);
		} catch (IOException) {
		}
}

void SendOthers (int from, string line) {
	lock (clients)
		foreach (var id in clients.Keys.Where (id => id != from).ToList ())
			Send (id, line);
}
