/*
 * Assembles the level screen in code: separate board-layer roots, each carrying one script, and a
 * UI root holding the HUD, whose ObjectiveController is handed references to almost every widget.
 * It also builds hidden panels for help, quitting, the mission brief, pre-results and results.
 * Small helpers each create a named child, attach components and return what the caller stores.
 * Clicks travel through UIButtonMessage as a target object plus a method name, so each name passed
 * here must match a method on that target. Unset fields are filled per root before any root wakes.
 */
using UnityEngine;

/// <summary>
/// Builds LevelScene as Unity's scene file would: the board and its layers, the level HUD run by
/// ObjectiveController and the level's panels, with the references between them set. Every root
/// is built inactive and switched on at the end, so each script wakes with its fields already set,
/// as in a loaded scene. The level itself (its puzzle) is loaded by the board when it wakes.
/// </summary>
public static class LevelScene
{
	/// <summary>
	/// Each call creates a fresh set of roots and panels. Nothing looks for existing ones, and the
	/// method returns nothing: every built object is reached through the hierarchy or through the
	/// fields set here.
	/// </summary>
	public static void Build()
	{
		// The board and its layers.
		GameObject boardRoot = Node("M3Board", null, false);
		// Because boardRoot is inactive, M3Board's Awake does not run here. It runs at the final
		// SetActive, once ObjectiveController exists and is active.
		boardRoot.AddComponent<M3Board>();

		GameObject animationRoot = Node("BoardAnimationController", null, false);
		animationRoot.AddComponent<BoardAnimationController>();

		GameObject overlayerRoot = Node("BoardOverlayer", null, false);
		overlayerRoot.AddComponent<BoardOverlayer>();

		GameObject indicatorRoot = Node("BoardIndicatorLayer", null, false);
		indicatorRoot.AddComponent<BoardIndicatorLayer>();

		GameObject hordeRoot = Node("HordeLayer", null, false);
		hordeRoot.AddComponent<HordeLayer>();

		GameObject tutorialRoot = Node("TutorialSystem", null, false);
		tutorialRoot.AddComponent<TutorialSystem>();

		GameObject background = Node("Background Display", null, false);
		background.AddComponent<UITexture>();

		// The HUD.
		GameObject ui = Node("UI Root", null, false);
		// hud's own flag is on, but it stays inactive in the hierarchy until ui is switched on
		// near the end.
		GameObject hud = Node("Level HUD", ui);
		ObjectiveController controller = hud.AddComponent<ObjectiveController>();

		// The array and the three single fields below refer to the same three Objective
		// components, so a change through either path shows in both.
		controller.objectiveCells = new Objective[3];
		for (int i = 0; i < 3; i++)
		{
			// The cells are built hidden, named "Objective 1" to "Objective 3".
			controller.objectiveCells[i] = ObjectiveCell(hud, "Objective " + (i + 1), false);
		}
		controller.objectiveCell = controller.objectiveCells[0];
		controller.objectiveCell2 = controller.objectiveCells[1];
		controller.objectiveCell3 = controller.objectiveCells[2];

		GameObject limitPanel = Node("Limit", hud);
		controller.limitTitle = Label(limitPanel, "Limit Title", string.Empty);
		controller.limitLabel = Label(limitPanel, "Limit Count", string.Empty);
		// Every HUD label starts empty except the score, which starts at "0".
		controller.scoreLabel = Label(hud, "Score", "0");
		controller.levelTitle = Label(hud, "Level Title", string.Empty);

		GameObject progress = Node("Progress Bar", hud);
		controller.progressBar = progress.AddComponent<UISprite>();
		controller.progressBar.spriteName = "progress_fill";
		// Each star anchor is a child of the progress bar, so it moves with the bar. Each shine
		// animator sits under its anchor.
		controller.star1_anchor = StarAnchor(progress, "Star 1");
		controller.star2_anchor = StarAnchor(progress, "Star 2");
		controller.star3_anchor = StarAnchor(progress, "Star 3");
		controller.starShine1 = Node("Star Shine 1", controller.star1_anchor).AddComponent<SpriteAnimator>();
		controller.starShine2 = Node("Star Shine 2", controller.star2_anchor).AddComponent<SpriteAnimator>();
		controller.starShine3 = Node("Star Shine 3", controller.star3_anchor).AddComponent<SpriteAnimator>();

		// Power-ups: each button sends its click to the controller.
		controller.powerupPanel = Node("Power Ups", hud);
		// The last argument picks which powerUp…1/2/3 fields receive the slot's objects; the
		// method name is sent to the controller's own GameObject.
		PowerUpButton(controller, controller.powerupPanel, "Hammer", "HammerClicked", "btn_pu_yellow_inverse", 1);
		PowerUpButton(controller, controller.powerupPanel, "Grenade", "GrenadeClicked", "btn_pu_red_inverse", 2);
		PowerUpButton(controller, controller.powerupPanel, "Bodyguard", "BodyguardClicked", "btn_pu_green_inverse", 3);
		// The hints are hidden labels. Only their GameObjects are stored, not the UILabel.
		controller.hammerTutorialText = Label(hud, "Hammer Hint", "TAP A TILE TO SHOOT IT", false).gameObject;
		controller.bodyguardTutorialText = Label(hud, "Bodyguard Hint", "TAP A TILE TO PLACE A BODYGUARD", false).gameObject;

		// The empty caption means the overlay gets no label child. Only the main overlay reacts to
		// clicks; the top and bottom overlays are bare nodes.
		controller.blackoutOverlay = Button(hud, "Blackout Overlay", hud, "BlackoutClicked", string.Empty, false);
		controller.topBlackoutOverlay = Node("Top Blackout Overlay", hud, false);
		controller.bottomBlackoutOverlay = Node("Bottom Blackout Overlay", hud, false);

		// Guided tutorial: the guy and his speech (tapping him dismisses him), the story overlay.
		controller.tutorialGuy = Button(hud, "Tutorial Guy", hud, "DismissGuy", string.Empty, false);
		controller.tutorialAvatar = Node("Avatar", controller.tutorialGuy).AddComponent<Animator>();
		controller.speechLabel = Label(controller.tutorialGuy, "Speech", string.Empty);
		controller.storyOverlay = Button(hud, "Story Overlay", hud, "OnStoryOverlayClick", string.Empty, false);

		controller.hammerTutorial = Panel(hud, "Hammer Tutorial", "FREE SNIPER SHOTS! TAP THE SNIPER BUTTON, THEN A ZOMBIE.");
		controller.grenadeTutorial = Panel(hud, "Grenade Tutorial", "FREE GRENADES! TAP THE GRENADE BUTTON TO THROW ONE.");
		controller.protectorTutorial = Panel(hud, "Protector Tutorial", "FREE BODYGUARDS! TAP THE BODYGUARD BUTTON, THEN A TILE.");

		// Banners over the board.
		controller.failBanner = Node("Fail Banner", hud);
		// The banner is placed at the tween's from point, so it does not jump when the tween is
		// enabled; with the tween enabled it moves from y 1000 to the origin over 0.5 s.
		controller.failBanner.transform.localPosition = new Vector3(0f, 1000f, 0f);
		Label(controller.failBanner, "Message", "A SURVIVOR WAS SLAIN!");
		TweenPosition failSlide = controller.failBanner.AddComponent<TweenPosition>();
		failSlide.from = new Vector3(0f, 1000f, 0f);
		failSlide.to = Vector3.zero;
		failSlide.duration = 0.5f;
		// Disabled so it does not play on wake; something must enable it to run the slide.
		failSlide.enabled = false;
		controller.noMovesPopup = Panel(hud, "No Moves Popup", "NO MORE MOVES! SHUFFLING...");

		GameObject madness = Node("Zombie Madness", hud);
		controller.zombieMadness = madness.AddComponent<ZombieMadness>();
		GameObject sign = Node("Sign", madness);
		// The sign starts at x −1000, the from point of slideOut. slideOut moves it to 0, and
		// slideReturn moves it from 0 to +1000. Both tweens sit on the same sign and report to the
		// madness object, where ZombieMadness lives.
		sign.transform.localPosition = new Vector3(-1000f, 0f, 0f);
		Label(sign, "Message", "ZOMBIE MADNESS!");
		controller.zombieMadness.animator = sign.AddComponent<Animator>();
		controller.zombieMadness.slideOut = Slide(sign, new Vector3(-1000f, 0f, 0f), Vector3.zero, madness, "OnSlideOut");
		controller.zombieMadness.slideReturn = Slide(sign, Vector3.zero, new Vector3(1000f, 0f, 0f), madness, "OnSlideReturn");

		GameObject combo = Node("Combo Words", hud);
		controller.comboWords = combo.AddComponent<ComboWords>();
		// The word sprite starts hidden.
		GameObject word = Node("Word", combo, false);
		controller.comboWords.sprite = word.AddComponent<UISprite>();

		// Drop-down menu with options and help.
		GameObject menu = Node("Map Menu", hud);
		controller.mapMenu = menu.AddComponent<MapMenu>();
		// The menu button and the menu overlay both toggle the drop menu through MapMenu on the
		// menu object.
		Button(menu, "Menu Button", menu, "ToggleDropMenu", "MENU");
		controller.mapMenu.overlay = Button(menu, "Menu Overlay", menu, "ToggleDropMenu", string.Empty, false);
		GameObject dropMenu = Node("Drop Menu", menu, false);
		controller.mapMenu.dropMenu = dropMenu;
		// Unlike the other drop-menu entries, Options and Help send to hud, so the controller
		// handles them. "QUIT LEVEL" opens the options panel.
		Button(dropMenu, "Options Button", hud, "ToggleOptions", "QUIT LEVEL");
		Button(dropMenu, "Help Button", hud, "ToggleHelp", "HELP");
		GameObject soundButton = Button(dropMenu, "Sound Button", menu, "MuteSound", "SOUND");
		// Each checkmark is a hidden child named "Muted" under its button, stored on MapMenu.
		controller.mapMenu.soundCheckmark = Node("Muted", soundButton, false);
		GameObject musicButton = Button(dropMenu, "Music Button", menu, "MuteMusic", "MUSIC");
		controller.mapMenu.musicCheckmark = Node("Muted", musicButton, false);

		// The help panel hangs under ui, not hud. Its three page labels are active children;
		// paging is left to TutorialPanel through NextPage.
		GameObject help = Node("Help Panel", ui, false);
		TutorialPanel helpPages = help.AddComponent<TutorialPanel>();
		helpPages.pages = new GameObject[]
		{
			Label(help, "Page 1", "SWAP TWO NEIGHBOURS TO LINE UP 3 OR MORE OF A KIND.").gameObject,
			Label(help, "Page 2", "MATCH 4 OR 5, OR IN AN L OR T, TO MAKE SPECIAL TILES.").gameObject,
			Label(help, "Page 3", "MEET EVERY GOAL BEFORE THE MOVES OR TIME RUN OUT.").gameObject
		};
		Button(help, "Next Button", help, "NextPage", "NEXT");
		controller.helpPanel = help;
		// The controller and MapMenu hold the same help panel object.
		controller.mapMenu.helpPanel = help;

		GameObject options = Node("Options Panel", ui, false);
		options.AddComponent<OptionsPanel>();
		// Popup adds OverlayPopup and a visible dimming sprite child to the options panel.
		Popup(options);
		Label(options, "Title", "QUIT THIS LEVEL? YOU WILL LOSE A LIFE.");
		Button(options, "Quit Button", options, "QuitConfirm", "QUIT");
		// Resume sends the same ToggleOptions to hud as the drop menu's Options button, so both
		// open and close the panel through the controller.
		Button(options, "Resume Button", hud, "ToggleOptions", "RESUME");
		controller.optionsPanel = options;

		// The mission panel shown when the level opens.
		GameObject crisis = Node("Crisis Panel", ui, false);
		CrisisPanel crisisPanel = crisis.AddComponent<CrisisPanel>();
		crisisPanel.titleLabel = Label(crisis, "Title", string.Empty);
		crisisPanel.descriptionLabel = Label(crisis, "Description", string.Empty);
		crisisPanel.limitLabel = Label(crisis, "Limit", string.Empty);
		// The crisis panel has its own three cells, separate from the HUD's, also built hidden.
		crisisPanel.objectiveCells = new Objective[3];
		for (int i = 0; i < 3; i++)
		{
			crisisPanel.objectiveCells[i] = ObjectiveCell(crisis, "Objective " + (i + 1), false);
		}
		Button(crisis, "Play Button", crisis, "OnPlay", "PLAY");
		controller.crisisPanel = crisisPanel;

		// Out of moves / time / too much fire.
		GameObject preResults = Node("PreResults Panel", ui, false);
		PreResultsPanel preResultsPanel = preResults.AddComponent<PreResultsPanel>();
		preResultsPanel.titleLabel = Label(preResults, "Title", string.Empty);
		// The null caption is required here. It makes Button add a child named "Label" with empty
		// text, which the Find below looks up; an empty caption would add no child.
		GameObject freeButton = Button(preResults, "Free Moves Button", preResults, "FreeMoves", null);
		// The UIButton is added to the same object that already carries the UIButtonMessage.
		preResultsPanel.freeMovesButton = freeButton.AddComponent<UIButton>();
		preResultsPanel.freeMovesLabel = freeButton.transform.Find("Label").GetComponent<UILabel>();
		GameObject buyButton = Button(preResults, "Buy Moves Button", preResults, "PlayOn", null);
		preResultsPanel.buyMovesLabel = buyButton.transform.Find("Label").GetComponent<UILabel>();
		preResultsPanel.buyCostLabel = Label(buyButton, "Cost", string.Empty);
		Button(preResults, "Done Button", preResults, "EndGame", "DONE");
		controller.preResultsPanel = preResultsPanel;

		// Results, with the loot box and the friends' leaderboard.
		GameObject noLives = OverworldScene.BuildGetMoreLives(ui).gameObject;

		GameObject results = Node("Results Panel", ui, false);
		ResultsPanel resultsPanel = results.AddComponent<ResultsPanel>();
		// Success and Fail start hidden. Their Map buttons send different methods:
		// ReturnToMapSuccess and ReturnToMap.
		resultsPanel.successObject = Node("Success", results, false);
		Label(resultsPanel.successObject, "Message", "LEVEL COMPLETE!");
		Button(resultsPanel.successObject, "Map Button", results, "ReturnToMapSuccess", "MAP");
		resultsPanel.failObject = Node("Fail", results, false);
		Label(resultsPanel.failObject, "Message", "LEVEL FAILED");
		Button(resultsPanel.failObject, "Map Button", results, "ReturnToMap", "MAP");
		resultsPanel.levelLabel = Label(results, "Level", string.Empty);
		resultsPanel.scoreLabel = Label(results, "Score", string.Empty);
		resultsPanel.needLabel = Label(results, "Need", string.Empty);
		resultsPanel.star1 = ResultStar(results, "Star 1");
		resultsPanel.star2 = ResultStar(results, "Star 2");
		resultsPanel.star3 = ResultStar(results, "Star 3");
		// The cell's own flag is on, but it shows only while its parent, Fail, is active.
		resultsPanel.objectiveCell = ObjectiveCell(resultsPanel.failObject, "Objective", true);
		resultsPanel.noLivesPopup = noLives;
		Button(results, "Retry Button", results, "Retry", "RETRY");
		resultsPanel.rateButton = Button(results, "Rate Button", results, "Rate", "RATE");
		resultsPanel.shareButton = Button(results, "Share Button", results, "Share", "SHARE");
		resultsPanel.lootLabel = Label(results, "Loot", string.Empty);
		GameObject loot = Node("Loot Panel", results, false);
		LootPanel lootPanel = loot.AddComponent<LootPanel>();
		// The icon order is hammer, grenade, reinforce, taken from PowerUps so the names match
		// those used elsewhere.
		lootPanel.iconSprites = new string[] { PowerUps.SpriteForPowerup(PowerUps.Type.GameHammer), PowerUps.SpriteForPowerup(PowerUps.Type.GameGrenade), PowerUps.SpriteForPowerup(PowerUps.Type.GameReinforce) };
		lootPanel.availableObject = Label(loot, "Available", "GET 3 STARS TO WIN LOOT!", false).gameObject;
		lootPanel.rewardObject = Node("Reward", loot, false);
		lootPanel.itemSprite = Node("Item", lootPanel.rewardObject, false).AddComponent<UISprite>();
		resultsPanel.lootPanel = lootPanel;
		controller.lootPanel = lootPanel;
		controller.resultsPanel = results;
		// The leaderboard prefab is loaded from Resources and instantiated as a child of ui.
		NGUITools.AddChild(ui, Resources.Load<GameObject>("UI/LeaderboardPanel"));

		// Widgets, tweens and objects nobody above wires get blank ones, like missing art.
		GameObject[] roots = { boardRoot, animationRoot, overlayerRoot, indicatorRoot, hordeRoot, tutorialRoot, background, ui };
		// Filling runs while every root is still inactive, so the scripts find their fields set
		// when they wake.
		foreach (GameObject root in roots)
		{
			Engine.FillUnsetFields(root);
		}
		// The HUD wakes first, so the controller is Main before the board loads the level.
		ui.SetActive(true);
		background.SetActive(true);
		tutorialRoot.SetActive(true);
		hordeRoot.SetActive(true);
		indicatorRoot.SetActive(true);
		overlayerRoot.SetActive(true);
		animationRoot.SetActive(true);
		boardRoot.SetActive(true);
	}

