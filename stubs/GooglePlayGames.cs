// Stand-in for the Google Play Games plug-in: Activate only; signing in is UnityEngine.Social's
// stand-in.
using UnityEngine;

namespace GooglePlayGames {
	public class PlayGamesPlatform {
		public static void Activate() => Debug.Log("Play Games activated");
	}
}
