// The start: does the engine's part. Builds the scene the game's scripts expect with blank
// placeholder prefabs, runs frames of 1/30 s, and turns each typed line into the click, key or
// game event the engine would deliver.
using System;
using System.Collections.Generic;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the parts of the built scene that Program binds lines to; Buttons lets it test whether a
/// line's button is shown.
/// </summary>
public class Scene {
	public GameManager Game;
	public GameOverMenu GameOver;
	public CharacterStore Shop;
	public InAppShop InApp;
	// The object each typed line's button stands on, by line.
	public readonly Dictionary<string, GameObject> Buttons = new Dictionary<string, GameObject>();

	// Builds the scene as a loaded one has it: fields set before the objects are first shown,
	// menus hidden. The game starts with the first frame.
	public static Scene Build() {
		var s = new Scene();
		// Each Prefab call registers its placeholder with Resources under its name; the number is
		// its depth along z.
		Prefab("StartPart", 6);
		ObjectGenerator generator = null;
		foreach (var road in new[] { "road1", "road2" }) {
			// Each road prefab carries its own Obstacles child and ObjectGenerator, so every clone
			// of the road gets copies of both.
			var obstacles = new GameObject("Obstacles");
			obstacles.transform.parent = Prefab(road, 3).transform;
			// Set after parenting, since the parent setter keeps the world position; z 1.5 is the
			// middle of the road's 3 rows.
			obstacles.transform.localPosition = new Vector3(0, 0, 1.5f);
			// Added once the object sits under the prefab, which is not active in the hierarchy,
			// so this template's generator is not woken.
			generator = obstacles.AddComponent<ObjectGenerator>();
		}
		// The default "iceblock,snowman" registers iceblock and snowman, trimmed as
		// ObjectGenerator trims them.
		foreach (var name in generator.ObstaclesPrefabs.Split(',')) Prefab(name.Trim(), 1);
		Prefab("ground1", 2);
		Prefab("ground2", 2);
		foreach (var character in CharactersProvider.Characters()) Prefab(character.prefabName, 1).AddComponent<HeroController>();

		var camera = Make("MainCamera", null, "MainCamera");
		camera.AddComponent<Camera>();
		Make("GameOverTrack", camera).AddComponent<AudioSource>();
		var respawn = Make("Respawn", null, "Respawn");
		respawn.transform.position = new Vector3(0, 0, -6);
		var navigation = Make("MenuNavigation");
		navigation.AddComponent<MenuNavigation>();
		var restoreLife = Make("RestoreLife");
		restoreLife.AddComponent<RestoreLife>();
		var inApp = Make("InAppShop");
		s.InApp = inApp.AddComponent<InAppShop>();

		// The box spans z -10 to 20: center 5, and half of 30 is 15.
		var controller = Make("GameController", null, Tags.GAME_CONTROLLER);
		var area = controller.AddComponent<Collider>();
		area.center = new Vector3(0, 0, 5);
		area.size = new Vector3(10, 2, 30);
		// Added while its object is hidden, so GameManager's Awake waits until the object is shown
		// at the end and sees the fields set below.
		var game = s.Game = controller.AddComponent<GameManager>();
		game.IngamePanel = Make("IngamePanel");
		game.IngameScoreText = new[] { Label(game.IngamePanel, "Score") };
		game.IngameBestScore = new[] { Label(game.IngamePanel, "Best") };
		game.earnedCoinsText = new[] { Label(game.IngamePanel, "Coins") };

		// Records the button under its typed line; the Image comes first because Button.image
		// reads it from the same object.
		Button ButtonOn(GameObject panel, string line) {
			var button = Make(line, panel);
			button.AddComponent<Image>();
			s.Buttons[line] = button;
			return button.AddComponent<Button>();
		}

		var shop = Make("ShopPanel");
		var store = s.Shop = shop.AddComponent<CharacterStore>();
		store._playerStage = Make("PlayerStage", shop);
		store._charNameTitle = new[] { Label(shop, "Name") };
		store._charPrice = new[] { Label(shop, "Price") };
		store._buttonTitle = new[] { Label(ButtonOn(shop, "buy").gameObject, "Title") };
		store._walletCount = new[] { Label(shop, "Wallet") };
		store._buttonAddCoins = new[] { ButtonOn(shop, "addcoins") };
		foreach (var line in new[] { "next", "prev", "back" }) ButtonOn(shop, line);
		store.GameStage = controller;
		store.inappShop = s.InApp;
		// Linked both ways: a paid coin purchase refreshes this store's coins.
		s.InApp.characterStore = store;

		var gameover = game.GameoverPanel = Make("GameoverPanel");
		var menu = s.GameOver = gameover.AddComponent<GameOverMenu>();
		var newRecord = Label(gameover, "NewRecord");
		newRecord.text = "NEW RECORD!";
		game.NewRecordText = newRecord.gameObject;
		menu.CollectedCoins = new[] { Label(gameover, "Collected") };
		menu.TotalCoins = new[] { Label(gameover, "Total") };
		menu.HideOnCountButtons = new[] { "retry", "shop", "leaderboard", "share", "rate" }.Select(line => ButtonOn(gameover, line)).ToArray();
		menu.LeaderboardButton = s.Buttons["leaderboard"];
		menu.RemoveAdsButton = ButtonOn(gameover, "removeads").gameObject;
		ButtonOn(gameover, "restore");
		menu.inAppShop = s.InApp;
		menu.shopMenu = shop;

		// Shown in this order, so MenuNavigation and RestoreLife register their instances before
		// GameManager wakes; the three panels stay hidden.
		foreach (var shown in new[] { camera, respawn, navigation, restoreLife, inApp, controller }) shown.SetActive(true);
		return s;
	}

