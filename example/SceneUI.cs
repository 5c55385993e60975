using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// The canvas and every screen. Each screen is an always-active object under the canvas holding its
// GameUI_* component (and, where the screen slides, the Animator whose "onscreen" events call it
// back), with the screen's UI root as a child that the screen shows and hides.
public static partial class SceneBuilder
{
	static Transform canvasTransform;

	static void buildCanvas(Game game)
	{
		GameObject canvas = UI("Canvas", null);
		canvas.AddComponent<Canvas>();
		((RectTransform)canvas.transform).sizeDelta = new Vector2(720f, 1280f);
		canvasTransform = canvas.transform;

		game.gameUI_game = hud(game);
		game.gameUI_risers = risers();
		game.gameUI_tutorial = tutorial(game);
		game.gameUI_startScreen = startScreen();
		game.gameUI_loading = simpleScreen<GameUI_Loading>("Loading", "loadingUI", null, null);
		game.gameUI_groundTypesScreen = groundTypesScreen();
		game.gameUI_trainScreen = trainScreen();
		game.gameUI_debugMenu = simpleScreen<GameUI_DebugMenu>("DebugMenu", "debugMenuUI", "debugMenuAnimator", "onDisappearAnimationCompleted");
		game.gameUI_pause = simpleScreen<GameUI_Pause>("Pause", "pauseUI", null, null);
		game.gameUI_aboutToContinue = simpleScreen<GameUI_AboutToContinue>("AboutToContinue", "aboutToContinueUI", null, null);
		game.gameUI_gameOverText = simpleScreen<GameUI_GameOverText>("GameOverText", "gameOverTextUI", null, null);
		game.gameUI_gameOverContinue = simpleScreen<GameUI_GameOverContinue>("GameOverContinue", "gameOverContinueUI", "gameOverContinueAnimator", "onDisappearAnimationCompleted");
		game.gameUI_gameOverEnd = simpleScreen<GameUI_GameOverEnd>("GameOverEnd", "gameOverEndUI", "gameOverEndAnimator", "onDisappearAnimationCompleted");
		game.gameUI_freeGift = simpleScreen<GameUI_FreeGift>("FreeGift", "freeGiftUI", "freeGiftAnimator", "onDisappearAnimationCompleted");
		game.gameUI_fruity = fruity();
		game.gameUI_settings = simpleScreen<GameUI_Settings>("Settings", "settingsUI", "settingsAnimator", "onDisappearAnimationCompleted");
		game.gameUI_store = store();
		game.gameUI_language = language();
		game.gameUI_credits = simpleScreen<GameUI_Credits>("Credits", "creditsUI", "creditsAnimator", "onDisappearAnimationCompleted");
		game.gameUI_album = album();
		game.gameUI_coinStore = coinStore();
		game.gameUI_dialogManager = dialogManager();

		// The train distance debug bar (shown only with Game.trainDistanceDebugEnabled).
		game.trainDistanceDebugUI = UI("TrainDistanceDebug", canvasTransform);
		game.trainDistanceDebug_min = UI("trainDistanceDebug_min", game.trainDistanceDebugUI.transform);
		game.trainDistanceDebug_mid = UI("trainDistanceDebug_mid", game.trainDistanceDebugUI.transform);
		game.trainDistanceDebug_max = UI("trainDistanceDebug_max", game.trainDistanceDebugUI.transform);
		game.trainDistanceDebug_trainTarget = UI("trainDistanceDebug_trainTarget", game.trainDistanceDebugUI.transform);
		game.trainDistanceDebug_trainActual = UI("trainDistanceDebug_trainActual", game.trainDistanceDebugUI.transform);
		game.trainDistanceDebugUI.SetActive(false);
		addScreen("TrainDistanceDebug", game.trainDistanceDebugUI, () => true);

		// The 2D score text drawn into the screenshot; not part of the player's canvas.
		GameObject shotCanvas = UI("ScreenShotCanvas", null);
		shotCanvas.AddComponent<Canvas>();
		game.screenShotScoreText = BlankText("screenShotScoreText", shotCanvas.transform);
	}

	// ---------- screen helpers ----------

