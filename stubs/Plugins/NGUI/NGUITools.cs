// Stand-in for NGUI's NGUITools helpers (with this game's AddChild overloads): children, activation, destruction, parent search.
using UnityEngine;

public static class NGUITools
{
	/// <summary>A new empty child of parent, at its origin, on its layer.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject("GameObject");
		Attach(go, parent, false);
		return go;
	}

	/// <summary>A new child of parent holding a new T, named after T.</summary>
	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	/// <summary>A clone of prefab under parent, at its origin with scale one.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		return AddChild(parent, prefab, false);
	}

	/// <summary>A clone of prefab under parent. keepPrefabTransform keeps the prefab's own local position, rotation and
	/// scale (map pages, node stars and buttons come placed); otherwise the clone sits at the origin with scale one.
	/// The fourth argument of the game's calls changes nothing here.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab, bool keepPrefabTransform, bool unused = false)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		Attach(go, parent, keepPrefabTransform);
		return go;
	}

	static void Attach(GameObject go, GameObject parent, bool keepTransform)
	{
		Transform t = go.transform;
		Vector3 position = t.localPosition, scale = t.localScale;
		Quaternion rotation = t.localRotation;
		if (parent != null)
		{
			t.parent = parent.transform;
			go.layer = parent.layer;
		}
		t.localPosition = keepTransform ? position : Vector3.zero;
		t.localRotation = keepTransform ? rotation : Quaternion.identity;
		t.localScale = keepTransform ? scale : Vector3.one;
	}

	/// <summary>Activating also activates the children when none of them is active (all the way down); deactivating
	/// touches only go itself.</summary>
	public static void SetActive(GameObject go, bool state)
	{
		if (go == null)
			return;
		go.SetActive(state);
		if (!state)
			return;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
			if (t.GetChild(i).gameObject.activeSelf)
				return;
		for (int i = 0; i < t.childCount; i++)
			SetActive(t.GetChild(i).gameObject, true);
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	/// <summary>Detaches a GameObject from its parent at once (so childCount drops now), then destroys it.</summary>
	public static void Destroy(Object obj)
	{
		if (obj == null)
			return;
		if (obj is GameObject)
			((GameObject)obj).transform.parent = null;
		Object.Destroy(obj);
	}

	/// <summary>The first T on go or one of its parents.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
				return comp;
		}
		return null;
	}
}
