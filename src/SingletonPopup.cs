using UnityEngine;

/// <summary>
/// A popup of which one copy is on screen at a time. Display makes it from its prefab the first
/// time in a scene (under the "UI Root" object when there is one) and slides it in with
/// OverlayPopup; later calls reuse the same copy until a scene load destroys it. Popup prefabs
/// are stored inactive, so the activation by OverlayPopup.Display is what shows them.
/// </summary>
public class SingletonPopup<T> : MonoBehaviour where T : SingletonPopup<T>
{
	private static T instance;

	public static T Display(string prefabPath, bool upDirection)
	{
		if (instance == null)
		{
			GameObject prefab = (GameObject)Resources.Load(prefabPath, typeof(GameObject));
			GameObject root = GameObject.Find("UI Root");
			GameObject popupObject = root != null ? NGUITools.AddChild(root, prefab) : (GameObject)Object.Instantiate(prefab);
			popupObject.name = prefab.name;
			instance = popupObject.GetComponent<T>();
		}
		OverlayPopup.Display(instance.gameObject, upDirection);
		return instance;
	}

	public static void Dismiss()
	{
		if (instance != null && NGUITools.GetActive(instance.gameObject))
		{
			OverlayPopup.Dismiss(instance.gameObject);
		}
	}
}