	// A blank placeholder prefab: a box collider `depth` rows deep along z, from its origin.
	static GameObject Prefab(string name, float depth) {
		// With depth 6, center z 3 and size 6 cover z 0 to 6, y 0 to 1 and x -5 to 5.
		var prefab = new GameObject(name);
		Resources.Add(name, prefab);
		var box = prefab.AddComponent<Collider>();
		box.center = new Vector3(0, 0.5f, depth / 2);
		box.size = new Vector3(10, 1, depth);
		return prefab;
	}

	// Objects at the top of the scene start hidden; their children are shown with them.
	static GameObject Make(string name, GameObject parent = null, string tag = "Untagged") {
		var g = new GameObject(name) { tag = tag };
		if (parent == null) g.SetActive(false);
		else g.transform.parent = parent.transform;
		return g;
	}

	static Text Label(GameObject parent, string name) => Make(name, parent).AddComponent<Text>();

	public void Run(float seconds) {
		// Runs Math.Round(seconds × 30) frames: 0.5 s gives 15, 1 s gives 30, and under 1/60 s
		// gives none.
		for (int i = 0; i < Math.Round(seconds * 30); i++) Engine.Frame(1 / 30f);
	}

	public HeroController Hero() {
		var t = Game.transform;
		// The controller's last child with a HeroController; Last throws when there is none.
		return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).GetComponent<HeroController>()).Last(h => h != null);
	}

	public Transform Ground() => Game.transform.FindChild("GroundControl");

	public void Print() {
		// Prints only the shown panels, and of each only its active texts and buttons.
		foreach (var panel in new[] { Game.IngamePanel, Game.GameoverPanel, Shop.gameObject }.Where(p => p.activeSelf))
			Console.WriteLine("[" + panel.name + "] " + string.Join(" | ", panel.GetComponentsInChildren<Text>().Select(t => t.name + ": " + t.text))
				+ " | buttons: " + string.Join(" ", panel.GetComponentsInChildren<Button>().Select(b => b.name)));
		var ground = Ground();
		int parts = Enumerable.Range(0, ground.childCount).Count(i => ground.GetChild(i).gameObject.activeSelf);
		// Reads the first banner created: none before any exists, else whether it is shown.
		string banner = BannerView.created.Count == 0 ? "none" : BannerView.created[0].shown ? "shown" : "hidden";
		Console.WriteLine($"  hero z {Hero().transform.position.z:0.00}, parts {parts}, camera {Camera().orthographicSize:0.00}, banner {banner}");
	}

	static Camera Camera() => GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
}

public static class Program {
	public static void Main() {
		var s = Scene.Build();
		// Maps each first word to the object that must be on screen and the call to make; a null
		// object, as for esc, is always allowed.
		var lines = new Dictionary<string, (GameObject on, Action act)> {
			["tap"] = (s.Game.IngamePanel, s.Game.PlayerStartToPlay),
			["coin"] = (s.Game.IngamePanel, s.Game.OnPickupCoin),
			["zoom"] = (s.Game.IngamePanel, s.Game.OnChangeZoom),
			["die"] = (s.Game.IngamePanel, s.Game.PerformGameover),
			["revive"] = (s.Game.GameoverPanel, s.Game.PerformRevive),
			["retry"] = (s.Buttons["retry"], s.Game.OnRetry),
			["shop"] = (s.Buttons["shop"], s.GameOver.OnChangeCharacter),
			["next"] = (s.Buttons["next"], s.Shop.OnNextCharacter),
			["prev"] = (s.Buttons["prev"], s.Shop.OnPrevCharacter),
			["buy"] = (s.Buttons["buy"], s.Shop.OnBuyCharacter),
			["addcoins"] = (s.Buttons["addcoins"], s.Shop.OnAddCoins),
			["back"] = (s.Buttons["back"], s.Shop.OnBack),
			["esc"] = (null, () => Input.Press(KeyCode.Escape)),
			["removeads"] = (s.Buttons["removeads"], s.GameOver.OnRemoveAds),
			["restore"] = (s.Buttons["restore"], s.GameOver.OnRestorePurchases),
			["share"] = (s.Buttons["share"], s.GameOver.onShare),
			["leaderboard"] = (s.Buttons["leaderboard"], s.GameOver.OnLeaderboard),
			["rate"] = (s.Buttons["rate"], s.GameOver.OnRate),
		};
		// The first frame runs each shown behaviour's Start before the first print.
		s.Run(0.5f);
		s.Print();
		for (string line; (line = Console.ReadLine()) != null;) {
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			// A wait without a valid number falls through to the lookup, finds no such key and
			// prints the list.
			if (words[0] == "wait" && words.Length == 2 && float.TryParse(words[1], out float seconds)) s.Run(seconds);
			else if (!lines.TryGetValue(words[0], out var l)) {
				Console.WriteLine("lines: " + string.Join(", ", lines.Keys) + ", wait N");
				continue;
			} else if (l.on != null && !l.on.activeInHierarchy) {
				Console.WriteLine(words[0] + ": not on screen");
				continue;
			} else l.act();
			// Every accepted line, wait included, is followed by 15 frames and a print: "wait 1"
			// runs 45 frames.
			s.Run(0.5f);
			s.Print();
		}
	}
}
