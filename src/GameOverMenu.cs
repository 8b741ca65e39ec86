/*
 * Runs the game-over panel. GameManager calls EarnedCoins with the session's coins and the new
 * total. If the session's coin count is above zero, the follow-up buttons are hidden, and the next
 * Update starts ShowCoins. ShowCoins counts the session figure down to zero while the total counts
 * up, then scales the buttons back in one after another with iTween. The remaining handlers pass
 * button presses to the shop, menu navigation, an Android share intent, the Social leaderboard and
 * the store rating link.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

	public class GameOverMenu : MonoBehaviour {
		public GameObject RemoveAdsButton;
		public Text[] CollectedCoins;
		public Text[] TotalCoins;
		public Button[] HideOnCountButtons;

		/// <summary>
		/// Also works as a one-shot trigger: Update starts the animation when it is positive and
		/// then zeroes it.
		/// </summary>
		private int _collectedCoins = 0;
		private int _newTotalCoins = 0;

		/// <summary>
		/// for performing inapp purchases
		/// </summary>
		public InAppShop inAppShop;

		public GameObject LeaderboardButton;

	public GameObject shopMenu;

	float ChangeCharactersScale = 1.0f;


	/// <summary>
	/// With zero coins nothing is animated, so the buttons are shown at full scale and the texts
	/// are filled in immediately.
	/// </summary>
	public void EarnedCoins(int collectedCoinsAmmount, int newTotalCoins) {
		_collectedCoins = collectedCoinsAmmount;
		_newTotalCoins = newTotalCoins;

		Vector3 hiddenScale = new Vector3 (0.1f, 0.1f, 0.1f);
		Vector3 finalScale = Vector3.one;

		foreach (Button button in HideOnCountButtons) {
			// Hidden buttons are set to 0.1 scale, the same start size that ShowCoins scales them
			// up from.
			button.transform.localScale = collectedCoinsAmmount > 0 ? hiddenScale : finalScale;
			button.gameObject.SetActive(collectedCoinsAmmount == 0);
		}
		if (collectedCoinsAmmount == 0) {
			foreach (Text text in CollectedCoins) {
				text.text = "0";
			}
			foreach (Text text in TotalCoins) {
				text.text = newTotalCoins.ToString ();
			}
		}
	}

	void OnEnable(){
		// Hides the remove-ads button each time the panel is enabled, if ad removal was already
		// bought.
		RemoveAdsButton.SetActive (!MenuNavigation.IsAdRemoved ());
	}

	// animate number of coins
	private IEnumerator ShowCoins(int earned, int newtotal) {
		// The session count runs from earned down to 0 while the total runs from the old total up
		// to newtotal, over about one second of deltaTime. For example, earned 5 and total 25 at t
		// = 0.5 show floor(2.5) = 2 and ceil(22.5) = 23.
		int earnedA = earned;
		int earnedB = 0;
		int totalA = newtotal - earned;
		int totalB = newtotal;
		float t = 0.0f;

		string totalPrefix = string.Empty;
		string collectedPrefix = string.Empty;

		while (t<1.0f) {
			t += Time.deltaTime;
			int anEarned = (int)Mathf.Floor(earnedA * (1 - t) + earnedB * t);
			int atotal = (int)Mathf.Ceil(totalA * (1 - t) + totalB * t);
			// t can overshoot 1 on the last frame, so the values are clamped to their end points.
			if (atotal > totalB) {
				atotal = totalB;
			}
			if (anEarned < 0) {
				anEarned = 0;
			}
			foreach (Text text in CollectedCoins) {
				text.text = collectedPrefix + anEarned.ToString();
			}
			foreach (Text text in TotalCoins) {
				text.text = totalPrefix + atotal.ToString();
			}

			yield return new WaitForEndOfFrame();
		}

		// The exact final values are written after the loop, in case rounding stopped short.
		foreach (Text text in CollectedCoins) {
			text.text = collectedPrefix + earnedB.ToString();
		}
		foreach (Text text in TotalCoins) {
			text.text = totalPrefix + totalB.ToString();
		}


		// show buttons

		yield return new WaitForSeconds(0.5f);

		Vector3 initialScale = new Vector3 (0.1f, 0.1f, 0.1f);
		Vector3 finalScale = Vector3.one;

		int i = 0;
		foreach (Button button in HideOnCountButtons) {
			button.transform.localScale = initialScale;
			button.gameObject.SetActive (true);
			// Each button starts 0.1 s after the previous one and grows to full size over 0.3 s.
			iTween.ScaleTo (button.gameObject,
				iTween.Hash(
					"scale", finalScale,
					"isLocal", true,
					"time", 0.3f,
					"delay", i * 0.1f
			));

			i++;
		}
	}
	
	public void Update () {
		if (_collectedCoins > 0) {
			StartCoroutine(ShowCoins(_collectedCoins, _newTotalCoins));
			_collectedCoins = 0;
		}
	}


	public void OnChangeCharacter() {
        MenuNavigation.instance ().PushMenu (shopMenu);
    }

    public void OnRestorePurchases() {
		if (inAppShop == null) {
			Debug.LogError("InAppShop is not assigned");
		} else {
			inAppShop.OnRestoreTransactions();
		}
	}

	public void OnRemoveAds() {
		if (inAppShop == null) {
			Debug.LogError("InAppShop is not assigned");
		} else {
			inAppShop.OnRemoveAds();
		}
	}

	public void onShare() {
		Debug.Log ("Try to share");
		// Builds a plain-text ACTION_SEND intent with the app name and store link, and starts it
		// from Unity's current activity. This works only on Android.
		AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
		AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
		intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
		intentObject.Call<AndroidJavaObject>("setType", "text/plain");
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "Playing android game");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "Hey. I'm playing that small game and it's enjoing me.\nIt's called "+GameSettings.ApplicationName+" and can be downloaded from the google play store.\n" + GameSettings.AndroidShareLink);

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		currentActivity.Call("startActivity", intentObject);
	}

	public void OnLeaderboard() {
		if (!Social.localUser.authenticated) {
				// After a successful sign-in, the score saved as "LastScore" by
				// GameManager.OnGameover is reported first. The leaderboard opens from the report
				// callback whether or not the report succeeded.
				Social.localUser.Authenticate((bool success) => { if (success) {
						int newest = PlayerPrefs.GetInt ("LastScore", 0);
						Social.ReportScore(newest, GameSettings.leaderboardid, (bool report_success) =>{
							Social.ShowLeaderboardUI();
						});
					} else {
						Debug.LogError("Can't authentificate at google play games");
					}
				}
			);
		} else {
			Social.ShowLeaderboardUI ();
		}
	}

	public void OnRate() {
		Application.OpenURL (GameSettings.AndroidRateLink);
	}
}
