/*
 * Builds the world map screen under one root made by SceneKit, with its camera attached. The root
 * holds a four-layer scrolling background, a draggable world map with the player marker, a top
 * bar, a drop-down menu with help, the lives popup and the level panel, plus a leaderboard prefab.
 * PopupMenu is the hub: the lives button and the request display talk to it. It receives the drop
 * menu and the lives popup only after both are built, then is passed to the level panel. Clicks go
 * to a target object by method name through SceneKit.Button. The root is switched on as the final
 * step.
 */
using UnityEngine;

/// <summary>
/// The world map scene as Unity would load it: the scrolling background, the map (drag input, the
/// world map that builds the package's pages, the player marker), the level panel ("LocationPanel",
/// found by name by the level nodes), the drop menu with help, the lives popup, the Facebook
/// request and refresh buttons and the friends' leaderboard.
/// </summary>
public static class OverworldScene
{
	/// <summary>
	/// Serves three purposes: the environment's background set, the atlas sprite names, and,
	/// through its first entry, the back layer's starting sprite.
	/// </summary>
	static readonly string[] BACKGROUNDS = { "bg_city", "bg_forest", "bg_desert" };

	/// <summary>
	/// The help text pages, handed to SceneKit.Help together with the "map_help_" prefix.
	/// </summary>
	static readonly string[] HELP_PAGES =
	{
		"Tap a red node to play its level.",
		"Earn up to 3 stars in each level.",
		"Each level costs a life; lives come back over time."
	};

	public static void Build()
	{
		// Everything else is built under this root, and it is activated only at the end of Build.
		GameObject root = SceneKit.Root("UI Root");
		root.AddComponent<UIRoot>();
		SceneKit.Camera(root);

		BuildBackground(root);

		// The map: drags move the world map, which holds the pages of the current package.
		GameObject map = SceneKit.Child(root, "Map");
		MapBoardInput input = map.AddComponent<MapBoardInput>();
		GameObject world = SceneKit.Child(map, "WorldMap");
		WorldMap worldMap = world.AddComponent<WorldMap>();
		// The world map's shift tween starts disabled. When it finishes, it reports OnShifted to
		// the world map object.
		worldMap.rootMapTween = world.AddComponent<TweenPosition>();
		worldMap.rootMapTween.enabled = false;
		worldMap.rootMapTween.eventReceiver = world;
		worldMap.rootMapTween.callWhenFinished = "OnShifted";

		// The board collider spans the two pages that can be scrolled to (x 0 and 640) and moves
		// with them; its scale is the size the drag clamps to.
		GameObject board = SceneKit.Child(world, "Board Collider", 320f, 0f);
		// This overrides the position given to Child in order to add z 10. Centred at x 320 with
		// scale 1280, the collider spans x −320 to 960 in the world map's space, and 960 high.
		board.transform.localPosition = new Vector3(320f, 0f, 10f);
		board.transform.localScale = new Vector3(1280f, 960f, 1f);
		input.boardCollider = board.AddComponent<BoxCollider>();
		input.worldMap = worldMap;
		input.leftLimit = 0f;
		input.rightLimit = 640f;
		// An empty array, not null, so there are no extra colliders to consider.
		input.interactiveColliders = new Collider[0];

		GameObject marker = SceneKit.Child(world, "PlayerMarker");
		// The marker sits at z −5, in front of the board collider at z 10.
		marker.transform.localPosition = new Vector3(0f, 0f, -5f);
		PlayerMarker playerMarker = marker.AddComponent<PlayerMarker>();
		marker.AddComponent<TweenPosition>().enabled = false;
		playerMarker.defaultPicture = SceneKit.Sprite(marker, "Default Picture", "marker_default", 0f, 60f).gameObject;
		// The downloaded-picture texture starts hidden, while the default picture shows in the
		// same spot at y 60.
		playerMarker.facebookTexture = SceneKit.Child<UITexture>(marker, "Picture", 0f, 60f, false);
		SceneKit.Sprite(marker, "Frame", "marker_frame", 0f, 60f);
		worldMap.playerMarker = marker;

		// Top bar: menu, lives, coins, Facebook.
		GameObject popupMenuObject = SceneKit.Child(root, "Popup Menu");
		PopupMenu popupMenu = popupMenuObject.AddComponent<PopupMenu>();
		// The lives button asks PopupMenu to show the lives popup; the coin sprite gets a
		// StoreButton.
		SceneKit.Button(root, "Lives", "btn_lives", popupMenuObject, "ShowGetMoreLives", "LIVES", -200f, 430f);
		SceneKit.Sprite(root, "Coins", "btn_coins", 0f, 430f).gameObject.AddComponent<StoreButton>();

		GameObject requests = SceneKit.Child(root, "Facebook Requests", 120f, 430f);
		FacebookDisplay facebookDisplay = requests.AddComponent<FacebookDisplay>();
		facebookDisplay.popupMenu = popupMenu;
		// The inner button sends OnClick to its parent, where FacebookDisplay lives.
		SceneKit.Button(requests, "Button", "btn_facebook_requests", requests, "OnClick");
		facebookDisplay.quantityLabel = SceneKit.Label(requests, "Count", "0", 20f, 20f);

		GameObject refresh = SceneKit.Child(root, "Facebook Refresh", 200f, 430f);
		FacebookRefresher refresher = refresh.AddComponent<FacebookRefresher>();
		refresher.background = SceneKit.Button(refresh, "Background", "btn_refresh_bg", refresh, "OnClick");
		UISprite spinner = SceneKit.Sprite(refresh, "Spinner", "icon_refresh");
		refresher.spinner = spinner.gameObject;
		// The spinner loops once its tween is enabled; it starts disabled.
		refresher.tween = spinner.gameObject.AddComponent<TweenSpin>();
		refresher.tween.style = UITweener.Style.Loop;
		refresher.tween.enabled = false;

		// The order matters: PopupMenu's popups can be set only after BuildMenu and
		// BuildGetMoreLives return them.
		MapMenu mapMenu = BuildMenu(root);
		popupMenu.settingsPopup = mapMenu.dropMenu;
		popupMenu.getMoreLivesPopup = BuildGetMoreLives(root);
		BuildLocationPanel(root, popupMenu);

		SceneKit.Instance(root, "UI/LeaderboardPanel");

		root.SetActive(true);
	}

