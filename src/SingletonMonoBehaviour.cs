using UnityEngine;

/// <summary>
/// One instance per type: found in the scene or created on first Instance, kept across scene
/// loads, with Init called once.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
	private static T instance;
	private bool initialized;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (T)Object.FindObjectOfType(typeof(T));
				if (instance == null)
				{
					instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				instance.Setup();
			}
			return instance;
		}
	}

	protected virtual void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = (T)this;
		Setup();
	}

	void Setup()
	{
		if (initialized)
			return;
		initialized = true;
		DontDestroyOnLoad(gameObject);
		Init();
	}

	protected virtual void Init()
	{
	}
}
