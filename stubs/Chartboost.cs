// Stand-in for the Chartboost ad SDK (an ad service, not rebuilt): a request is logged and nothing is shown.
namespace ChartboostSDK {
	public enum CBLocation { HomeScreen }

	public class Chartboost {
		public static void showMoreApps (CBLocation location) {
			UnityEngine.Debug.Log ("Chartboost.showMoreApps " + location);
		}
	}
}
