using UnityEngine;

/// <summary>
/// What the scene builders share: objects, widgets, buttons and popups as a scene file holds them.
/// A root stays inactive while it is built, so every reference is set before Awake runs, as when
/// Unity loads a scene.
/// </summary>
public static class SceneKit
{
	public static GameObject Root(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	public static GameObject Child(GameObject parent, string name, float x = 0f, float y = 0f, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, 0f);
		go.layer = parent.layer;
		if (!active)
			go.SetActive(false);
		return go;
	}

	public static T Child<T>(GameObject parent, string name, float x = 0f, float y = 0f, bool active = true) where T : Component
	{
		return Child(parent, name, x, y, active).AddComponent<T>();
	}

	public static UILabel Label(GameObject parent, string name, string text, float x = 0f, float y = 0f)
	{
		UILabel label = Child<UILabel>(parent, name, x, y);
		label.text = text;
		return label;
	}

	public static UISprite Sprite(GameObject parent, string name, string spriteName, float x = 0f, float y = 0f, bool active = true)
	{
		UISprite sprite = Child<UISprite>(parent, name, x, y, active);
		sprite.spriteName = spriteName;
		return sprite;
	}

	/// <summary>
	/// A sprite that sends function to target (its own object when null) when clicked, with an
	/// optional caption label.
	/// </summary>
	public static GameObject Button(GameObject parent, string name, string spriteName, GameObject target, string function, string caption = null, float x = 0f, float y = 0f)
	{
		GameObject go = Sprite(parent, name, spriteName, x, y).gameObject;
		UIButtonMessage message = go.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = function;
		if (caption != null)
			Label(go, "Label", caption);
		return go;
	}

	/// <summary>
	/// An inactive popup that slides in over a darkened overlay (its first child).
	/// </summary>
	public static GameObject Popup(GameObject parent, string name, string background)
	{
		GameObject go = Child(parent, name, 0f, 0f, false);
		UISprite overlay = Sprite(go, "Overlay", "overlay_black");
		overlay.alpha = 0f;
		Sprite(go, "Background", background);
		go.AddComponent<OverlayPopup>().overlayObject = overlay.gameObject;
		return go;
	}

	/// <summary>
	/// Help pages with Next and Close: a popup whose TutorialPanel steps through one page a text.
	/// </summary>
	public static GameObject Help(GameObject root, string name, string picturePrefix, string[] texts)
	{
		GameObject help = Popup(root, name, "help_bg");
		TutorialPanel panel = help.AddComponent<TutorialPanel>();
		panel.pages = new GameObject[texts.Length];
		for (int i = 0; i < texts.Length; ++i)
		{
			GameObject page = Child(help, "Page " + (i + 1), 0f, 0f, i == 0);
			Sprite(page, "Picture", picturePrefix + (i + 1), 0f, 100f);
			Label(page, "Text", texts[i], 0f, -150f);
			panel.pages[i] = page;
		}
		Button(help, "Next", "btn_next", help, "NextPage", "NEXT", 0f, -350f);
		Button(help, "Close", "btn_close", help, "TogglePanel", null, 250f, 400f);
		return help;
	}

	/// <summary>
	/// The UI camera: one UI unit is one screen pixel.
	/// </summary>
	public static Camera Camera(GameObject root)
	{
		Camera camera = Child<Camera>(root, "Camera");
		camera.orthographicSize = UnityEngine.Screen.height / 2f;
		camera.gameObject.tag = "MainCamera";
		return camera;
	}

	public static GameObject Instance(GameObject parent, string prefabPath)
	{
		return NGUITools.AddChild(parent, Resources.Load<GameObject>(prefabPath), true);
	}
}
