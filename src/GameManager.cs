/*
 * Keeps an endlessly scrolling track of alternating ground and road pieces. Start preloads the
 * piece prefabs, reads the Unity Ads id from a JSON resource, starts the ad and Play Games SDKs,
 * creates the GroundControl parent and calls Restart. Restart rebuilds the hero and the track.
 * Each frame, Update moves the hero and every piece by one shared z delta, returns pieces that
 * fall behind this object's collider to a pool, and spawns new ones at the far end. OnGameover
 * saves the best score, last score and coin total to PlayerPrefs. Zoom changes are eased frame by
 * frame through LerpCameraZoom.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using ChartboostSDK;
using GooglePlayGames;
using GoogleMobileAds.Api;

public class GameManager : MonoBehaviour {
	public float shiftSpeed = -10.0f;
	public float PermanentShiftSpeed = -2.0f;
	/// <summary>
	/// While true, Update moves everything by the fixed shiftSpeed instead of the position-based
	/// speed. Update clears it once the hero's local z reaches 0 or below.
	/// </summary>
	private bool Shifting = false;
	

	/// <summary>
	/// Added to the speed once for each whole ShiftAccelerationTime that has passed. For example,
	/// GameTime 12 with a time of 5 gives floor(2.4) = 2 steps, so -0.2 is added to the -2
	/// PermanentShiftSpeed.
	/// </summary>
	public float ShiftAcceleration = -0.1f;

	public float ShiftAccelerationTime = 5.0f;

	public float GameTime = 0;

	/// <summary>
	/// This is a comma-separated list of Resources paths. Start preloads it, and RandomElement
	/// picks one entry for each spawn.
	/// </summary>
	public string RoadsPrefabs = "road1,road2";

	public string GroundsPrefabs = "ground1,ground2";

	private Transform GroundControl;

	private int SpawnedParts = 0;
	private GameObject LastSpawnedObject;

	/// <summary>
	/// Loaded prefabs, keyed by resource name, so each prefab is loaded from Resources only once.
	/// </summary>
	private Dictionary<string,GameObject> PreloadedObjects = new Dictionary<string, GameObject>();
	/// <summary>
	/// Pools deactivated piece instances, keyed by prefab name with "(Clone)" removed, so
	/// PrefabInstance can hand them out again.
	/// </summary>
	private Dictionary<string,List<GameObject>> DeadObjects = new Dictionary<string, List<GameObject>>();

	public GameObject IngamePanel;
	public GameObject GameoverPanel;

	public Text[] IngameScoreText;
	public Text[] IngameBestScore;

	public GameObject NewRecordText;

	int earnedCoinsInSession = 0;

	private bool IsGameOver = false;

	GameObject Hero;
	bool playerStartGame = false;

	/// <summary>
	/// Orthographic camera sizes. The index of the current one is saved in PlayerPrefs as
	/// "ZoomLevel".
	/// </summary>
	private int[] ZoomLevels = new int[] { 2, 4 };
	private float ZoomTransitionTime = 1.0f;

	public Text[] earnedCoinsText;

	private float ZoomStartLevel = 0.0f;
	private float ZoomTargetLevel = 0.0f;
	private float ZoomLerpTime = 0.0f;

	public void ShiftToZ(float z) {
		Shifting = true;
	}

	public void ShiftToPlayer() {
		ShiftToZ (Hero.transform.localPosition.z);
	}

	public void didFailToLoadInterstitial(CBLocation location, CBImpressionError error){
		Debug.LogError("Chartboost Failed To Load Interstitial for Location: " + location.ToString () + "cause " + error.ToString ());
	}

	/// <summary>
	/// Pooled instances are reused last-in-first-out and reactivated. Only when none are pooled is
	/// the prefab loaded (once) and instantiated, and the new copy's name gets Unity's "(Clone)"
	/// suffix.
	/// </summary>
	public GameObject PrefabInstance(string name) {

		if (DeadObjects.ContainsKey (name)) {
			List<GameObject> dead = DeadObjects [name];
			if (dead.Count > 0) {
				GameObject result = dead [dead.Count-1];
				result.SetActive (true);
				dead.RemoveAt (dead.Count - 1);
				return result;
			}
		}

		if (!PreloadedObjects.ContainsKey (name)) {
			GameObject loadedObject = (GameObject)Resources.Load (name, typeof(GameObject));
			PreloadedObjects [name] = loadedObject;
		}
		return Instantiate (PreloadedObjects [name]);
	}

	/// <summary>
	/// Stripping "(Clone)" gives back the key that PrefabInstance used. The Contains check means an
	/// object pooled twice, such as an already inactive child passed again by Restart, is stored
	/// only once.
	/// </summary>
	public void DestroyObjectInDead(GameObject dead) {
		string name = dead.name.Replace ("(Clone)", string.Empty);
		List<GameObject> list = null;
		if (!DeadObjects.ContainsKey (name)) {
			list = new List<GameObject> ();
			DeadObjects [name] = list;
		} else {
			list = DeadObjects [name];
		}
		if (!list.Contains (dead)) {
			list.Add (dead);
			dead.SetActive (false);
		}
	}

	static GameManager _Instance = null;

	void Start () {
		_Instance = this;

		string[] prefabNames = RoadsPrefabs.Split (',');
		foreach (string prefab in prefabNames) {
			if (!PreloadedObjects.ContainsKey (prefab)) {
				GameObject loadedObject = (GameObject)Resources.Load (prefab, typeof(GameObject));
				PreloadedObjects [prefab] = loadedObject;
			}
		}

		prefabNames = GroundsPrefabs.Split (',');
		foreach (string prefab in prefabNames) {
			if (!PreloadedObjects.ContainsKey (prefab)) {
				GameObject loadedObject = (GameObject)Resources.Load (prefab, typeof(GameObject));
				PreloadedObjects [prefab] = loadedObject;
			}
		}

		StartApp.StartAppWrapper.loadAd ();

		// Used when the JSON has no "unityads_id" under the selected platform section.
		var unityAdsId = "12345";
		TextAsset asset = (TextAsset) Resources.Load("Game-era.data.json");
		string txt = asset.text;
		var target = "editor";
		// The lookup below always uses the "android" section of the JSON.
		target = "android";
		var json = MiniJSON.Json.Deserialize(txt) as Dictionary<string, object>;
		if (json.ContainsKey(target)) {
			json = json[target] as Dictionary<string, object>;
			if (json.ContainsKey("unityads_id")) {
				unityAdsId = (string) json["unityads_id"];
			}
		}

		Advertisement.Initialize (unityAdsId);
		Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
		Chartboost.cacheInterstitial(CBLocation.Default);
		Chartboost.setShouldPauseClickForConfirmation (false);


		PlayGamesPlatform.Activate ();

		// Every spawned piece is parented here, so Update and PerformRevive can move the whole
		// track by looping over its children.
		GroundControl = new GameObject ().transform;
		GroundControl.parent = transform;
		GroundControl.name = "GroundControl";

		Restart ();
	}

	/// <summary>
	/// Each piece starts at the far z edge of the previous piece's collider, so pieces join end to
	/// end. defaultZ is used only when nothing has been spawned yet. Hero must exist, because the
	/// generators are seeded with the hero's current score.
	/// </summary>
	void SpawnPart(string prefabName, float defaultZ) {
		float lastZ = defaultZ;
		if (LastSpawnedObject != null) {
			lastZ = LastSpawnedObject.GetComponent<Collider> ().bounds.max.z;
		}
		GameObject newObject = PrefabInstance (prefabName);
		if (newObject) {
			newObject.transform.parent = GroundControl;
			newObject.transform.localPosition = new Vector3 (0, 0, lastZ);
			LastSpawnedObject = newObject;

			ObjectGenerator[] generators = newObject.GetComponentsInChildren<ObjectGenerator> ();
			HeroController hc = Hero.GetComponent<HeroController> ();
			foreach (ObjectGenerator generator in generators) {
				generator.setRoadsPassed (hc.score);
				generator.enabled = true;
				generator.UpdateForT ();
			}

			SpawnedParts++;
		}
	}

	void SpawnPart(string prefabName) {
		float defaultZ = -0.5f;
		SpawnPart (prefabName, defaultZ);
	}

	/// <summary>
	/// Random.Range with int arguments excludes the upper bound, so any index is valid. Trim
	/// removes spaces left after a comma.
	/// </summary>
	private string RandomElement(string commaSeparated) {
		string[] elements = commaSeparated.Split (',');
		return elements [UnityEngine.Random.Range (0, elements.Length)].Trim();
	}

	/// <summary>
	/// The order is StartPart at z -10.5, then pieces 1, 3, 5… are roads and pieces 2, 4… are
	/// grounds. This holds because the counter is odd right after StartPart.
	/// </summary>
	void SpawnPart() {
		if (SpawnedParts == 0) {
			SpawnPart ("StartPart", -10.5f);
		}
		if (SpawnedParts % 2 == 0) {
			SpawnPart (RandomElement (GroundsPrefabs));
		} else {
			SpawnPart (RandomElement (RoadsPrefabs));
		}
	}

	public void AdmobFailedToLoad(System.Object view, AdFailedToLoadEventArgs args) {
		Debug.Log("Failed to load Admob " + args.ToString());
	}

	/// <summary>
	/// When ad removal was bought after the request was made, the loaded banner stays hidden.
	/// </summary>
	public void AdmobSuccededToLoad(System.Object view, System.EventArgs args) {
		if (!MenuNavigation.IsAdRemoved ()) {
			BannerView adBanner = (BannerView)view;
			adBanner.Show ();
		}
	}

	/// <summary>
	/// Makes sure the banner is created and requested only once for the whole lifetime of this
	/// component, even across restarts.
	/// </summary>
	bool adBannerStarted = false;
	BannerView AdmobBannerView = null;

	public void HideBottomAd() {
		if (AdmobBannerView != null) {
			AdmobBannerView.Hide ();
		}
	}



	public static GameManager Instance() {
		return _Instance;
	}

	public void GetBackBottomAd() {
		if (!MenuNavigation.IsAdRemoved ()) {
			if (AdmobBannerView != null) {
				AdmobBannerView.Show ();
			}
		}
	}

	/// <summary>
	/// This resets a run. The steps are: reset the revive state and the ads, reset zoom and music,
	/// clear the counters, show the in-game menu, replace the hero, pool all pieces and rebuild the
	/// track, then reset the score labels.
	/// </summary>
	void Restart() {
		var restoreLife = RestoreLife.Instance ();
		if (restoreLife != null) {
			restoreLife.Restart ();
		}

		bool adIsRemoved = MenuNavigation.IsAdRemoved ();

		if (AdmobBannerView != null) {
			AdmobBannerView.Hide ();
		}
		if (!adIsRemoved && !adBannerStarted) {
			adBannerStarted = true;
			AdmobBannerView = new BannerView (GameSettings.admob_banner_id, AdSize.Banner, AdPosition.Bottom);
			AdmobBannerView.OnAdLoaded += AdmobSuccededToLoad;
			AdmobBannerView.OnAdFailedToLoad += AdmobFailedToLoad;
			AdmobBannerView.LoadAd (new AdRequest.Builder ().Build ());
		}

		ResetZoomToGame ();

		TurnOnGameOverMusic (false);
		playerStartGame = false;

		GameTime = 0;
		earnedCoinsInSession = 0;
		updateCoinsCount ();

		// Pops whatever menu is on top, such as the game-over panel, before pushing the in-game
		// panel.
		MenuNavigation.instance ().PopMenu ();
		MenuNavigation.instance ().PushMenu (IngamePanel);

		if (Hero != null) {
			GameObject.Destroy(Hero);
		}

		IsGameOver = false;

		CharactersProvider.CharacterInfo characterInfo = CharactersProvider.ActiveCharacterInfo ();
		Hero = (GameObject)Instantiate(Resources.Load (characterInfo.prefabName));
		Hero.transform.parent = transform;
		Hero.AddComponent<AudioListener> ();

		// The hero is created before the parts, since SpawnPart reads its HeroController score.
		// Old parts stay under GroundControl as inactive children. They are only pooled here, not
		// destroyed, so the next spawn can reuse them.
		for (int i=0;i<GroundControl.childCount;i++) {
			DestroyObjectInDead(GroundControl.GetChild(i).gameObject);
		}

		// The counter is reset so the next SpawnPart starts again with StartPart followed by a
		// road piece.
		LastSpawnedObject = null;
		SpawnedParts = 0;

		SpawnPart ();

		// If no object is tagged "Respawn", the hero stays where the prefab places it.
		GameObject respawn = GameObject.FindGameObjectWithTag ("Respawn");
		if (respawn != null) {
			Hero.transform.position = respawn.transform.position;
		}

		// Unlike Update, this fill has no per-frame cap, so the whole visible span exists before
		// the first frame. This object must have a Collider.
		while (LastSpawnedObject.GetComponent<Collider> ().bounds.max.z < GetComponent<Collider> ().bounds.max.z) {
			SpawnPart ();
		}

		foreach (Text t in IngameScoreText) {
			t.text = "0";
		}

		// Returns 0 when no best score has been saved yet.
		int bestScore = PlayerPrefs.GetInt ("best_score");

		foreach (Text t in IngameBestScore) {
			t.text = "Best: " + bestScore;
		}
	}

	public void PlayerStartToPlay() {
		playerStartGame = true;
	}

	public void GameisOvered(bool state) {
		IsGameOver = state;
	}

	void Update () {
		LerpCameraZoom ();

		// Update runs the spawn fill below even before the player starts and after game over, so
		// the track stays filled.
		HeroController heroController = Hero.GetComponent<HeroController> ();

		Debug.DrawLine (heroController.transform.position + Vector3.up, heroController.LastSafePlace + Vector3.up);

		if (!IsGameOver && playerStartGame) {
	        GameTime += Time.deltaTime;


	        float shiftStep = 0.0f;
	        if (ShiftAccelerationTime > 0)
	            shiftStep = Mathf.Floor(GameTime / ShiftAccelerationTime) * ShiftAcceleration;

	        float midZ = -5.0f;
	        // This is a signed square of the hero's distance ahead of z -5. For example, z -3
	        // gives +4, and z -7 gives -4, which is clamped to 0.
	        float distToMidZ = Mathf.Pow(Hero.transform.localPosition.z - midZ, 2.0f) * Mathf.Sign(Hero.transform.localPosition.z - midZ);
	        if (distToMidZ < 0.0f) {
	            distToMidZ = 0.0f;
	        }

	        float textureShift = distToMidZ;
	        if (textureShift < 1.0f) {
	            textureShift = 1.0f;
	        }
	        // The factor is at least 1. For example, hero z -3 at GameTime 12 gives 4 * (-2 +
	        // -0.2) = -8.8 units per second, so the further ahead the hero is, the faster the
	        // world scrolls back.
	        textureShift *= PermanentShiftSpeed + shiftStep;

	        float delta = (Shifting ? shiftSpeed : textureShift) * Time.deltaTime;
	        // The hero and every piece move by the same delta, so their relative layout is kept.
	        // Only their position against this object's collider changes.
	        Hero.transform.localPosition += new Vector3(0.0f, 0.0f, delta);
	        Hero.GetComponent<HeroController>().OnShift(delta);


	        for (int i = 0; i < GroundControl.childCount; i++) {
				Transform t = GroundControl.GetChild (i);
				t.localPosition += new Vector3(0.0f, 0.0f, delta);
			}
			if (Hero.transform.localPosition.z <= 0.0f) {
				Shifting = false;
			}

			for (int i = 0; i < GroundControl.childCount; i++) {
				GameObject g = GroundControl.GetChild (i).gameObject;
				// Pooled pieces stay as children, so inactive ones are skipped.
				if (g.activeSelf) {
					// A piece is pooled once its far edge is behind the near edge of this object's
					// collider.
					if (g.GetComponent<Collider> ().bounds.max.z < gameObject.GetComponent<Collider> ().bounds.min.z) {
						DestroyObjectInDead (g);
					}
				}
			}

		}

		int spawnedThisFrame = 0;
		// The post-increment lets the values 0, 1 and 2 pass, so at most three pieces are spawned
		// per frame.
		while (LastSpawnedObject.GetComponent<Collider> ().bounds.max.z < GetComponent<Collider> ().bounds.max.z && (spawnedThisFrame++)<3) {
			SpawnPart();
		}
	}

	private void TurnOnGameOverMusic(bool turnOn) {
		GameObject mainCamera = GameObject.FindGameObjectWithTag ("MainCamera");
		if (mainCamera != null) {
            // The track is a "GameOverTrack" child of the camera tagged MainCamera. It is rewound
            // to 0 on both play and stop.
            GameObject track = mainCamera.transform.FindChild ("GameOverTrack").gameObject;
			if (track != null) {
				track.SetActive(turnOn);
				AudioSource audioSource = track.GetComponent<AudioSource> ();
				audioSource.time = 0.0f;
				if (turnOn) {
					audioSource.Play ();
				} else {
					audioSource.Stop ();
				}
			}
		}
	}

	/// <summary>
	/// Counts game overs for this component's lifetime. Every fifth one shows an interstitial,
	/// unless "AdRemoved" is set.
	/// </summary>
	int deadcount = 0;
	
	public void OnGameover() {
		// Play game over music
		TurnOnGameOverMusic (true);
		deadcount++;
		bool adsRemoved = PlayerPrefs.GetInt ("AdRemoved", 0) != 0;

		if (deadcount%5 == 0 && !adsRemoved) {
			// Unity Ads are tried first, then a cached Chartboost interstitial, then StartApp.
			// Each fallback re-caches or reloads its next ad after showing one.
			if (Advertisement.isReady()) {
				Advertisement.Show();
			} else
			if (Chartboost.hasInterstitial(CBLocation.Default)) {
				Debug.Log("ChartboostSDK hasInterstitial"); 
				// Show an interstitial.
				Chartboost.showInterstitial(CBLocation.Default);
				// Cache the next interstitial.
				Chartboost.cacheInterstitial(CBLocation.Default);
			} else {
				StartApp.StartAppWrapper.showAd ();
				StartApp.StartAppWrapper.loadAd ();
			}
		}

		IsGameOver = true;

		int bestscoreOld = PlayerPrefs.GetInt("best_score");
		int newest = Hero.GetComponent<HeroController> ().score;

		// The new-record label shows only when the new score is strictly greater than the saved
		// best.
		NewRecordText.SetActive (newest > bestscoreOld);

		int bestscore = (bestscoreOld > newest) ? bestscoreOld : newest;
		// GameOverMenu.OnLeaderboard reads "LastScore" when it reports after a later sign-in.
		PlayerPrefs.SetInt ("LastScore", Hero.GetComponent<HeroController> ().score);

		MenuNavigation.instance ().PushMenu (GameoverPanel);

		ResetZoomToMenu ();

		// Coins from this run are added to the saved total, and the panel is given both numbers
		// for its count animation.
		int newTotalCoins = PlayerPrefs.GetInt ("Coins", 0) + earnedCoinsInSession;
		PlayerPrefs.SetInt ("Coins", newTotalCoins);

		GameoverPanel.GetComponent<GameOverMenu> ().EarnedCoins (earnedCoinsInSession, newTotalCoins);

		foreach (Text t in IngameBestScore) {
			t.text = "BEST: " + bestscore;
		}

		PlayerPrefs.SetInt("best_score", bestscore);
		if (Social.localUser.authenticated) {
			Social.ReportScore(newest, GameSettings.leaderboardid, (bool report_success) =>{
			});
		}
		PlayerPrefs.Save ();
	}

	public void UpdateScore(int score) {
		foreach (Text t in IngameScoreText) {
			t.text = "SCORE: " + score;
		}
	}

	public void OnRetry() {
		IngamePanel.SetActive (true);
		GameoverPanel.SetActive (false);
		Restart ();
	}

	public void OnPickupCoin() {
		earnedCoinsInSession++;
		updateCoinsCount ();
	}

	private void updateCoinsCount(){
		foreach (Text text in earnedCoinsText) {
			text.text = earnedCoinsInSession.ToString()+" C";
		}
	}

	Camera MainCamera() {
		return GameObject.FindGameObjectWithTag ("MainCamera").GetComponent<Camera>();
	}

	public void OnChangeZoom() {
		if (IsGameOver)
			return;
		
		int level = PlayerPrefs.GetInt ("ZoomLevel", 0);

		ZoomStartLevel = ZoomLevels [level];

		// Steps to the next level and wraps around. With two levels, 0 becomes 1 and 1 becomes 0.
		// Adding the length keeps the operand positive.
		level = (level + 1 + ZoomLevels.GetLength (0)) % ZoomLevels.GetLength (0);
		PlayerPrefs.SetInt ("ZoomLevel", level);
		PlayerPrefs.Save ();

		// Setting 1 starts the countdown in LerpCameraZoom, which goes from the start size to the
		// target size.
		ZoomLerpTime = 1.0f;

		Camera cam = MainCamera ();
		if (cam != null) {
			// The actual camera size replaces the table value as the start point, so a change made
			// during a transition continues from where the camera is now.
			ZoomStartLevel = cam.orthographicSize;
		}
		ZoomTargetLevel = ZoomLevels [level];
	}

	void ResetZoomToMenu() {
		ZoomLerpTime = 0.0f;
		Camera cam = MainCamera ();
		if (cam != null) {
			cam.orthographicSize = 2.15f;
		}
	}

	void ResetZoomToGame() {
		ZoomLerpTime = 0.0f;
		int level = PlayerPrefs.GetInt ("ZoomLevel", 0);
		Camera cam = MainCamera ();
		if (cam != null) {
			cam.orthographicSize = ZoomLevels [level];
		}
	}

	/// <summary>
	/// The zoom runs from t = 1 down to 0, and t falls by deltaTime / ZoomTransitionTime each
	/// frame. For example, start 2, target 4 and t = 0.25 give 4 + (2 - 4) * 0.25 = 3.5.
	/// </summary>
	void LerpCameraZoom() {
		if (ZoomLerpTime > 0.0f) {
			float t = ZoomLerpTime;

			float current = Mathf.Lerp (ZoomTargetLevel, ZoomStartLevel, t);

			ZoomLerpTime -= Time.deltaTime / ZoomTransitionTime;
			if (ZoomLerpTime <= 0.0f) {
				ZoomLerpTime = 0.0f;
				current = ZoomTargetLevel;
			}

			Camera cam = MainCamera ();
			if (cam != null) {
				cam.orthographicSize = current;
			}
		}
	}

	public void PerformRevive() {
		if (Hero != null) {
			HeroController heroController = Hero.GetComponent<HeroController> ();
			heroController.PerformRevive ();

			Vector3 safePlace = heroController.LastSafePlace;
			// This is how far the safe place lies behind z -5.5. Only a negative offset is kept,
			// and it is then flipped. For example, safe z -8 gives -2.5, which becomes 2.5: the
			// hero lands at z -5.5 and every piece moves +2.5 with it. A safe z of -5.5 or more
			// moves nothing.
			float offset = safePlace.z - (-5.5f);

			Debug.Log ("LastSafePlace is " + safePlace.z + " offset is " + offset);

			if (offset > 0.0f) {
				offset = 0.0f;
			}
			offset *= -1.0f;

			Hero.transform.position = safePlace + new Vector3 (0.0f, 0.0f, offset);

			for (int i=0; i<GroundControl.childCount; i++) {
				Transform t = GroundControl.GetChild (i);
				t.localPosition += new Vector3(0.0f, 0.0f, offset);	
			}
		}
	}

	/// <summary>
	/// The hero's controller decides what game over does. Nothing happens if there is no hero.
	/// </summary>
	public void PerformGameover() {
		if (Hero != null) {
			HeroController heroController = Hero.GetComponent<HeroController> ();
			heroController.PerformGameover ();
		}
	}
}
