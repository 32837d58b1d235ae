// Stand-in for the Unity engine: the player loop, run headless one frame per call (EngineLoop.Step / RunFrames).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.PlayerLoop
{
	/// <summary>The first phase of the engine's frame (the namespace is imported by the game).</summary>
	public struct Initialization
	{
	}
}

namespace UnityEngine
{
	/// <summary>
	/// Runs the engine's frames: each frame advances Time by FrameDeltaTime (scaled by Time.timeScale), runs the
	/// pending Starts, the fixed steps that fit (FixedUpdate, physics, trigger/collision messages, WaitForFixedUpdate),
	/// Update, coroutines, scene operations, LateUpdate, WaitForEndOfFrame and the queued destructions.
	/// </summary>
	public static class EngineLoop
	{
		/// <summary>The script messages the engine calls, found once per type (any visibility, most derived first).</summary>
		internal sealed class Messages
		{
			internal MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
			internal MethodInfo OnTriggerEnter, OnTriggerStay, OnTriggerExit, OnCollisionEnter, OnCollisionStay, OnCollisionExit;
		}

		private static readonly Dictionary<Type, Messages> s_dictMessages = new Dictionary<Type, Messages>();
		private static readonly List<GameObject> s_liGameObjects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_liBehaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_liCoroutines = new List<Coroutine>();
		private static readonly List<(Object obj, double dTime)> s_liDestroyQueue = new List<(Object, double)>();
		private static readonly List<AsyncOperation> s_liOperations = new List<AsyncOperation>();
		private static double s_dTime;
		private static double s_dUnscaledTime;
		private static double s_dFixedTime;
		internal static long s_lFixedStep;

		/// <summary>The unscaled length of one frame in seconds (default 1/60).</summary>
		public static float FrameDeltaTime { get; set; } = 1f / 60f;

		/// <summary>True while a frame runs.</summary>
		public static bool IsInFrame { get; private set; }

		/// <summary>Runs _iFrames frames.</summary>
		public static void RunFrames(int _iFrames)
		{
			for (int i = 0; i < _iFrames; i++)
			{
				Step();
			}
		}

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			IsInFrame = true;
			try
			{
				float fDelta = FrameDeltaTime;
				Time.frameCount++;
				Time.unscaledDeltaTime = fDelta;
				s_dUnscaledTime += fDelta;
				Time.unscaledTime = (float)s_dUnscaledTime;
				// The frame delta is not clamped here; Unity caps Time.deltaTime at
				// Time.maximumDeltaTime, so a long frame here yields a longer delta than Unity
				// would.
				Time.s_fDeltaTime = fDelta * Time.timeScale;
				s_dTime += Time.s_fDeltaTime;
				Time.time = (float)s_dTime;

				RunStarts();
				// With no maximum delta cap, as many fixed steps run as fit: a FrameDeltaTime of 1
				// s at time scale 1 and the 0.02 s default gives 50 FixedUpdates in one frame,
				// where Unity would clamp the frame to its maximum delta (a third of a second by
				// default) and run about 16.
				while (s_dFixedTime + Time.fixedDeltaTime <= s_dTime + 1e-6)
				{
					s_dFixedTime += Time.fixedDeltaTime;
					Time.fixedTime = (float)s_dFixedTime;
					s_lFixedStep++;
					Time.s_bInFixedStep = true;
					try
					{
						foreach (MonoBehaviour mb in ActiveScripts())
						{
							Call(mb, GetMessages(mb.GetType()).FixedUpdate);
						}
						if (Physics.autoSimulation)
						{
							PhysicsWorld.Simulate(Time.fixedDeltaTime);
						}
						ResumeCoroutines(Coroutine.Wait.FixedUpdate);
					}
					finally
					{
						Time.s_bInFixedStep = false;
					}
				}

				RunStarts();
				foreach (MonoBehaviour mb in ActiveScripts())
				{
					Call(mb, GetMessages(mb.GetType()).Update);
				}
				ResumeCoroutines(Coroutine.Wait.NextFrame);
				ParticleSystem.UpdateAll();
				foreach (AsyncOperation op in s_liOperations.ToArray())
				{
					if (!op.Advance())
					{
						s_liOperations.Remove(op);
					}
				}
				foreach (MonoBehaviour mb in ActiveScripts())
				{
					Call(mb, GetMessages(mb.GetType()).LateUpdate);
				}
				// No rendering or GUI messages (OnGUI, OnPreRender and the like) are sent; in
				// Unity they come between LateUpdate and the WaitForEndOfFrame resumptions.
				ResumeCoroutines(Coroutine.Wait.EndOfFrame);
				// Queued destructions are carried out after the end-of-frame coroutines; Unity
				// finishes them before rendering, so its WaitForEndOfFrame coroutines already see
				// those objects destroyed.
				ProcessDestroyQueue();
			}
			finally
			{
				IsInFrame = false;
			}
		}

