/*
 * Drives the endless-runner game through whole scenes and checks the results through its text
 * fields, PlayerPrefs keys, pooled track parts and the ad, store and social classes. Every test
 * goes through Start, which clears the shared engine state, builds the scene, applies optional
 * PlayerPrefs setup and runs a tenth of a second so startup code has run. After that, tests call
 * game, game-over and shop handlers directly and advance time with Scene.Run or Engine.Frame.
 * Because the engine state is static and shared, tests must not overlap, and each one begins with
 * a reset.
 */
using System;
using System.IO;
using System.Linq;
using Billing;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs the game's own classes in the scene example/ builds, frame by frame.
public class GameTests {
	/// <summary>
	/// The setup runs after Build but before the first Run, so PlayerPrefs values it writes are
	/// already present when the game's startup reads them.
	/// </summary>
	static Scene Start(Action<Scene> setup = null) {
		Engine.Reset();
		var s = Scene.Build();
		setup?.Invoke(s);
		s.Run(0.1f);
		return s;
	}

	/// <summary>
	/// Only active children count as parts, because parts handed back to the pool stay under the
	/// ground but are deactivated.
	/// </summary>
	static Transform[] Parts(Scene s) {
		var ground = s.Ground();
		return Enumerable.Range(0, ground.childCount).Select(ground.GetChild).Where(t => t.gameObject.activeSelf).ToArray();
	}

	/// <summary>
	/// Counts the active children, which is how obstacle generators show how many obstacles they
	/// display.
	/// </summary>
	static int Shown(Transform t) => Enumerable.Range(0, t.childCount).Count(i => t.GetChild(i).gameObject.activeSelf);
	/// <summary>
	/// The far edge is the collider's maximum z, which is what parts are chained by and what the
	/// game's own collider is measured against.
	/// </summary>
	static float FarEdge(Component c) => c.GetComponent<Collider>().bounds.max.z;
	static Camera MainCamera() => GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();

	/// <summary>
	/// Captures standard output, or standard error when errors is true, while the action runs; the
	/// finally block puts the original writer back even if the action throws.
	/// </summary>
	static string Printed(Action act, bool errors = false) {
		var was = errors ? Console.Error : Console.Out;
		var written = new StringWriter();
		if (errors) Console.SetError(written); else Console.SetOut(written);
		try { act(); } finally { if (errors) Console.SetError(was); else Console.SetOut(was); }
		return written.ToString();
	}

	/// <summary>
	/// Sets the coin balance, ends a run and opens the character shop, then runs one frame so the
	/// shop can draw its first character.
	/// </summary>
	static Scene ShopOpen(int coins) {
		var s = Start(x => PlayerPrefs.SetInt("Coins", coins));
		s.Game.PerformGameover();
		s.GameOver.OnChangeCharacter();
		s.Run(0.1f);
		return s;
	}

	[Fact]
	public void StartLaysTheTrackAndPutsTheActiveHeroAtRespawn() {
		var s = Start(x => { PlayerPrefs.SetInt("best_score", 7); PlayerPrefs.SetInt("ActiveCharacter", 1); });
		Assert.Equal("YOUR_UNITYADS_ID", Advertisement.gameId);
		var parts = Parts(s);
		Assert.Equal("StartPart(Clone)", parts[0].name);
		// The start part sits at z -10.5, and each part after it begins exactly at the previous
		// part's far edge, with roads and grounds alternating.
		Assert.Equal(-10.5f, parts[0].position.z);
		for (int i = 1; i < parts.Length; i++) {
			Assert.StartsWith(i % 2 == 1 ? "road" : "ground", parts[i].name);
			Assert.Equal(FarEdge(parts[i - 1]), parts[i].position.z, 3);
		}
		// Parts are laid until the track just covers the game object's collider, so the last part
		// passes its far edge and the part before it stops short.
		Assert.True(FarEdge(parts.Last()) >= FarEdge(s.Game) && FarEdge(parts[parts.Length - 2]) < FarEdge(s.Game));
		Assert.All(parts[1].gameObject.GetComponentsInChildren<ObjectGenerator>(), g => Assert.Equal(1, Shown(g.transform)));
		Assert.Equal("Seal(Clone)", s.Hero().name);
		// The hero is spawned at the respawn depth of -6 and is the seal because ActiveCharacter
		// was set to 1 before startup.
		Assert.Equal(-6f, s.Hero().transform.position.z);
		Assert.Equal("0", s.Game.IngameScoreText[0].text);
		Assert.Equal("Best: 7", s.Game.IngameBestScore[0].text);
		Assert.True(s.Game.IngamePanel.activeSelf && !s.Game.GameoverPanel.activeSelf);
	}