	/// <summary>
	/// A null parent leaves the object at the scene root. The active flag set here is the object's
	/// own; whether it is active in the hierarchy also depends on its parents.
	/// </summary>
	static GameObject Node(string name, GameObject parent, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.parent = parent.transform;
		}
		go.SetActive(active);
		return go;
	}

	static UILabel Label(GameObject parent, string name, string text, bool active = true)
	{
		UILabel label = Node(name, parent, active).AddComponent<UILabel>();
		label.text = text;
		return label;
	}

	/// <summary>
	/// A button whose click sends function to target (a null caption gives an empty label to be
	/// filled later; an empty one none).
	/// </summary>
	static GameObject Button(GameObject parent, string name, GameObject target, string function, string caption, bool active = true)
	{
		GameObject go = Node(name, parent, active);
		UIButtonMessage message = go.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = function;
		// The check is true for null. For example, a null caption adds "Label" with text ""
		// through the ?? operator, while string.Empty skips the label entirely.
		if (caption != string.Empty)
		{
			Label(go, "Label", caption ?? string.Empty);
		}
		return go;
	}

	/// <summary>
	/// A hidden panel with one message.
	/// </summary>
	static GameObject Panel(GameObject parent, string name, string message)
	{
		GameObject go = Node(name, parent, false);
		Label(go, "Message", message);
		return go;
	}

	/// <summary>
	/// The overlay child is visible and carries the "overlay" sprite. OverlayPopup gets it as
	/// overlayObject.
	/// </summary>
	static void Popup(GameObject panel)
	{
		OverlayPopup popup = panel.AddComponent<OverlayPopup>();
		GameObject overlay = Node("Overlay", panel);
		overlay.AddComponent<UISprite>().spriteName = "overlay";
		popup.overlayObject = overlay;
	}

	/// <summary>
	/// The active flag applies only to the cell itself; its Icon and Progress children are always
	/// on.
	/// </summary>
	static Objective ObjectiveCell(GameObject parent, string name, bool active)
	{
		GameObject go = Node(name, parent, active);
		Objective cell = go.AddComponent<Objective>();
		// The icon holds the SpriteRenderer, UIAnchor and Animator. The progress label sits beside
		// it, directly under the cell.
		GameObject icon = Node("Icon", go);
		cell.sprite = icon.AddComponent<SpriteRenderer>();
		icon.AddComponent<UIAnchor>();
		cell.animator = icon.AddComponent<Animator>();
		cell.label = Label(go, "Progress", string.Empty);
		return cell;
	}

	/// <summary>
	/// Progress-bar stars are visible and start on "star_empty". Result stars are hidden and use
	/// "star".
	/// </summary>
	static GameObject StarAnchor(GameObject parent, string name)
	{
		GameObject go = Node(name, parent);
		go.AddComponent<UIAnchor>();
		go.AddComponent<Animator>();
		go.AddComponent<UISprite>().spriteName = "star_empty";
		return go;
	}

	static GameObject ResultStar(GameObject parent, string name)
	{
		GameObject go = Node(name, parent, false);
		go.AddComponent<Animator>();
		go.AddComponent<UISprite>().spriteName = "star";
		return go;
	}

	/// <summary>
	/// All slides last 0.75 s and start disabled. When one finishes, it calls callback on receiver.
	/// </summary>
	static TweenPosition Slide(GameObject go, Vector3 from, Vector3 to, GameObject receiver, string callback)
	{
		TweenPosition tween = go.AddComponent<TweenPosition>();
		tween.from = from;
		tween.to = to;
		tween.duration = 0.75f;
		tween.eventReceiver = receiver;
		tween.callWhenFinished = callback;
		tween.enabled = false;
		return tween;
	}

	/// <summary>
	/// Power-up slot n: the button (sends function to the controller) holding its animated
	/// container, the buy marker and the owned count.
	/// </summary>
	static void PowerUpButton(ObjectiveController controller, GameObject parent, string name, string function, string sprite, int n)
	{
		GameObject button = Button(parent, name, controller.gameObject, function, string.Empty);
		GameObject container = Node("Container", button);
		container.AddComponent<UISprite>().spriteName = sprite;
		container.AddComponent<UISpriteAnimation>().enabled = false;
		GameObject buy = Label(button, "Buy", "+").gameObject;
		GameObject owned = Node("Owned", button);
		UILabel qty = Label(owned, "Qty", "0");
		if (n == 1)
		{
			controller.powerUpObject1 = button;
			controller.powerUpContainer1 = container;
			controller.powerUpBuy1 = buy;
			controller.powerUpOwned1 = owned;
			controller.powerUpQty1 = qty;
		}
		else if (n == 2)
		{
			controller.powerUpObject2 = button;
			controller.powerUpContainer2 = container;
			controller.powerUpBuy2 = buy;
			controller.powerUpOwned2 = owned;
			controller.powerUpQty2 = qty;
		}
		else
		{
			controller.powerUpObject3 = button;
			controller.powerUpContainer3 = container;
			controller.powerUpBuy3 = buy;
			controller.powerUpOwned3 = owned;
			controller.powerUpQty3 = qty;
		}
	}
}