		/// <summary>Destroys every object and scene (calling OnDisable/OnDestroy), newest root first, so what was
		/// built on other objects goes while they still stand; then sets the clock, time scale and step lengths back
		/// to their defaults. Registered scenes and layer names stay.</summary>
		public static void Reset()
		{
			for (int iPass = 0; iPass < 3 && s_liGameObjects.Count > 0; iPass++)
			{
				GameObject[] arGameObjects = s_liGameObjects.ToArray();
				Array.Reverse(arGameObjects);
				foreach (GameObject go in arGameObjects)
				{
					if (!go.m_bDestroyed && go.transform.m_parent == null)
					{
						DestroyNow(go);
					}
				}
			}
			foreach (GameObject go in s_liGameObjects)
			{
				go.m_bDestroyed = true;
			}
			s_liGameObjects.Clear();
			s_liBehaviours.Clear();
			s_liCoroutines.Clear();
			s_liDestroyQueue.Clear();
			s_liOperations.Clear();
			PhysicsWorld.ResetWorld();
			SceneManager.ResetScenes();
			s_dTime = s_dUnscaledTime = s_dFixedTime = 0;
			s_lFixedStep = 0;
			Time.time = Time.unscaledTime = Time.fixedTime = 0f;
			Time.s_fDeltaTime = Time.unscaledDeltaTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.02f;
			FrameDeltaTime = 1f / 60f;
		}

		// ---------------------------------------------------------------- registry

		internal static void RegisterGameObject(GameObject _go) => s_liGameObjects.Add(_go);

		internal static IEnumerable<GameObject> AllGameObjects()
		{
			foreach (GameObject go in s_liGameObjects.ToArray())
			{
				if (!go.m_bDestroyed)
				{
					yield return go;
				}
			}
		}

		/// <summary>
		/// Only game objects and their components are searched, so a loaded ScriptableObject is
		/// never found here, unlike Unity's FindObjectsOfType.
		/// </summary>
		internal static IEnumerable<Object> EnumerateObjects(Type _type, bool _bIncludeInactive)
		{
			foreach (GameObject go in AllGameObjects())
			{
				if (!_bIncludeInactive && !go.activeInHierarchy)
				{
					continue;
				}
				if (_type.IsInstanceOfType(go))
				{
					yield return go;
					continue;
				}
				foreach (Component c in go.m_liComponents.ToArray())
				{
					if (!c.m_bDestroyed && _type.IsInstanceOfType(c) && (_bIncludeInactive || !(c is Behaviour b) || b.enabled))
					{
						yield return c;
					}
				}
			}
		}

		private static IEnumerable<MonoBehaviour> ActiveScripts()
		{
			foreach (MonoBehaviour mb in s_liBehaviours.ToArray())
			{
				if (mb.m_bStarted && mb.isActiveAndEnabled)
				{
					yield return mb;
				}
			}
		}

		// ---------------------------------------------------------------- components and activation

		internal static Component AddComponent(GameObject _go, Type _type)
		{
			Component c = CreateComponent(_go, _type, true);
			if (c is MonoBehaviour mb && _go.activeInHierarchy)
			{
				Activate(mb);
			}
			return c;
		}

