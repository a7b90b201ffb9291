// Stand-in for Unity's player loop: frames, life-cycle messages, coroutines, deferred destroy and scene loading. Host API, not a Unity class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>Game time that one frame advances.</summary>
		public static float FrameStep = 1f / 30f;

		/// <summary>Exceptions thrown by scripts the engine called (Unity logs them and goes on).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		static readonly List<GameObject> sRoots = new List<GameObject>();
		static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> sDestroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo[]> sMethods = new Dictionary<(Type, string), MethodInfo[]>();
		static string sPendingLevel;
		static bool sInFrame;
		static bool sEndOfFrame;
		internal static int sFrame;
		internal static double sTime;

		// ---- host API ----

		/// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys, level load.</summary>
		public static void Frame()
		{
			sInFrame = true;
			sFrame++;
			// Time advances by the fixed FrameStep rather than by elapsed real time as in Unity,
			// so deltaTime is the same every frame and runs are repeatable.
			sTime += FrameStep;
			Time.deltaTime = FrameStep;
			Input.BeginFrame();

			MonoBehaviour[] list = sBehaviours.ToArray();
			foreach (MonoBehaviour b in list)
				if (!b.mStarted && b.IsLive) CallStart(b);
			// Only Start, Update, coroutines and LateUpdate run in a frame; unlike Unity there is
			// no FixedUpdate or OnGUI pass, so scripts relying on them get no calls.
			foreach (MonoBehaviour b in list)
			{
				if (b.mDestroyed || !b.IsLive) continue;
				if (!b.mStarted) { CallStart(b); if (b.mDestroyed || !b.IsLive) continue; }
				Call(b, "Update");
			}
			foreach (Coroutine co in sCoroutines.ToArray())
			{
				if (co.mDone || co.mEndOfFrame || co.mWaitingFor != null || co.mResumeFrame > sFrame) continue;
				if (sTime + 1e-5 < co.mResumeAt) continue;
				Step(co);
			}
			foreach (MonoBehaviour b in list)
				if (!b.mDestroyed && b.mStarted && b.IsLive) Call(b, "LateUpdate");

			sEndOfFrame = true;
			foreach (Coroutine co in sCoroutines.ToArray())
				if (!co.mDone && co.mEndOfFrame && co.mResumeFrame <= sFrame) Step(co);
			ProcessDestroyQueue();
			if (sPendingLevel != null)
			{
				string level = sPendingLevel;
				sPendingLevel = null;
				LoadLevelNow(level);
			}
			sEndOfFrame = false;
			Input.EndFrame();
			sCoroutines.RemoveAll(c => c.mDone);
			sBehaviours.RemoveAll(b => b.mDestroyed);
			sInFrame = false;
		}

		/// <summary>Runs frames until the given game time has passed.</summary>
		public static void Run(float seconds)
		{
			double end = sTime + seconds - 1e-6;
			while (sTime < end) Frame();
		}

		public static void RegisterScene(string name, Action build) { sScenes[name] = build; }

		/// <summary>Sends OnApplicationPause(paused) to every live script, as the player does when the app goes to the background.</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in sBehaviours.ToArray())
				if (!b.mDestroyed && b.IsLive) Call(b, "OnApplicationPause", paused);
		}

		/// <summary>Destroys every object and forgets time, input, scenes, loaded resources and the prefs in memory
		/// (read again from the file on next use) - for tests.</summary>
		public static void Reset()
		{
			// Again while OnDestroy handlers create objects (a singleton fetched during teardown).
			for (int pass = 0; pass < 3 && sRoots.Count > 0; ++pass)
				foreach (GameObject go in sRoots.ToArray()) DestroyNow(go);
			sRoots.Clear();
			sBehaviours.Clear();
			sCoroutines.Clear();
			sDestroyQueue.Clear();
			sScenes.Clear();
			sPendingLevel = null;
			sInFrame = sEndOfFrame = false;
			sFrame = 0;
			sTime = 0;
			Time.deltaTime = 0f;
			Input.Reset();
			Resources.ClearCache();
			Application.loadedLevelName = "";
			Application.quitRequested = false;
			PlayerPrefs.Forget();
			Exceptions.Clear();
		}

		/// <summary>Gives every unset serialized field of the game's scripts under root whose type is GameObject or an engine or
		/// plug-in component a blank child object named after the field, as a scene would arrive with its references set.
		/// Fields that the stand-ins themselves declare (a button's target, a tween's receiver) are left alone.</summary>
		public static void FillUnsetFields(GameObject root)
		{
			foreach (Component c in root.GetComponentsInChildren(typeof(Component), true))
			{
				for (Type t = c.GetType(); t != null && !IsStandIn(t); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
						Type ft = f.FieldType;
						bool fill = ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && IsStandIn(ft));
						if (!fill || (Object)f.GetValue(c) != null) continue;
						GameObject child = new GameObject(f.Name);
						child.transform.SetParent(c.transform, false);
						f.SetValue(c, ft == typeof(GameObject) ? (object)child : child.AddComponent(ft));
					}
				}
			}
		}

		// ---- scene bookkeeping ----

		internal static bool IsStandIn(Type t)
		{
			string asm = t.Assembly.GetName().Name;
			return asm == "UnityEngine" || asm == "Plugins";
		}

		internal static void AddRoot(GameObject go) { if (!sRoots.Contains(go)) sRoots.Add(go); }
		internal static void RemoveRoot(GameObject go) { sRoots.Remove(go); }

		internal static IEnumerable<GameObject> AllSceneObjects()
		{
			Stack<Transform> stack = new Stack<Transform>();
			for (int i = sRoots.Count - 1; i >= 0; i--) stack.Push(sRoots[i].transform);
			while (stack.Count > 0)
			{
				Transform t = stack.Pop();
				if (t.mDestroyed) continue;
				yield return t.gameObject;
				for (int i = t.mChildren.Count - 1; i >= 0; i--) stack.Push(t.mChildren[i]);
			}
		}

		/// <summary>Active objects (or components on active objects) of the type, in hierarchy order.</summary>
		internal static IEnumerable<Object> SceneObjectsOfType(Type type)
		{
			foreach (GameObject go in AllSceneObjects().ToList())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.GetComponents(type)) yield return c;
			}
		}

		// ---- life cycle ----

		/// <summary>Brings every component under go in line with its object's activity: Awake, OnEnable, OnDisable.</summary>
		internal static void Refresh(GameObject go)
		{
			if (go.mDestroyed || go.mIsAsset) return;
			foreach (Component c in go.mComponents.ToArray()) RefreshComponent(c);
			foreach (Transform child in go.transform.mChildren.ToArray()) Refresh(child.gameObject);
		}

		internal static void RefreshComponent(Component c)
		{
			GameObject go = c.mGameObject;
			if (c.mDestroyed || go.mIsAsset || go.mDestroyed) return;
			bool active = go.activeInHierarchy;
			if (active && !c.mAwoken)
			{
				c.mAwoken = true;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) { sBehaviours.Add(mb); Call(mb, "Awake"); }
				if (c.mDestroyed) return;
			}
			bool live = c.mAwoken && c.IsLive;
			if (live && !c.mEnabledCalled)
			{
				c.mEnabledCalled = true;
				Call(c, "OnEnable");
			}
			else if (!live && c.mEnabledCalled)
			{
				c.mEnabledCalled = false;
				Call(c, "OnDisable");
			}
			if (!go.activeInHierarchy && c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, null);
		}

		static void CallStart(MonoBehaviour b)
		{
			b.mStarted = true;
			Call(b, "Start");
		}

		/// <summary>Finds a script method by name: the most-derived class that declares one wins; private ones count.</summary>
		static MethodInfo[] FindMethods(Type type, string name)
		{
			MethodInfo[] found;
			if (sMethods.TryGetValue((type, name), out found)) return found;
			found = new MethodInfo[0];
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToArray();
				if (ms.Length > 0) { found = ms; break; }
			}
			sMethods[(type, name)] = found;
			return found;
		}

		internal static bool HasMethod(Component c, string name) { return FindMethods(c.GetType(), name).Length > 0; }

		/// <summary>Calls a script message; exceptions are logged as Unity does. Returns what the method returned.</summary>
		internal static object InvokeMessage(Component c, string name, object arg)
		{
			MethodInfo[] ms = FindMethods(c.GetType(), name);
			if (ms.Length == 0) return null;
			MethodInfo pick = null;
			foreach (MethodInfo m in ms)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) { pick = m; break; }
				if (ps.Length == 0 && (pick == null || arg == null)) pick = m;
				if (ps.Length == 1 && arg == null && pick == null) pick = m;
			}
			if (pick == null)
			{
				Debug.LogError("Failed to call function " + name + " of class " + c.GetType().Name + ": the argument does not fit.");
				return null;
			}
			ParameterInfo[] pars = pick.GetParameters();
			object[] args = pars.Length == 0 ? null : new object[] { arg ?? (pars[0].ParameterType.IsValueType ? Activator.CreateInstance(pars[0].ParameterType) : null) };
			try
			{
				return pick.Invoke(c, args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException ?? e);
				return null;
			}
		}

		internal static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		static void Call(Component c, string name, object arg = null)
		{
			if (c is MonoBehaviour) InvokeMessage(c, name, arg);
		}

		/// <summary>SendMessage: calls the method on every script of an active object. True if any had it.</summary>
		internal static bool Send(GameObject go, string name, object arg, bool requireActive)
		{
			if (go.mDestroyed || (requireActive && !go.activeInHierarchy)) return true;
			bool any = false;
			foreach (Component c in go.mComponents.ToArray())
			{
				if (c.mDestroyed || !(c is MonoBehaviour) || !HasMethod(c, name)) continue;
				any = true;
				InvokeMessage(c, name, arg);
			}
			return any;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { mOwner = owner, mRoutine = routine, mMethod = method };
			sCoroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			if (co.mDone) return;
			if (co.mOwner.mDestroyed || !co.mOwner.gameObject.activeInHierarchy) { co.mDone = true; return; }
			object current;
			try
			{
				if (!co.mRoutine.MoveNext()) { Finish(co); return; }
				current = co.mRoutine.Current;
			}
			catch (Exception e)
			{
				Report(e);
				co.mDone = true;
				return;
			}
			if (co.mDone) return;
			co.mEndOfFrame = false;
			co.mWaitingFor = null;
			co.mResumeAt = 0;
			co.mResumeFrame = sFrame + 1;
			// Only WaitForSeconds, WaitForEndOfFrame and an unfinished Coroutine are understood;
			// any other yielded value, such as WaitForFixedUpdate or a CustomYieldInstruction,
			// resumes next frame as null does, whereas Unity waits on them.
			if (current is WaitForSeconds) co.mResumeAt = sTime + ((WaitForSeconds)current).mSeconds;
			else if (current is WaitForEndOfFrame)
			{
				co.mEndOfFrame = true;
				co.mResumeFrame = sInFrame && !sEndOfFrame ? sFrame : sFrame + 1;
			}
			else if (current is Coroutine && !((Coroutine)current).mDone)
			{
				Coroutine inner = (Coroutine)current;
				co.mWaitingFor = inner;
				if (inner.mWaiters == null) inner.mWaiters = new List<Coroutine>();
				inner.mWaiters.Add(co);
			}
		}

		static void Finish(Coroutine co)
		{
			co.mDone = true;
			if (co.mWaiters == null) return;
			foreach (Coroutine w in co.mWaiters)
			{
				if (w.mDone || w.mWaitingFor != co) continue;
				w.mWaitingFor = null;
				Step(w);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, string method)
		{
			foreach (Coroutine co in sCoroutines)
				if (co.mOwner == (object)owner && (method == null || co.mMethod == method)) co.mDone = true;
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj, float delay)
		{
			sDestroyQueue.Add(new KeyValuePair<Object, double>(obj, sTime + delay));
		}

		static void ProcessDestroyQueue()
		{
			List<KeyValuePair<Object, double>> due = sDestroyQueue.Where(p => p.Value <= sTime + 1e-5).ToList();
			sDestroyQueue.RemoveAll(p => p.Value <= sTime + 1e-5);
			foreach (KeyValuePair<Object, double> p in due) DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.mDestroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) { DestroyGameObject(go); return; }
			Component c = obj as Component;
			// Destroying a Transform here destroys its whole GameObject; Unity refuses and logs an
			// error that a Transform component can't be destroyed.
			if (c is Transform) { DestroyGameObject(c.gameObject); return; }
			if (c != null)
			{
				DestroyComponent(c);
				c.mGameObject.mComponents.Remove(c);
				return;
			}
			obj.mDestroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.mDestroyed) return;
			foreach (Transform child in go.transform.mChildren.ToArray()) DestroyGameObject(child.gameObject);
			foreach (Component c in go.mComponents.ToArray()) DestroyComponent(c);
			go.mDestroyed = true;
			Transform t = go.transform;
			if (t.mParent != null) t.mParent.mChildren.Remove(t);
			else RemoveRoot(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c.mDestroyed) return;
			if (c.mEnabledCalled)
			{
				c.mEnabledCalled = false;
				Call(c, "OnDisable");
			}
			if (c.mAwoken) Call(c, "OnDestroy");
			if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, null);
			c.mDestroyed = true;
		}

		// ---- scenes ----

		/// <summary>Loads at the end of the frame (the next one when called between frames), as Unity does.</summary>
		internal static void LoadLevel(string name)
		{
			sPendingLevel = name;
		}

		static void LoadLevelNow(string name)
		{
			// Scenes are the actions given to RegisterScene instead of built scene assets, so an
			// unregistered name logs an error and leaves the current objects in place.
			Action build;
			if (!sScenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered.");
				return;
			}
			foreach (GameObject go in sRoots.ToArray())
				if (!go.mKeepOnLoad) DestroyNow(go);
			sDestroyQueue.RemoveAll(p => p.Key.mDestroyed);
			Application.loadedLevelName = name;
			build();
		}

		// ---- instantiate ----

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = Serializer.CloneTree(srcGo, map);
			copy.name = srcGo.name + "(Clone)";
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			Materialize(copy);
			return map[original];
		}

		/// <summary>Turns a finished asset-side tree into a live scene root and runs its life cycle.</summary>
		internal static void Materialize(GameObject root)
		{
			SetAsset(root, false);
			AddRoot(root);
			Refresh(root);
		}

		internal static void SetAsset(GameObject go, bool asset)
		{
			go.mIsAsset = asset;
			foreach (Transform child in go.transform.mChildren) SetAsset(child.gameObject, asset);
		}
	}
}