	[Fact]
	public void ScrollingMovesHeroAndPartsTogetherAndRecyclesThePartsBehind() {
		var s = Start();
		var hero = s.Hero().transform;
		var start = Parts(s)[0];
		s.Game.PlayerStartToPlay();
		s.Run(1);
		// In one second the hero and the start part both move from their starting depths (-6 and
		// -10.5) by -2, so they scroll at the same speed.
		Assert.Equal(-8f, hero.position.z, 3);
		Assert.Equal(-12.5f, start.position.z, 3);
		s.Run(2);
		// After two more seconds the start part is behind the hero and has been deactivated for
		// reuse, and new parts still cover the collider.
		Assert.False(start.gameObject.activeSelf);
		Assert.True(FarEdge(Parts(s).Last()) >= FarEdge(s.Game));
	}

	[Fact]
	public void SpeedGrowsWithTheHerosLeadAndTimeAndShiftingOverridesIt() {
		var s = Start();
		var hero = s.Hero().transform;
		s.Game.PlayerStartToPlay();
		hero.localPosition = new Vector3(0, 0, -2);
		Engine.Frame(0.1f);
		// At z -2 the hero is expected to move by -1.8 in a 0.1 second frame, which is 18 units a
		// second.
		Assert.Equal(-2 - 9 * 2 * 0.1f, hero.localPosition.z, 3);
		hero.localPosition = new Vector3(0, 0, -8);
		s.Game.GameTime = 5;
		Engine.Frame(0.1f);
		// At z -8 with GameTime 5 the expected step is only -0.21, which is 2.1 units a second.
		Assert.Equal(-8 - 2.1f * 0.1f, hero.localPosition.z, 3);
		hero.localPosition = new Vector3(0, 0, 0.5f);
		s.Game.ShiftToPlayer();
		Engine.Frame(0.1f);
		// The next assertion starts from -0.5, so it relies on shiftSpeed times 0.1 being -1,
		// taking the hero from 0.5 to -0.5.
		Assert.Equal(0.5f + s.Game.shiftSpeed * 0.1f, hero.localPosition.z, 3);
		Assert.True(hero.localPosition.z <= 0);
		Engine.Frame(0.1f);
		// Once shifting is over, the normal rule applies again: 4.5 squared times 2.1 times 0.1
		// gives a step of about -4.25, ending near -4.75.
		Assert.Equal(-0.5f - 4.5f * 4.5f * 2.1f * 0.1f, hero.localPosition.z, 3);
	}

	[Fact]
	public void AtMostThreePartsAreSpawnedAFrame() {
		var s = Start();
		int parts = Parts(s).Length;
		// A 200-unit collider needs far more parts than one frame may add, so exactly three new
		// parts show that spawning is capped per frame.
		s.Game.GetComponent<Collider>().size = new Vector3(10, 2, 200);
		Engine.Frame(0.01f);
		Assert.Equal(parts + 3, Parts(s).Length);
	}

	[Fact]
	public void ThePoolHandsPartsBackLastInFirstOutAndNeverTwice() {
		var game = Start().Game;
		var a = game.PrefabInstance("ground1");
		var b = game.PrefabInstance("ground1");
		// Both instances go back to the pool, and returning b a second time must not add it twice.
		game.DestroyObjectInDead(a);
		game.DestroyObjectInDead(b);
		game.DestroyObjectInDead(b);
		Assert.False(b.activeSelf);
		// The pool is a stack, so b comes back first and then a, and the third request has to
		// build a new active clone.
		Assert.Same(b, game.PrefabInstance("ground1"));
		Assert.Same(a, game.PrefabInstance("ground1"));
		var c = game.PrefabInstance("ground1");
		Assert.True(c != a && c != b && c.activeSelf);
		Assert.Equal("ground1(Clone)", c.name);
	}