		/// <summary>Creates and attaches a component without calling its messages; adds required components first.</summary>
		internal static Component CreateComponent(GameObject _go, Type _type, bool _bAddRequired)
		{
			// Unity also refuses a second component of a type marked DisallowMultipleComponent;
			// this stub does not check that attribute.
			if (_type == null || !typeof(Component).IsAssignableFrom(_type) || _type.IsAbstract || _type == typeof(Transform))
			{
				Debug.LogError($"AddComponent: '{_type}' is not a component that can be added.");
				return null;
			}
			if (_bAddRequired)
			{
				foreach (Type required in RequiredComponents(_type))
				{
					if (_go.GetComponent(required) == null)
					{
						AddComponent(_go, required);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(_type, true);
			c.m_gameObject = _go;
			_go.m_liComponents.Add(c);
			if (c is MonoBehaviour mb)
			{
				s_liBehaviours.Add(mb);
			}
			PhysicsWorld.OnComponentAdded(c);
			return c;
		}

		private static IEnumerable<Type> RequiredComponents(Type _type)
		{
			foreach (object attribute in _type.GetCustomAttributes(true))
			{
				if (attribute.GetType().Name != "RequireComponent")
				{
					continue;
				}
				foreach (FieldInfo field in attribute.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (field.FieldType == typeof(Type) && field.GetValue(attribute) is Type required && required != typeof(Transform) && !required.IsAbstract)
					{
						yield return required;
					}
				}
			}
		}

		/// <summary>Awake (once) and, if enabled, OnEnable, as when the script's object becomes active.</summary>
		private static void Activate(MonoBehaviour _mb)
		{
			Messages messages = GetMessages(_mb.GetType());
			if (!_mb.m_bAwoken)
			{
				_mb.m_bAwoken = true;
				Call(_mb, messages.Awake);
			}
			if (_mb.enabled && !_mb.m_bEnableCalled && _mb.isActiveAndEnabled)
			{
				_mb.m_bEnableCalled = true;
				Call(_mb, messages.OnEnable);
			}
		}

		private static void Deactivate(MonoBehaviour _mb)
		{
			if (_mb.m_bEnableCalled)
			{
				_mb.m_bEnableCalled = false;
				Call(_mb, GetMessages(_mb.GetType()).OnDisable);
			}
		}

		internal static List<(GameObject, bool)> CaptureActiveStates(GameObject _root)
		{
			List<(GameObject, bool)> li = new List<(GameObject, bool)>();
			Capture(_root.transform, li);
			return li;
		}

		private static void Capture(Transform _t, List<(GameObject, bool)> _li)
		{
			_li.Add((_t.m_gameObject, _t.m_gameObject.activeInHierarchy));
			foreach (Transform child in _t.m_liChildren)
			{
				Capture(child, _li);
			}
		}

		/// <summary>Sends Awake/OnEnable to what became active and OnDisable to what became inactive (stopping its coroutines).</summary>
		internal static void ApplyActiveStateChanges(List<(GameObject go, bool bWasActive)> _liBefore)
		{
			foreach ((GameObject go, bool bWasActive) in _liBefore)
			{
				bool bActive = go.activeInHierarchy;
				if (bActive == bWasActive || go.m_bDestroyed)
				{
					continue;
				}
				foreach (Component c in go.m_liComponents.ToArray())
				{
					if (c is MonoBehaviour mb && !mb.m_bDestroyed)
					{
						if (bActive)
						{
							Activate(mb);
						}
						else
						{
							Deactivate(mb);
							mb.StopAllCoroutines();
						}
					}
				}
			}
		}

		/// <summary>Awake/OnEnable for a newly made hierarchy (a clone), parents first.</summary>
		internal static void ActivateHierarchy(GameObject _root)
		{
			List<(GameObject go, bool)> li = CaptureActiveStates(_root);
			foreach ((GameObject go, bool bActive) in li)
			{
				if (!bActive)
				{
					continue;
				}
				foreach (Component c in go.m_liComponents.ToArray())
				{
					if (c is MonoBehaviour mb && !mb.m_bDestroyed && go.activeInHierarchy)
					{
						Activate(mb);
					}
				}
			}
		}

		internal static void OnEnabledChanged(Behaviour _behaviour, bool _bWasActive)
		{
			if (!(_behaviour is MonoBehaviour mb))
			{
				return;
			}
			bool bActive = mb.isActiveAndEnabled;
			if (bActive && !_bWasActive)
			{
				Activate(mb);
			}
			else if (!bActive && _bWasActive)
			{
				Deactivate(mb);
			}
		}

		private static void RunStarts()
		{
			foreach (MonoBehaviour mb in s_liBehaviours.ToArray())
			{
				if (!mb.m_bStarted && mb.m_bAwoken && mb.isActiveAndEnabled)
				{
					mb.m_bStarted = true;
					object result = Call(mb, GetMessages(mb.GetType()).Start);
					if (result is IEnumerator routine && mb.isActiveAndEnabled)
					{
						mb.StartCoroutine(routine);
					}
				}
			}
		}

		internal static void InitScriptableObject(ScriptableObject _so)
		{
			Messages messages = GetMessages(_so.GetType());
			Call(_so, messages.Awake);
			Call(_so, messages.OnEnable);
		}

		// ---------------------------------------------------------------- destruction

		internal static void QueueDestroy(Object _obj, float _fDelay)
		{
			s_liDestroyQueue.Add((_obj, s_dTime + _fDelay));
		}

		private static void ProcessDestroyQueue()
		{
			if (s_liDestroyQueue.Count == 0)
			{
				return;
			}
			foreach ((Object obj, double dTime) in s_liDestroyQueue.ToArray())
			{
				if (dTime <= s_dTime + 1e-6)
				{
					s_liDestroyQueue.Remove((obj, dTime));
					if (obj)
					{
						DestroyNow(obj);
					}
				}
			}
		}

		internal static void DestroyNow(Object _obj)
		{
			switch (_obj)
			{
				case GameObject go:
					DestroyGameObject(go);
					break;
				case Transform t:
					Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
					break;
				case Component c:
					DestroyComponent(c, true);
					break;
				case ScriptableObject so:
					Messages messages = GetMessages(so.GetType());
					Call(so, messages.OnDisable);
					Call(so, messages.OnDestroy);
					so.m_bDestroyed = true;
					break;
				default:
					_obj.m_bDestroyed = true;
					_obj.OnEngineDestroy();
					break;
			}
		}

		private static void DestroyGameObject(GameObject _go)
		{
			if (_go.m_bDestroyed)
			{
				return;
			}
			List<(GameObject go, bool)> liHierarchy = CaptureActiveStates(_go);
			foreach ((GameObject go, bool _) in liHierarchy)
			{
				foreach (Component c in go.m_liComponents.ToArray())
				{
					if (c is MonoBehaviour mb)
					{
						Deactivate(mb);
					}
				}
			}
			for (int i = liHierarchy.Count - 1; i >= 0; i--)
			{
				GameObject go = liHierarchy[i].go;
				foreach (Component c in go.m_liComponents.ToArray())
				{
					if (!(c is Transform))
					{
						DestroyComponent(c, false);
					}
				}
				go.m_transform.m_bDestroyed = true;
				go.m_bDestroyed = true;
				s_liGameObjects.Remove(go);
			}
			Transform parent = _go.m_transform.m_parent;
			if (parent != null)
			{
				parent.m_liChildren.Remove(_go.m_transform);
			}
		}

		private static void DestroyComponent(Component _c, bool _bRemove)
		{
			if (_c.m_bDestroyed)
			{
				return;
			}
			if (_c is MonoBehaviour mb)
			{
				Deactivate(mb);
				StopCoroutines(mb, _co => true);
				if (mb.m_bAwoken)
				{
					Call(mb, GetMessages(mb.GetType()).OnDestroy);
				}
				s_liBehaviours.Remove(mb);
			}
			PhysicsWorld.OnComponentRemoved(_c);
			_c.m_bDestroyed = true;
			_c.OnEngineDestroy();
			if (_bRemove)
			{
				_c.m_gameObject.m_liComponents.Remove(_c);
			}
		}

		// ---------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine)
		{
			if (_routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (!_owner || !_owner.gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the game object '{(_owner ? _owner.name : "null")}' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(_owner, _routine);
			s_liCoroutines.Add(coroutine);
			Advance(coroutine);
			return coroutine;
		}

		internal static void StopCoroutines(MonoBehaviour _owner, Predicate<Coroutine> _match)
		{
			foreach (Coroutine coroutine in s_liCoroutines.ToArray())
			{
				if (coroutine.m_owner == _owner && !coroutine.m_bDone && _match(coroutine))
				{
					Finish(coroutine);
				}
			}
		}

		private static void Finish(Coroutine _coroutine)
		{
			_coroutine.m_bDone = true;
			_coroutine.m_stack.Clear();
			s_liCoroutines.Remove(_coroutine);
			foreach (Coroutine waiter in s_liCoroutines.ToArray())
			{
				if (waiter.m_eWait == Coroutine.Wait.Coroutine && waiter.m_awaited == _coroutine && !waiter.m_bDone)
				{
					waiter.m_awaited = null;
					Advance(waiter);
				}
			}
		}

		private static void ResumeCoroutines(Coroutine.Wait _ePhase)
		{
			foreach (Coroutine coroutine in s_liCoroutines.ToArray())
			{
				if (coroutine.m_bDone)
				{
					continue;
				}
				bool bResume = false;
				switch (coroutine.m_eWait)
				{
					case Coroutine.Wait.NextFrame:
						bResume = _ePhase == Coroutine.Wait.NextFrame && coroutine.m_iYieldFrame < Time.frameCount;
						break;
					case Coroutine.Wait.Seconds:
						bResume = _ePhase == Coroutine.Wait.NextFrame && coroutine.m_iYieldFrame < Time.frameCount && s_dTime + 1e-6 >= coroutine.m_fResumeTime;
						break;
					case Coroutine.Wait.Operation:
						bResume = _ePhase == Coroutine.Wait.NextFrame && coroutine.m_awaitedOperation.isDone;
						break;
					case Coroutine.Wait.EndOfFrame:
						bResume = _ePhase == Coroutine.Wait.EndOfFrame;
						break;
					case Coroutine.Wait.FixedUpdate:
						bResume = _ePhase == Coroutine.Wait.FixedUpdate && coroutine.m_lYieldFixedStep < s_lFixedStep;
						break;
				}
				if (bResume)
				{
					Advance(coroutine);
				}
			}
		}

		/// <summary>Runs the coroutine to its next yield and records what it waits on.</summary>
		private static void Advance(Coroutine _coroutine)
		{
			while (true)
			{
				if (_coroutine.m_stack.Count == 0)
				{
					Finish(_coroutine);
					return;
				}
				IEnumerator top = _coroutine.m_stack.Peek();
				bool bMoved;
				try
				{
					bMoved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, _coroutine.m_owner);
					Finish(_coroutine);
					return;
				}
				if (_coroutine.m_bDone)
				{
					return;
				}
				if (!bMoved)
				{
					_coroutine.m_stack.Pop();
					continue;
				}
				_coroutine.m_iYieldFrame = Time.frameCount;
				switch (top.Current)
				{
					case WaitForSeconds wait:
						_coroutine.m_eWait = Coroutine.Wait.Seconds;
						_coroutine.m_fResumeTime = (float)(s_dTime + wait.m_fSeconds);
						return;
					case WaitForEndOfFrame _:
						_coroutine.m_eWait = Coroutine.Wait.EndOfFrame;
						return;
					case WaitForFixedUpdate _:
						_coroutine.m_eWait = Coroutine.Wait.FixedUpdate;
						_coroutine.m_lYieldFixedStep = s_lFixedStep;
						return;
					case Coroutine awaited:
						if (awaited.m_bDone)
						{
							continue;
						}
						_coroutine.m_eWait = Coroutine.Wait.Coroutine;
						_coroutine.m_awaited = awaited;
						return;
					case AsyncOperation operation:
						if (operation.isDone)
						{
							continue;
						}
						_coroutine.m_eWait = Coroutine.Wait.Operation;
						_coroutine.m_awaitedOperation = operation;
						return;
					case IEnumerator nested:
						_coroutine.m_stack.Push(nested);
						continue;
					default:
						_coroutine.m_eWait = Coroutine.Wait.NextFrame;
						return;
				}
			}
		}

		// ---------------------------------------------------------------- scene operations

		internal static void AddOperation(AsyncOperation _op) => s_liOperations.Add(_op);

		// ---------------------------------------------------------------- messages

		internal static Messages GetMessages(Type _type)
		{
			if (!s_dictMessages.TryGetValue(_type, out Messages messages))
			{
				messages = new Messages
				{
					Awake = FindMessage(_type, "Awake", null),
					OnEnable = FindMessage(_type, "OnEnable", null),
					Start = FindMessage(_type, "Start", null),
					FixedUpdate = FindMessage(_type, "FixedUpdate", null),
					Update = FindMessage(_type, "Update", null),
					LateUpdate = FindMessage(_type, "LateUpdate", null),
					OnDisable = FindMessage(_type, "OnDisable", null),
					OnDestroy = FindMessage(_type, "OnDestroy", null),
					OnTriggerEnter = FindMessage(_type, "OnTriggerEnter", typeof(Collider)),
					OnTriggerStay = FindMessage(_type, "OnTriggerStay", typeof(Collider)),
					OnTriggerExit = FindMessage(_type, "OnTriggerExit", typeof(Collider)),
					OnCollisionEnter = FindMessage(_type, "OnCollisionEnter", typeof(Collision)),
					OnCollisionStay = FindMessage(_type, "OnCollisionStay", typeof(Collision)),
					OnCollisionExit = FindMessage(_type, "OnCollisionExit", typeof(Collision)),
				};
				s_dictMessages[_type] = messages;
			}
			return messages;
		}

		/// <summary>An instance method of that name taking nothing or (_argType), declared on the type or a base below the engine's.</summary>
		private static MethodInfo FindMessage(Type _type, string _strName, Type _argType)
		{
			for (Type t = _type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name != _strName || method.IsGenericMethodDefinition)
					{
						continue;
					}
					ParameterInfo[] arParams = method.GetParameters();
					if (arParams.Length == 0 || (_argType != null && arParams.Length == 1 && arParams[0].ParameterType.IsAssignableFrom(_argType)))
					{
						return method;
					}
				}
			}
			return null;
		}

		internal static MethodInfo FindMethod(Type _type, string _strName)
		{
			for (Type t = _type; t != null; t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == _strName && method.GetParameters().Length == 0)
					{
						return method;
					}
				}
			}
			return null;
		}

		/// <summary>Calls the parameterless method of that name on every live script (e.g. OnApplicationQuit).</summary>
		internal static void SendToAllScripts(string _strMethod)
		{
			foreach (MonoBehaviour mb in s_liBehaviours.ToArray())
			{
				if (!mb.m_bDestroyed)
				{
					Call(mb, FindMethod(mb.GetType(), _strMethod));
				}
			}
		}

		/// <summary>Calls the parameterless method of that name on the scripts of one object (for engine parts that send
		/// messages, e.g. a particle system's OnParticleSystemStopped).</summary>
		internal static void SendToScripts(GameObject _go, string _strMethod)
		{
			foreach (Component c in _go.m_liComponents.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_bDestroyed)
				{
					Call(mb, FindMethod(mb.GetType(), _strMethod));
				}
			}
		}

		/// <summary>Calls a message; an exception is logged, as the engine does, and the frame goes on.</summary>
		internal static object Call(Object _target, MethodInfo _method, object _arg = null)
		{
			if (_method == null)
			{
				return null;
			}
			try
			{
				return _method.Invoke(_target, _method.GetParameters().Length == 0 ? null : new[] { _arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, _target);
				return null;
			}
		}
	}
}
