// Stand-in for the StartApp SDK: an ad shows once loaded. No ad is served.
using UnityEngine;

namespace StartApp {
	public static class StartAppWrapper {
		static bool loaded;
		public static void loadAd() => loaded = true;
		public static void showAd() {
			if (loaded) Debug.Log("StartApp: ad shown");
			loaded = false;
		}
		internal static void Reset() => loaded = false;
	}
}
