// Stand-in for the ControlFreak2 input asset: it reads the axes and keys that the host sets.
using System.Collections.Generic;
using UnityEngine;

namespace ControlFreak2 {
	public static class CF2Input {
		public static readonly Dictionary<string, float> axes = new Dictionary<string, float> ();
		public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode> ();

		public static float GetAxis (string name) {
			return axes.TryGetValue (name, out var value) ? value : 0;
		}

		public static bool GetKey (KeyCode key) {
			return keys.Contains (key);
		}
	}
}
