/*
 * Sends coin and ad-removal purchases and restores to the billing store and applies what its
 * callbacks report: paid coins raise the stored count and refresh the character store, while a
 * paid or restored ad removal is stored and hides the bottom ad.
 */
using UnityEngine;
using Billing;

/// <summary>
/// In-app purchases through the store's billing: 25 coins, and removing the ads.
/// </summary>
public class InAppShop : MonoBehaviour {
	public CharacterStore characterStore;

	public void OnBuy25Coins() {
		Store.Purchase (GameSettings.buycoins_inapp_id, (bool paid) => {
			if (!paid) {
				Debug.Log ("Purchase of " + GameSettings.buycoins_inapp_id + " was not paid");
				return;
			}
			PlayerPrefs.SetInt ("Coins", PlayerPrefs.GetInt ("Coins", 0) + 25);
			PlayerPrefs.Save ();
			characterStore.UpdateCoins ();
		});
	}

	public void OnRemoveAds() {
		Store.Purchase (GameSettings.removeads_inapp_id, (bool paid) => {
			if (paid) {
				RemoveAds ();
			} else {
				Debug.Log ("Purchase of " + GameSettings.removeads_inapp_id + " was not paid");
			}
		});
	}

	public void OnRestoreTransactions() {
		Store.Restore ((string productId) => {
			// Restore applies only the ad-removal product; coins are not restored.
			if (productId == GameSettings.removeads_inapp_id) {
				RemoveAds ();
			}
		});
	}

	void RemoveAds() {
		PlayerPrefs.SetInt ("AdRemoved", 1);
		PlayerPrefs.Save ();
		GameManager.Instance ().HideBottomAd ();
	}
}
