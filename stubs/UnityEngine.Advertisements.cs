// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): keeps the id it was initialised
// with, is ready once initialised, prints and counts the ads it shows. No ad is served.
namespace UnityEngine.Advertisements {
	public static class Advertisement {
		public static string gameId { get; private set; }
		public static int shown { get; private set; }

		public static void Initialize(string appId) {
			gameId = appId;
			Debug.Log("Unity Ads initialised with " + appId);
		}
		public static bool isReady() => gameId != null;
		public static void Show() => Debug.Log("Unity Ads: interstitial " + ++shown + " shown");
		internal static void Reset() { gameId = null; shown = 0; }
	}
}