	[Fact]
	public void ObstaclesFollowTheRoadsPassedUpToTheMaximum() {
		var s = Start();
		var before = s.Game.gameObject.GetComponentsInChildren<ObjectGenerator>();
		// Score 25 and a collider of length 40 make one new part with a generator appear in the
		// next frame, and that generator is expected to show three obstacles.
		s.Hero().score = 25;
		s.Game.GetComponent<Collider>().size = new Vector3(10, 2, 40);
		Engine.Frame(0.01f);
		var spawned = s.Game.gameObject.GetComponentsInChildren<ObjectGenerator>().Except(before).Single();
		Assert.Equal(3, Shown(spawned.transform));
		// With 100 roads passed, the visible count stops at MaxObstacles.
		spawned.setRoadsPassed(100);
		spawned.UpdateForT();
		Assert.Equal(spawned.MaxObstacles, Shown(spawned.transform));
	}

	[Fact]
	public void ScoreAndCoinsShowOnTheIngamePanel() {
		var s = Start();
		s.Game.UpdateScore(12);
		s.Game.OnPickupCoin();
		s.Game.OnPickupCoin();
		// After UpdateScore the label reads "SCORE: 12", not the bare "0" shown at start, and
		// coins show as a count followed by " C".
		Assert.Equal("SCORE: 12", s.Game.IngameScoreText[0].text);
		Assert.Equal("2 C", s.Game.earnedCoinsText[0].text);
	}

	[Fact]
	public void ZoomCyclesTheSavedLevelAndEasesOverASecondButNotAfterGameOver() {
		var s = Start();
		Assert.Equal(2f, MainCamera().orthographicSize);
		s.Game.OnChangeZoom();
		Assert.Equal(1, PlayerPrefs.GetInt("ZoomLevel"));
		s.Run(0.5f);
		// Zoom level 1 uses size 4 instead of 2, and the change eases in: halfway through the
		// second the size is near 3, and after 1.1 seconds it is 4.
		Assert.InRange(MainCamera().orthographicSize, 2.9f, 3.2f);
		s.Run(0.6f);
		Assert.Equal(4f, MainCamera().orthographicSize);
		s.Game.OnChangeZoom();
		s.Run(1.1f);
		// Pressing again wraps back to level 0 and size 2.
		Assert.Equal(0, PlayerPrefs.GetInt("ZoomLevel"));
		Assert.Equal(2f, MainCamera().orthographicSize);
		s.Game.PerformGameover();
		s.Game.OnChangeZoom();
		s.Run(1.1f);
		Assert.Equal(0, PlayerPrefs.GetInt("ZoomLevel"));
		// After game over, the zoom button leaves the saved level alone, and the camera is
		// expected to end at 2.15.
		Assert.Equal(2.15f, MainCamera().orthographicSize);
	}