	/// <summary>
	/// The screen object under the canvas with its component, its UI root (named after the root
	/// field) and, if animatorField is given, the sliding Animator on the screen object, whose
	/// "onscreen" false ends in `disappearMessage`. Every other empty field is filled with a blank
	/// object under the root. The screen shows while the root is active.
	/// </summary>
	static T simpleScreen<T>(string name, string rootField, string animatorField, string disappearMessage) where T : Component
	{
		GameObject go = UI(name, canvasTransform);
		T c = go.AddComponent<T>();
		GameObject root = UI(rootField, go.transform);
		set(c, rootField, root);
		if (animatorField != null)
		{
			set(c, animatorField, slider(go, disappearMessage, null));
		}
		Fill(c, root.transform);
		handlerButtons(c, root.transform);
		addScreen(name, go, () => root.activeInHierarchy);
		return c;
	}

	static Animator slider(GameObject go, string disappearMessage, string appearMessage)
	{
		Animator a = go.AddComponent<Animator>();
		if (disappearMessage != null)
		{
			a.AddEvent("onscreen", false, SlideTime, disappearMessage);
		}
		if (appearMessage != null)
		{
			a.AddEvent("onscreen", true, SlideTime, appearMessage);
		}
		return a;
	}

	static void set(Component c, string field, object value)
	{
		FieldInfo f = c.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance);
		if (f == null)
		{
			throw new InvalidOperationException(c.GetType().Name + " has no field " + field);
		}
		f.SetValue(c, value);
	}

	static ScreenEntry addScreen(string name, GameObject go, Func<bool> shown)
	{
		ScreenEntry e = new ScreenEntry();
		e.name = name;
		e.screenObject = go;
		e.shown = shown;
		scene.screens.Add(e);
		return e;
	}

	// ---------- the screens ----------

	// The HUD: its parts are shown and hidden one by one.
	static GameUI_Game hud(Game game)
	{
		GameObject go = UI("HUD", canvasTransform);
		GameUI_Game c = go.AddComponent<GameUI_Game>();
		Fill(c, go.transform);
		game.passengersTutorialHighlightLocator = (RectTransform)UI("passengersTutorialHighlightLocator", c.passengersUI.transform).transform;
		GameObject[] parts = { c.distanceUI, c.bestDistanceUI, c.moneyUI, c.passengersUI, c.pauseButton, c.goButton };
		addScreen("HUD", go, () => Array.Exists(parts, p => p.activeSelf));
		return c;
	}

	static GameUI_Risers risers()
	{
		GameObject go = UI("Risers", canvasTransform);
		GameUI_Risers c = go.AddComponent<GameUI_Risers>();
		c.risersContainer = UI("risersContainer", go.transform);

		GameObject riser = prefabRoot("TextRiser", true);
		riser.AddComponent<Text>();
		riser.AddComponent<CLtextRiser>();
		c.prefab_text_riser = asset(riser);

		addScreen("Risers", go, () => c.risersContainer.activeInHierarchy && c.risersContainer.transform.childCount > 0);
		return c;
	}

	// The swipe hint (animator int "State": 0 hidden, 2 and 3 shown) and the tutorial highlight.
	static GameUI_Tutorial tutorial(Game game)
	{
		GameObject go = UI("Tutorial", canvasTransform);
		GameUI_Tutorial c = go.AddComponent<GameUI_Tutorial>();
		c.tutorialUI = UI("tutorialUI", go.transform);
		c.animator = UI("swipeHint", c.tutorialUI.transform).AddComponent<Animator>();
		ScreenEntry hint = addScreen("SwipeHint", go, () => c.tutorialUI.activeInHierarchy && c.animator.GetInteger("State") != 0);
		hint.note = () => "(State " + c.animator.GetInteger("State") + ")";

		game.tutorialHighlightUI = UI("tutorialHighlightUI", go.transform);
		game.tutorialHighlightUI.SetActive(false);
		addScreen("TutorialHighlight", game.tutorialHighlightUI, () => true);
		return c;
	}

	// The start screen. The splash images run from launch on the screen's own object: their
	// animation ("splash" true) ends in OnSplashImagesDone. The logo and the sale button slide
	// on and off screen.
	static GameUI_StartScreen startScreen()
	{
		GameObject go = UI("StartScreen", canvasTransform);
		GameUI_StartScreen c = go.AddComponent<GameUI_StartScreen>();
		scene.splashAnimator = go.AddComponent<Animator>();
		scene.splashAnimator.AddEvent("splash", true, SplashTime, "OnSplashImagesDone");

		c.startScreenUI = UI("startScreenUI", go.transform);
		Transform root = c.startScreenUI.transform;

		c.logoAnimator = UI("logo", root).AddComponent<Animator>();
		BlankText("title", c.logoAnimator.transform).gameObject.AddComponent<SmartLocalization.LocalizedText>().localizedKey = "FrontEnd.Title";
		scene.offscreenWhenFalse.Add(c.logoAnimator);

		GameObject sale = UI("saleButton", root);
		c.saleButtonAnimator = sale.AddComponent<Animator>();
		addButton(sale);
		c.saleButtonText = BlankText("saleButtonText", sale.transform);
		scene.offscreenWhenFalse.Add(c.saleButtonAnimator);

		Fill(c, root);
		BlankButton("trainScreenButton", c.trainButtonUI.transform);
		addScreen("StartScreen", go, () => c.startScreenUI.activeInHierarchy);
		return c;
	}

	static GameUI_GroundTypesScreen groundTypesScreen()
	{
		GameUI_GroundTypesScreen c = simpleScreen<GameUI_GroundTypesScreen>("GroundTypesScreen", "groundTypesScreenUI", "groundTypesScreenAnimator", "onDisappearAnimationCompleted");

		GameObject panel = prefabRoot("GroundTypePanel", true);
		((RectTransform)panel.transform).sizeDelta = new Vector2(600f, 120f);
		GroundTypePanel p = panel.AddComponent<GroundTypePanel>();
		p.lockedColor = new Color(0.4f, 0.4f, 0.4f, 1f);
		p.selectedTextColor = Color.yellow;
		p.tutorialNameKey = "GroundType.Tutorial";
		p.tutorialSprite = BlankSprite("tutorial");
		Fill(p, panel.transform);
		handlerButtons(p, panel.transform);
		c.prefab_groundTypePanel = asset(panel);
		return c;
	}

	// The train screen stays active and slides: shown while "onscreen" is true.
	static GameUI_TrainScreen trainScreen()
	{
		GameObject go = UI("TrainScreen", canvasTransform);
		GameUI_TrainScreen c = go.AddComponent<GameUI_TrainScreen>();
		c.trainScreenAnimator = slider(go, "OnDisappearAnimationCompleted", "OnAppearAnimationCompleted");
		c.trainScreenUI = UI("trainScreenUI", go.transform);
		Fill(c, c.trainScreenUI.transform);
		handlerButtons(c, c.trainScreenUI.transform);
		c.trainScreenScrollView.content = (RectTransform)c.trainScreenScrollViewContent.transform;
		scene.offscreenWhenFalse.Add(c.trainScreenAnimator);

		GameObject panel = prefabRoot("TrainPanel", true);
		((RectTransform)panel.transform).sizeDelta = new Vector2(600f, 300f);
		TrainPanel p = panel.AddComponent<TrainPanel>();
		Fill(p, panel.transform);
		// The owned train's actions sit in the part shown only when the panel is expanded; buy and
		// select stay outside it, as collapsed panels (the other trains) need them.
		foreach (GameObject button in new GameObject[] { p.addCarriageButton, p.refuelButton, p.refuelAdButton, p.repairButton, p.repairAdButton })
		{
			button.transform.SetParent(p.detailUI.transform, false);
		}
		c.prefab_train_screen_panel_1 = asset(panel);

		addScreen("TrainScreen", go, () => c.trainScreenAnimator.GetBool("onscreen"));
		return c;
	}

	static GameUI_Fruity fruity()
	{
		GameUI_Fruity c = simpleScreen<GameUI_Fruity>("Fruity", "fruityUI", "fruityAnimator", "onDisappearAnimationCompleted");
		c.coinPrizes = new int[] { 5, 10, 25, 50 };
		return c;
	}

	static GameUI_Store store()
	{
		GameObject go = UI("Store", canvasTransform);
		GameUI_Store c = go.AddComponent<GameUI_Store>();
		c.storeAnimator = slider(go, "onDisappearAnimationCompleted", null);
		c.storeUI = UI("storeUI", go.transform);
		// The products are on the part shown once the store is ready.
		c.activeUI = UI("activeUI", c.storeUI.transform);
		c.coinMultiplierButton = BlankButton("coinMultiplierButton", c.activeUI.transform);
		c.disableAdsButton = BlankButton("disableAdsButton", c.activeUI.transform);
		Fill(c, c.storeUI.transform);
		handlerButtons(c, c.storeUI.transform);
		addScreen("Store", go, () => c.storeUI.activeInHierarchy);
		return c;
	}

	static GameUI_Language language()
	{
		GameUI_Language c = simpleScreen<GameUI_Language>("Language", "languageUI", "languageAnimator", "onDisappearAnimationCompleted");
		GameObject button = prefabRoot("LanguageButton", true);
		((RectTransform)button.transform).sizeDelta = new Vector2(400f, 80f);
		addButton(button);
		BlankText("name", button.transform);
		c.prefab_languageButton = asset(button);
		return c;
	}

	static GameUI_Album album()
	{
		GameUI_Album c = simpleScreen<GameUI_Album>("Album", "albumUI", "albumAnimator", "onDisappearAnimationCompleted");
		// Six entries make a list 650 high: a 400 high view leaves 250 to scroll.
		c.albumViewport.sizeDelta = new Vector2(600f, 400f);
		c.albumContent.SetParent(c.albumViewport, false);
		scene.screens[scene.screens.Count - 1].note = () => "(scrolled " + Mathf.RoundToInt(c.albumContent.anchoredPosition.y) + ")";
		GameObject entry = prefabRoot("AlbumEntry", true);
		((RectTransform)entry.transform).sizeDelta = new Vector2(600f, 100f);
		entry.AddComponent<Text>();
		c.prefab_albumEntry = asset(entry);
		return c;
	}

	// The coin store is an overlay, not a state: three coin packs.
	static GameUI_CoinStore coinStore()
	{
		GameObject go = UI("CoinStore", canvasTransform);
		GameUI_CoinStore c = go.AddComponent<GameUI_CoinStore>();
		c.coinStoreAnimator = slider(go, "onDisappearAnimationCompleted", null);
		c.coinStoreUI = UI("coinStoreUI", go.transform);
		c.coinPackItemTypes = new CLpurchaseManager.e_itemType[] { CLpurchaseManager.e_itemType.Coins1, CLpurchaseManager.e_itemType.Coins2, CLpurchaseManager.e_itemType.Coins3 };
		c.coinPackButtons = new Button[3];
		c.coinPackTitleTexts = new Text[3];
		c.coinPackPriceTexts = new Text[3];
		for (int i = 0; i < 3; i++)
		{
			c.coinPackButtons[i] = BlankButton("coinPack" + (i + 1), c.coinStoreUI.transform);
			c.coinPackTitleTexts[i] = BlankText("coinPack" + (i + 1) + "Title", c.coinPackButtons[i].transform);
			c.coinPackPriceTexts[i] = BlankText("coinPack" + (i + 1) + "Price", c.coinPackButtons[i].transform);
		}
		Fill(c, c.coinStoreUI.transform);
		handlerButtons(c, c.coinStoreUI.transform);
		addScreen("CoinStore", go, () => c.coinStoreUI.activeInHierarchy);
		return c;
	}

	// Dialogs are created above every other screen; the screen shows while one is open.
	static GameUI_DialogManager dialogManager()
	{
		GameObject go = UI("Dialogs", canvasTransform);
		GameUI_DialogManager c = go.AddComponent<GameUI_DialogManager>();
		c.dialogParent = go.transform;
		c.ratingURL = "market://details?id=com.example.traingame";

		GameObject dialog = prefabRoot("Dialog", true);
		CLdialog d = dialog.AddComponent<CLdialog>();
		d.backgroundImage = dialog.AddComponent<Image>();
		Fill(d, dialog.transform);
		c.prefab_dialog = asset(dialog);

		addScreen("Dialog", go, () => go.transform.childCount > 0);
		return c;
	}
}