	/// <summary>
	/// Four layers scroll at rates 10, 20, 40 and 60, from back to ground. All four share one atlas
	/// whose entries carry only the background names.
	/// </summary>
	static void BuildBackground(GameObject root)
	{
		GameObject background = SceneKit.Child(root, "Background");
		ScrollingBgController controller = background.AddComponent<ScrollingBgController>();
		EnvironmentSet environment = background.AddComponent<EnvironmentSet>();
		environment.backgroundSet = BACKGROUNDS;
		environment.midgroundSet = new string[] { "mid_buildings" };
		environment.foregroundSet = new string[] { "fore_fence" };
		environment.groundgroundSet = new string[] { "ground_road" };
		controller.environmentSet = environment;

		UIAtlas atlas = SceneKit.Child<UIAtlas>(background, "Atlas");
		foreach (string name in BACKGROUNDS)
		{
			UIAtlas.Sprite sprite = new UIAtlas.Sprite();
			sprite.name = name;
			atlas.spriteList.Add(sprite);
		}

		controller.backScroller = Scroller(background, "Back", BACKGROUNDS[0], 10f, atlas);
		controller.midScroller = Scroller(background, "Mid", environment.midgroundSet[0], 20f, atlas);
		controller.foreScroller = Scroller(background, "Fore", environment.foregroundSet[0], 40f, atlas);
		controller.groundScroller = Scroller(background, "Ground", environment.groundgroundSet[0], 60f, atlas);
	}