	[Fact]
	public void GameOverBanksTheCoinsKeepsTheBestAndCountsUpBeforeTheButtons() {
		var s = Start(x => { PlayerPrefs.SetInt("best_score", 5); PlayerPrefs.SetInt("Coins", 10); });
		Social.localUser.Authenticate(signedIn => { });
		s.Hero().score = 8;
		for (int i = 0; i < 3; i++) s.Game.OnPickupCoin();
		s.Game.PerformGameover();
		var track = GameObject.FindGameObjectWithTag("MainCamera").transform.FindChild("GameOverTrack");
		Assert.True(track.gameObject.activeSelf && track.GetComponent<AudioSource>().isPlaying);
		Assert.True(s.Game.GameoverPanel.activeSelf && !s.Game.IngamePanel.activeSelf && s.Game.NewRecordText.activeSelf);
		// Best score rises from 5 to 8, the 3 picked-up coins are added to the 10 already saved to
		// make 13, and with a signed-in user the leaderboard gets 8.
		Assert.Equal(8, PlayerPrefs.GetInt("best_score"));
		Assert.Equal(13, PlayerPrefs.GetInt("Coins"));
		Assert.Equal(8, Social.BestScore(GameSettings.leaderboardid));
		s.Run(0.5f);
		// The game-over panel counts coins from the run into the total over about a second, so
		// halfway through 1 or 2 have moved across.
		Assert.InRange(int.Parse(s.GameOver.TotalCoins[0].text), 11, 12);
		Assert.InRange(int.Parse(s.GameOver.CollectedCoins[0].text), 1, 2);
		s.Run(0.6f);
		Assert.Equal("13", s.GameOver.TotalCoins[0].text);
		Assert.Equal("0", s.GameOver.CollectedCoins[0].text);
		// The buttons stay hidden while the count runs and only appear, grown to full scale, about
		// 1.5 seconds after it ends.
		Assert.All(s.GameOver.HideOnCountButtons, b => Assert.False(b.gameObject.activeSelf));
		s.Run(1.5f);
		Assert.All(s.GameOver.HideOnCountButtons, b => Assert.True(b.gameObject.activeSelf && b.transform.localScale.x == 1));

		s.Game.OnRetry();
		s.Run(0.1f);
		s.Hero().score = 3;
		s.Game.PerformGameover();
		// A score of 3 is below the best of 8, so there is no new record, and the label now reads
		// "BEST: 8".
		Assert.False(s.Game.NewRecordText.activeSelf);
		Assert.Equal(8, PlayerPrefs.GetInt("best_score"));
		Assert.Equal("BEST: 8", s.Game.IngameBestScore[0].text);
		Assert.Equal("13", s.GameOver.TotalCoins[0].text);
		// No coins were picked up in this run, so the buttons appear straight away.
		Assert.All(s.GameOver.HideOnCountButtons, b => Assert.True(b.gameObject.activeSelf));
	}

	[Fact]
	public void EveryFifthGameOverShowsAnInterstitialUnlessAdsAreRemoved() {
		var s = Start();
		for (int i = 1; i <= 10; i++) {
			if (i == 6) PlayerPrefs.SetInt("AdRemoved", 1);
			s.Game.PerformGameover();
			// The first interstitial shows on the fifth game over; from the sixth on, ads are
			// removed, so the tenth adds nothing and the count stays at 1.
			Assert.Equal(i < 5 ? 0 : 1, Advertisement.shown);
			s.Game.OnRetry();
			s.Run(0.1f);
		}
	}

	[Fact]
	public void ReviveMovesAHeroBehindMinusFiveAndAHalfUpToItWithTheGround() {
		var s = Start();
		var hero = s.Hero();
		s.Game.PlayerStartToPlay();
		s.Run(1);
		s.Game.PerformGameover();
		var part = Parts(s)[0];
		float partZ = part.position.z;
		s.Game.PerformRevive();
		// The hero had fallen back to -8, so revive places it at -5.5 and moves the ground forward
		// by the same 2.5 units.
		Assert.Equal(-5.5f, hero.transform.position.z, 3);
		Assert.Equal(partZ + 2.5f, part.position.z, 3);
		s.Run(0.5f);
		// Scrolling continues after revive, so half a second later the hero is behind -5.5 again.
		Assert.True(hero.transform.position.z < -5.5f);

		hero.LastSafePlace = new Vector3(0, 0, -3);
		partZ = part.position.z;
		s.Game.PerformRevive();
		// A last safe place at -3, ahead of -5.5, is used as is, and the ground is not moved.
		Assert.Equal(-3f, hero.transform.position.z, 3);
		Assert.Equal(partZ, part.position.z, 3);
	}

