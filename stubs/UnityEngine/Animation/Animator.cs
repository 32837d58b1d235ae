// Stand-in for the Unity engine: Animator and its controllers, kept as plain state (parameters, the state last played); nothing is animated.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	/// <summary>Skeleton description an Animator drives; only referenced headless.</summary>
	public class Avatar : Object
	{
	}

	public class RuntimeAnimatorController : Object
	{
	}

	/// <summary>A controller that plays its base controller with some clips swapped for others.</summary>
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		private RuntimeAnimatorController m_baseController;
		private readonly Dictionary<string, AnimationClip> m_dictOverrides = new Dictionary<string, AnimationClip>();

		public AnimatorOverrideController() { }

		public AnimatorOverrideController(RuntimeAnimatorController controller) { m_baseController = controller; }

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_baseController; }
			set { m_baseController = value; }
		}

		/// <summary>The clip that replaces the named original clip, or null when it is not overridden.</summary>
		public AnimationClip this[string name]
		{
			get { AnimationClip clip; return m_dictOverrides.TryGetValue(name, out clip) ? clip : null; }
			set { m_dictOverrides[name] = value; }
		}

		public AnimationClip this[AnimationClip clip]
		{
			get { return this[clip.name]; }
			set { this[clip.name] = value; }
		}
	}

	public struct AnimatorStateInfo
	{
		internal int m_iFullPathHash;
		internal int m_iShortNameHash;
		internal int m_iTagHash;
		internal float m_fNormalizedTime;
		internal float m_fLength;
		internal float m_fSpeed;
		internal bool m_bLoop;

		public int fullPathHash { get { return m_iFullPathHash; } }
		public int shortNameHash { get { return m_iShortNameHash; } }
		public int tagHash { get { return m_iTagHash; } }
		public float normalizedTime { get { return m_fNormalizedTime; } }
		public float length { get { return m_fLength; } }
		public float speed { get { return m_fSpeed; } }
		public bool loop { get { return m_bLoop; } }

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_iFullPathHash || hash == m_iShortNameHash;
		}

		public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_iTagHash; }
	}

	/// <summary>Script attached to animator states; the engine calls these when states are entered, updated and left.</summary>
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		/// <summary>A state last played on a layer: its hash and the time it started.</summary>
		private class LayerState
		{
			public int m_iStateHash;
			public float m_fStartTime;
			public float m_fStartNormalizedTime;
			public float m_fWeight;
		}

		private readonly Dictionary<int, bool> m_dictBools = new Dictionary<int, bool>();
		private readonly Dictionary<int, float> m_dictFloats = new Dictionary<int, float>();
		private readonly Dictionary<int, int> m_dictInts = new Dictionary<int, int>();
		private readonly Dictionary<int, LayerState> m_dictLayers = new Dictionary<int, LayerState>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public Avatar avatar { get; set; }
		public float speed { get; set; } = 1f;

		/// <summary>CRC32 of the string, the same id for the same name on every run.</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			byte[] arBytes = Encoding.UTF8.GetBytes(name ?? "");
			for (int i = 0; i < arBytes.Length; i++)
			{
				crc ^= arBytes[i];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return (int)~crc;
		}

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { m_dictBools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { bool b; return m_dictBools.TryGetValue(id, out b) && b; }

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { m_dictFloats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { float f; return m_dictFloats.TryGetValue(id, out f) ? f : 0f; }

		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetInteger(int id, int value) { m_dictInts[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { int i; return m_dictInts.TryGetValue(id, out i) ? i : 0; }

		/// <summary>A trigger is a bool that stays set until reset, since no state machine consumes it headless.</summary>
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { m_dictBools[id] = true; }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { m_dictBools[id] = false; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			LayerState state = GetLayer(layer < 0 ? 0 : layer);
			state.m_iStateHash = stateNameHash;
			state.m_fStartTime = Time.time;
			state.m_fStartNormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
		}

		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
		{
			Play(stateName, layer, normalizedTimeOffset);
		}

		public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
		{
			Play(stateHashName, layer, normalizedTimeOffset);
		}

		public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
		{
			Play(stateName, layer, 0f);
		}

		public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
		{
			Play(stateHashName, layer, 0f);
		}

		/// <summary>The state last played on the layer; its normalized time counts seconds since it was played (no clip lengths headless).</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerState state = GetLayer(layerIndex);
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_iFullPathHash = state.m_iStateHash;
			info.m_iShortNameHash = state.m_iStateHash;
			info.m_fLength = 1f;
			info.m_fSpeed = speed;
			info.m_fNormalizedTime = state.m_fStartNormalizedTime + (Time.time - state.m_fStartTime) * speed;
			return info;
		}

		/// <summary>No transitions run headless, so there is never a next state.</summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

		public bool IsInTransition(int layerIndex) { return false; }

		public float GetLayerWeight(int layerIndex) { return GetLayer(layerIndex).m_fWeight; }
		public void SetLayerWeight(int layerIndex, float weight) { GetLayer(layerIndex).m_fWeight = weight; }

		/// <summary>Re-initialises the animator: parameters back to their defaults, every layer back to its entry state.</summary>
		public void Rebind()
		{
			m_dictBools.Clear();
			m_dictFloats.Clear();
			m_dictInts.Clear();
			m_dictLayers.Clear();
		}

		/// <summary>Writes the animated properties' defaults back to the objects; nothing is animated headless.</summary>
		public void WriteDefaultValues()
		{
		}

		private LayerState GetLayer(int layerIndex)
		{
			LayerState state;
			if (!m_dictLayers.TryGetValue(layerIndex, out state))
			{
				state = new LayerState();
				state.m_fStartTime = Time.time;
				state.m_fWeight = layerIndex == 0 ? 1f : 0f;
				m_dictLayers[layerIndex] = state;
			}
			return state;
		}
	}
}
