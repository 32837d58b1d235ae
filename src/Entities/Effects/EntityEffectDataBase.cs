/*
 * Serializable base for effect settings. It holds the effect type, the accumulated timing flags
 * and two optional particle prefabs. Each subclass builds its runtime implementation through
 * CreateInstance, which receives the bundle that links the effect to its group entry and its
 * application data.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

using LB_ObjectPooling.Unity.AutoRecycleComponents;


namespace ELLEDEX.Entities.Effects
{
	[Serializable]
	public abstract class EntityEffectDataBase
	{
		[SerializeField, HideInInspector]
		protected EntityEffectDataEnums.EffectType m_eEffectType;

		/// <summary>
		/// Changed only through SetEffectTiming, which ORs flags into it.
		/// </summary>
		protected EntityEffectDataEnums.EffectTiming m_eTiming;
		[SerializeField]
		private AutoRecycleParticleSystem m_OnEffectActivationParticleSystem;
		[SerializeField]
		private AutoRecycleParticleSystem m_OnEffectContinuousParticleSystem;

		public EntityEffectDataEnums.EffectType eEffectType => m_eEffectType;
		public EntityEffectDataEnums.EffectTiming eTiming => m_eTiming;
		public AutoRecycleParticleSystem OnEffectActivationParticleSystem => m_OnEffectActivationParticleSystem;
		public AutoRecycleParticleSystem OnEffectContinuousParticleSystem => m_OnEffectContinuousParticleSystem;


		public void SetEffectTiming(EntityEffectDataEnums.EffectTiming _eEffectTiming)
		{
			// ORs the flag in, so timings accumulate and none is cleared here: calling with
			// OnStart and then Continuous leaves both set.
			m_eTiming |= _eEffectTiming;
		}

		protected virtual bool bHideEffectTiming()
		{
			return false;
		}

		public abstract EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData);
	}
}