	[Fact]
	public void RetryStartsANewRunOnThePooledParts() {
		// With only one road prefab and one ground prefab, a retry has to reuse pooled parts, so
		// the number of ground children does not grow.
		var s = Start(x => { x.Game.RoadsPrefabs = "road1"; x.Game.GroundsPrefabs = "ground1"; });
		s.Game.PlayerStartToPlay();
		s.Run(1);
		s.Game.OnPickupCoin();
		s.Game.PerformGameover();
		int made = s.Ground().childCount;
		s.Game.OnRetry();
		s.Run(0.1f);
		Assert.Equal(made, s.Ground().childCount);
		Assert.Equal(-10.5f, Parts(s)[0].position.z);
		Assert.Equal(-6f, s.Hero().transform.position.z);
		Assert.Equal("0 C", s.Game.earnedCoinsText[0].text);
		Assert.True(s.Game.IngamePanel.activeSelf && !s.Game.GameoverPanel.activeSelf);
	}

	[Fact]
	public void TheShopWrapsAroundAndUnlocksOnlyWhatTheWalletCovers() {
		var s = ShopOpen(60);
		// Opening the shop deactivates the game object and hides the banner.
		Assert.False(s.Game.gameObject.activeSelf);
		Assert.False(BannerView.created[0].shown);
		Assert.Equal("PENGUIN", s.Shop._charNameTitle[0].text);
		Assert.Equal("UNLOCKED", s.Shop._charPrice[0].text);
		Assert.Equal("SELECT", s.Shop._buttonTitle[0].text);
		Assert.Equal("60", s.Shop._walletCount[0].text);
		s.Shop.OnPrevCharacter();
		// Going back from the first character wraps around to the last one.
		Assert.Equal("POLAR BEAR", s.Shop._charNameTitle[0].text);
		s.Shop.OnBuyCharacter();
		Assert.Equal("60", s.Shop._walletCount[0].text);
		// An unlock the wallet cannot pay for leaves the coins unchanged and flashes the add-coins
		// button green; after 2.1 seconds it is white again at normal scale.
		Assert.Equal(Color.green, s.Shop._buttonAddCoins[0].image.color);
		s.Run(2.1f);
		Assert.Equal(Color.white, s.Shop._buttonAddCoins[0].image.color);
		Assert.Equal(1f, s.Shop._buttonAddCoins[0].transform.localScale.x, 3);
		s.Shop.OnNextCharacter();
		s.Shop.OnNextCharacter();
		Assert.Equal("UNLOCK", s.Shop._buttonTitle[0].text);
		s.Shop.OnBuyCharacter();
		// Two steps forward wrap past the first character to the seal, and unlocking it takes 50
		// of the 60 coins.
		Assert.Equal("10", s.Shop._walletCount[0].text);
		Assert.Equal("UNLOCKED", s.Shop._charPrice[0].text);
		s.Run(0.1f);
		Assert.Equal("Seal(Clone)", s.Shop._playerStage.transform.GetChild(0).name);
		// The stage always holds a single model, the one for the character on display.
		Assert.Equal(1, s.Shop._playerStage.transform.childCount);
	}

	[Fact]
	public void SelectingMakesTheCharacterActiveForTheNextRunAndEscapeCloses() {
		var s = ShopOpen(0);
		s.Shop.OnNextCharacter();
		s.Shop.OnBuyCharacter();
		// Buying with an empty wallet neither unlocks the character nor makes it active.
		Assert.Equal(0, PlayerPrefs.GetInt("ActiveCharacter"));
		Assert.True(s.Shop.gameObject.activeSelf);
		PlayerPrefs.SetInt("Unlocked_seal", 1);
		// Once the character is unlocked, the same button selects it, closes the shop and brings
		// back the game-over panel and the banner.
		s.Shop.OnBuyCharacter();
		Assert.False(s.Shop.gameObject.activeSelf);
		Assert.True(s.Game.GameoverPanel.activeSelf && s.Game.gameObject.activeSelf && BannerView.created[0].shown);
		s.Game.OnRetry();
		s.Run(0.1f);
		Assert.Equal("Seal(Clone)", s.Hero().name);

		s.Game.PerformGameover();
		s.GameOver.OnChangeCharacter();
		// Escape closes the shop the same way the back button does.
		Input.Press(KeyCode.Escape);
		s.Run(0.1f);
		Assert.False(s.Shop.gameObject.activeSelf);
		Assert.True(s.Game.GameoverPanel.activeSelf);
	}