	/// <summary>
	/// Two tiles a screen apart that slide left and wrap around.
	/// </summary>
	static ScrollingBackground Scroller(GameObject parent, string name, string spriteName, float rate, UIAtlas atlas)
	{
		GameObject go = SceneKit.Child(parent, name);
		ScrollingBackground scroller = go.AddComponent<ScrollingBackground>();
		scroller.backgrounds = new UISprite[2];
		for (int i = 0; i < 2; ++i)
		{
			scroller.backgrounds[i] = SceneKit.Sprite(go, "Tile " + (i + 1), spriteName, i * 640f, 0f);
			scroller.backgrounds[i].atlas = atlas;
		}
		scroller.offset1 = -640f;
		scroller.offset2 = 640f;
		scroller.scrollRate = rate;
		return scroller;
	}

	/// <summary>
	/// The overlay starts hidden. The drop menu sits hidden at (−200, 300), with its four buttons
	/// spaced 70 apart from y 100 down to −110.
	/// </summary>
	static MapMenu BuildMenu(GameObject root)
	{
		GameObject menu = SceneKit.Child(root, "Menu");
		MapMenu mapMenu = menu.AddComponent<MapMenu>();
		mapMenu.overlay = SceneKit.Button(menu, "Overlay", "overlay_black", menu, "ToggleDropMenu");
		mapMenu.overlay.SetActive(false);
		SceneKit.Button(menu, "Menu Button", "btn_menu", menu, "ToggleDropMenu", null, -260f, 430f);

		GameObject drop = SceneKit.Child(menu, "Drop Menu", -200f, 300f, false);
		SceneKit.Sprite(drop, "Background", "dropmenu_bg");
		GameObject sound = SceneKit.Button(drop, "Sound", "btn_sound", menu, "MuteSound", "SOUND", 0f, 100f);
		mapMenu.soundCheckmark = SceneKit.Sprite(sound, "Checkmark", "icon_muted", 60f, 0f, false).gameObject;
		GameObject music = SceneKit.Button(drop, "Music", "btn_music", menu, "MuteMusic", "MUSIC", 0f, 30f);
		mapMenu.musicCheckmark = SceneKit.Sprite(music, "Checkmark", "icon_muted", 60f, 0f, false).gameObject;
		SceneKit.Button(drop, "Help", "btn_help", menu, "ToggleHelp", "HELP", 0f, -40f);
		SceneKit.Button(drop, "Exit", "btn_exit", menu, "ExitToMainMenu", "EXIT", 0f, -110f);
		mapMenu.dropMenu = drop;

		// Help is built at root level rather than inside the menu, and MapMenu is given it.
		GameObject help = SceneKit.Help(root, "Help", "map_help_", HELP_PAGES);
		mapMenu.helpPanel = help;
		return mapMenu;
	}

	/// <summary>
	/// Public because the level scene also builds this popup under its own UI root. The icon, the
	/// caption and the countdown label are grouped in timerObjects so they can be shown or hidden
	/// together.
	/// </summary>
	public static GetMoreLives BuildGetMoreLives(GameObject root)
	{
		GameObject popup = SceneKit.Popup(root, "Get More Lives", "popup_bg");
		GetMoreLives lives = popup.AddComponent<GetMoreLives>();
		lives.titleLabel = SceneKit.Label(popup, "Title", "", 0f, 250f);
		GameObject timerIcon = SceneKit.Sprite(popup, "Timer Icon", "icon_clock", -80f, 120f).gameObject;
		GameObject timerText = SceneKit.Label(popup, "Timer Text", "NEXT LIFE IN", 0f, 160f).gameObject;
		lives.timerLabel = SceneKit.Label(popup, "Timer", "", 40f, 120f);
		lives.timerObjects = new GameObject[] { timerIcon, timerText, lives.timerLabel.gameObject };
		lives.askFriendsButton = SceneKit.Button(popup, "Ask Friends", "btn_facebook", popup, "AskFriendsClicked", "ASK FRIENDS", 0f, 0f);
		lives.getMoreLivesButton = SceneKit.Button(popup, "Buy Lives", "btn_buy", popup, "GetMoreLivesClicked", "REFILL LIVES", 0f, -100f);
		lives.coinBalance = SceneKit.Sprite(popup, "Coin Balance", "icon_coin", -40f, -170f).gameObject;
		lives.coinLabel = SceneKit.Label(lives.coinBalance, "Price", "", 60f, 0f);
		// The notification sprite is read from the button object that SceneKit.Button returns.
		lives.notificationToggleSprite = SceneKit.Button(popup, "Notifications", "icon_bell", popup, "NotificationClicked", null, -220f, -280f).GetComponent<UISprite>();
		SceneKit.Button(popup, "Close", "btn_close", popup, "Dismiss", null, 250f, 330f);
		return lives;
	}

