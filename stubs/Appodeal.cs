// Stand-in for the Appodeal ad SDK (an ad service, not rebuilt): a request is logged and no ad is shown.
namespace AppodealAds.Unity.Api {
	public class Appodeal {
		public static void show (int adTypes) {
			UnityEngine.Debug.Log ("Appodeal.show " + adTypes);
		}
	}
}