	[Fact]
	public void UnpaidPurchasesGrantNothing() {
		var s = ShopOpen(3);
		s.Shop.OnAddCoins();
		s.GameOver.OnRemoveAds();
		s.GameOver.OnRestorePurchases();
		Assert.Equal("3", s.Shop._walletCount[0].text);
		Assert.False(MenuNavigation.IsAdRemoved());
	}

	[Fact]
	public void ApprovedPurchasesAddCoinsToTheWalletAndRemoveTheAds() {
		var s = ShopOpen(3);
		// Only after purchases are approved do the store handlers grant anything: 25 coins, which
		// takes 3 to 28, and the ad removal.
		Store.ApprovePurchases();
		s.Shop.OnAddCoins();
		Assert.Equal("28", s.Shop._walletCount[0].text);
		s.GameOver.OnRemoveAds();
		Assert.True(MenuNavigation.IsAdRemoved());
		s.Shop.OnBack();
		Assert.False(BannerView.created[0].shown);
		Assert.False(s.GameOver.RemoveAdsButton.activeSelf);
		PlayerPrefs.SetInt("AdRemoved", 0);
		// Restore sets the ad-removed flag again after it is cleared by hand.
		s.GameOver.OnRestorePurchases();
		Assert.True(MenuNavigation.IsAdRemoved());
	}

	[Fact]
	public void TheBannerIsMadeOnceHiddenInTheShopAndBackAfter() {
		var s = Start();
		var banner = Assert.Single(BannerView.created);
		Assert.True(banner.shown);
		Assert.Equal(GameSettings.admob_banner_id, banner.adUnitId);
		s.Game.PerformGameover();
		s.GameOver.OnChangeCharacter();
		Assert.False(banner.shown);
		s.Shop.OnBack();
		Assert.True(banner.shown);
		s.Game.OnRetry();
		// Retrying reuses the same banner instead of making another one.
		Assert.Single(BannerView.created);

		Start(x => PlayerPrefs.SetInt("AdRemoved", 1));
		// When ads were already removed before startup, the new scene creates no banner at all.
		Assert.Empty(BannerView.created);
	}

	[Fact]
	public void TheLeaderboardSignsInAndReportsTheLastScoreBeforeShowing() {
		var s = Start();
		s.Hero().score = 9;
		s.Game.PerformGameover();
		// Game over does not post to the leaderboard while no one is signed in.
		Assert.Equal(0, Social.BestScore(GameSettings.leaderboardid));
		// The leaderboard button signs in first and posts the last score, so the printed board
		// shows 9.
		Assert.Contains("best 9", Printed(s.GameOver.OnLeaderboard));
		Assert.True(Social.localUser.authenticated);
		PlayerPrefs.SetInt("LastScore", 20);
		// Even with LastScore set to 20 by hand, the printed best is still expected to be 9.
		Assert.Contains("best 9", Printed(s.GameOver.OnLeaderboard));
	}

	[Fact]
	public void ShareSendsTheGamesNameAndLink() {
		var printed = Printed(Start().GameOver.onShare);
		// Sharing is checked through the Android send intent written to standard output, with
		// plain text carrying the game name and the share link.
		Assert.Contains("startActivity: action=android.intent.action.SEND; type=text/plain", printed);
		Assert.Contains("android.intent.extra.TEXT=", printed);
		Assert.Contains(GameSettings.ApplicationName, printed);
		Assert.Contains(GameSettings.AndroidShareLink, printed);
	}

	[Fact]
	public void RateOpensTheStoreLink() {
		Assert.Contains("Open URL: " + GameSettings.AndroidRateLink, Printed(Start().GameOver.OnRate));
	}

	[Fact]
	public void AnUnassignedInAppShopIsLoggedAsAnError() {
		var menu = Start().GameOver;
		menu.inAppShop = null;
		// Without an assigned in-app shop, both store buttons write an error to standard error
		// instead of acting.
		Assert.Contains("InAppShop is not assigned", Printed(menu.OnRemoveAds, true));
		Assert.Contains("InAppShop is not assigned", Printed(menu.OnRestorePurchases, true));
	}
}