	/// <summary>
	/// The panel is named "LocationPanel" so it can be found by name. Its buttons send to location,
	/// where MapLocationInfo lives.
	/// </summary>
	static void BuildLocationPanel(GameObject root, PopupMenu popupMenu)
	{
		GameObject location = SceneKit.Child(root, "LocationPanel");
		MapLocationInfo info = location.AddComponent<MapLocationInfo>();
		info.popupMenu = popupMenu;

		GameObject panel = SceneKit.Popup(location, "Panel", "location_bg");
		info.panel = panel;
		info.levelLabel = SceneKit.Label(panel, "Level", "", 0f, 330f);
		info.star1 = SceneKit.Sprite(panel, "Star 1", "star_big", -120f, 230f).gameObject;
		info.star2 = SceneKit.Sprite(panel, "Star 2", "star_big", 0f, 250f).gameObject;
		info.star3 = SceneKit.Sprite(panel, "Star 3", "star_big", 120f, 230f).gameObject;

		info.starTarget = SceneKit.Child(panel, "Star Target", 0f, 130f);
		SceneKit.Label(info.starTarget, "Caption", "TARGET SCORE", 0f, 20f);
		info.starTargetValue = SceneKit.Label(info.starTarget, "Value", "", 0f, -20f);

		// Both target groups sit at (0, 130), which places them in the same spot.
		info.facebookTarget = SceneKit.Child(panel, "Facebook Target", 0f, 130f);
		SceneKit.Label(info.facebookTarget, "Caption", "BEAT YOUR FRIEND", 0f, 20f);
		info.facebookTargetValue = SceneKit.Label(info.facebookTarget, "Value", "", 40f, -20f);
		info.facebookTargetAvatar = SceneKit.Child<UITexture>(info.facebookTarget, "Avatar", -80f, -20f);

		info.powerUpTitle = SceneKit.Label(panel, "Power-ups", "POWER-UPS", 0f, 20f).gameObject;
		string[] icons = { "pu_hammer", "pu_grenade", "pu_bodyguard" };
		GameObject[] objects = new GameObject[3];
		GameObject[] adds = new GameObject[3];
		UILabel[] quantities = new UILabel[3];
		for (int i = 0; i < 3; ++i)
		{
			// For slot i the button sits at x −150 + 150·i, giving −150, 0 and 150. It sends
			// PowerUpClicked1, PowerUpClicked2 or PowerUpClicked3.
			objects[i] = SceneKit.Button(panel, "Power-up " + (i + 1), icons[i], location, "PowerUpClicked" + (i + 1), null, -150f + 150f * i, -80f);
			adds[i] = SceneKit.Sprite(objects[i], "Add", "icon_add", 40f, -40f).gameObject;
			quantities[i] = SceneKit.Label(objects[i], "Quantity", "0", 40f, 40f);
		}
		info.powerUpObject1 = objects[0];
		info.powerUpObject2 = objects[1];
		info.powerUpObject3 = objects[2];
		info.powerUpAdd1 = adds[0];
		info.powerUpAdd2 = adds[1];
		info.powerUpAdd3 = adds[2];
		info.powerUpQty1 = quantities[0];
		info.powerUpQty2 = quantities[1];
		info.powerUpQty3 = quantities[2];

		SceneKit.Button(panel, "Play", "btn_play", location, "PlayLevel", "PLAY", 0f, -250f);
		SceneKit.Button(panel, "Close", "btn_close", location, "DismissPanel", null, 250f, 330f);
	}
}
