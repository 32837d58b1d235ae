/*
 * Runtime side of an effect. EntityEffectImplementationData bundles the group entry, the effect
 * data and the application data, and the base class reads target, owner and area through it. A
 * caller applies an instance with one timing, which plays the optional particles and may Activate
 * at once. Update, FixedUpdate and EffectTick forward to hooks, and ticks only activate continuous
 * instances that handle ticks. RemoveFromTarget deactivates, stops the looping particles and
 * disposes, which clears the bundle.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using WelroRix.Extensions;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.AbilityArea;
using ELLEDEX.EntityAbilities;


namespace ELLEDEX.Entities.Effects
{
	#region EntityEffectImplementationData
	/// <summary>
	/// Holds three references; Dispose only nulls them and does not dispose the objects they point
	/// to.
	/// </summary>
	public class EntityEffectImplementationData : IDisposable
	{
		public IEntityEffectGroupEntry m_IEffectGroupEntry;
		public EntityEffectDataBase m_effectDataBase;
		public EntityEffectGroupApplicationData m_applicationData;
		

		public EntityEffectImplementationData(IEntityEffectGroupEntry _effectGroupEntry, EntityEffectDataBase _effectDataBase, EntityEffectGroupApplicationData _applicationData)
		{
			m_IEffectGroupEntry = _effectGroupEntry;
			m_effectDataBase = _effectDataBase;
			m_applicationData = _applicationData;
		}

		public void Dispose()
		{
			m_IEffectGroupEntry = null;
			m_applicationData = null;
			m_effectDataBase = null;
		}
	}
	#endregion
	public abstract class EntityEffectImplementationBase : IDisposable
	{
		/// <summary>
		/// Set to null by Dispose, so accessors that read through it without ?. throw afterwards.
		/// </summary>
		protected EntityEffectImplementationData m_implementationData;
		/// <summary>
		/// The looping particle instance spawned on apply, kept so it can be stopped on removal.
		/// </summary>
		private AutoRecycleParticleSystem m_effectContinuousVfxInstance;

		public IEntityEffectGroupEntry IEffectGroupEntry => m_implementationData.m_IEffectGroupEntry;
		public EntityEffectDataBase EffectDataBase => m_implementationData.m_effectDataBase;
		public Entity EntityTarget => m_implementationData.m_applicationData.EntityTarget;
		/// <summary>
		/// This property and EntityOwner use ?., so they return null once Dispose has cleared the
		/// bundle, unlike the neighbouring accessors.
		/// </summary>
		public Entity EntityOriginalOwner => m_implementationData?.m_applicationData?.EntityOriginalOwner;
		public Entity EntityOwner => m_implementationData?.m_applicationData?.EntityOwner;
		public AbilityAreaObject AbilityArea => m_implementationData.m_applicationData.AbilityArea;
		public bool bIsInnate => m_implementationData.m_applicationData.bIsInnate;
		public bool bIsContact => m_implementationData.m_applicationData.bIsContact;
		/// <summary>
		/// Reads through the group owner, so SetEffectGroupOwner must have run first.
		/// </summary>
		public AbilityUsageData AbilityUsageData => EffectGroupOwnerInstance.AbilityUsageData;
		public EntityEffectGroup EffectGroupOwnerInstance { get; private set; }
		/// <summary>
		/// Must be true before Dispose does any work; RemoveFromTarget sets it.
		/// </summary>
		public bool bReadyToDispose { get; set; }
		public bool bDisposed { get; private set; }
		/// <summary>
		/// Subclasses set this to false to make EffectTick a no-op.
		/// </summary>
		protected bool m_bHandleTicks = true;
		/// <summary>
		/// The single timing this instance was applied for, which is separate from the data's
		/// accumulated flags.
		/// </summary>
		public EntityEffectDataEnums.EffectTiming eTiming { get; private set; }

		public EntityEffectImplementationBase(EntityEffectImplementationData _implementationData)
		{
			m_implementationData = _implementationData;
		}

		public void OnBeforeApply()
		{
			OnBeforeApplyImplementation();
		}

		public void ApplyToTarget(EntityEffectDataEnums.EffectTiming _eTimingMatch)
		{
			// Stored first because bIsContinuous and the tick path read it.
			eTiming = _eTimingMatch;

			// Both kinds of particles play whether or not Activate runs below.
			TryPlayContinuousVFX(); 
			TryPlayActivationVFX();

			if (bDoInstantActivation(_eTimingMatch))
			{
				Activate();
			}
		}

		private void TryPlayContinuousVFX()
		{
			if (EffectDataBase.OnEffectContinuousParticleSystem == null)
			{
				return;
			}

			// Particles spawn only when there is no handler or the handler is of Entity type.
			if (m_implementationData.m_applicationData.IEntityEffectHandler != null)
			{
				if (m_implementationData.m_applicationData.IEntityEffectHandler.eEffectHandlerType != IEntityEffectHandler.EntityEffectHandlerType.Entity)
				{
					return;
				}
			}

			if (EntityTarget != null)
			{
				// Parented to the target entity when there is one; the else branch needs
				// AbilityArea to be set.
				m_effectContinuousVfxInstance = EntityTarget.SpawnScaledCenterParentedVFX(EffectDataBase.OnEffectContinuousParticleSystem);
			}
			else
			{
				m_effectContinuousVfxInstance = GameplayVFXHelper.SpawnScaledParticleSystem(EffectDataBase.OnEffectContinuousParticleSystem, m_implementationData.m_applicationData.AbilityArea.transform, Vector3.one, true);
			}
		}

		private void TryPlayActivationVFX()
		{
			if (EffectDataBase.OnEffectActivationParticleSystem == null)
			{
				return;
			}

			if (m_implementationData.m_applicationData.IEntityEffectHandler != null)
			{
				if (m_implementationData.m_applicationData.IEntityEffectHandler.eEffectHandlerType != IEntityEffectHandler.EntityEffectHandlerType.Entity)
				{
					return;
				}
			}

			if (EntityTarget != null)
			{
				// The activation instance is not stored, so nothing stops it when the effect is
				// removed.
				EntityTarget.SpawnScaledCenterParentedVFX(EffectDataBase.OnEffectActivationParticleSystem);
			}
			else
			{
				GameplayVFXHelper.SpawnScaledParticleSystem(EffectDataBase.OnEffectActivationParticleSystem, m_implementationData.m_applicationData.AbilityArea.transform, Vector3.one, true);
			}
		}

		/// <summary>
		/// True for every timing other than exactly Continuous, because the != test alone covers
		/// OnStart, OnFinish, OnCancel and combined flags. For Continuous it is true unless a
		/// subclass makes bContinuousOnlyActivateOnTick return true, and then only EffectTick
		/// activates it.
		/// </summary>
		private bool bDoInstantActivation(EntityEffectDataEnums.EffectTiming _eTimingMatch)
		{
			return _eTimingMatch == EntityEffectDataEnums.EffectTiming.OnStart
				|| _eTimingMatch == EntityEffectDataEnums.EffectTiming.OnFinish
				|| _eTimingMatch == EntityEffectDataEnums.EffectTiming.OnCancel
				|| _eTimingMatch != EntityEffectDataEnums.EffectTiming.Continuous
				|| !bContinuousOnlyActivateOnTick();
		}

		protected virtual bool bContinuousOnlyActivateOnTick()
		{
			return false;
		}
		

		public void Update(float _fDeltaTime, float _fTimeSinceApplied)
		{
			OnUpdate(_fDeltaTime, _fTimeSinceApplied);
		}

		public void FixedUpdate(float _fFixedDeltaTime, float _fTimeSinceApplied)
		{
			OnFixedUpdate(_fFixedDeltaTime, _fTimeSinceApplied);
		}

		public bool bIsContinuous()
		{
			// Tests the applied timing, not the data, so an instance applied for OnStart is not
			// continuous even if the data also lists Continuous.
			return EnumHelper.bHasFlag((int)eTiming, (int)EntityEffectDataEnums.EffectTiming.Continuous);
		}

		/// <summary>
		/// Runs Activate with the tick interval, but only for continuous instances whose subclass
		/// kept m_bHandleTicks true.
		/// </summary>
		public void EffectTick(float _fTickRate)
		{
			if (!m_bHandleTicks || !bIsContinuous())
			{
				return;
			}

			Activate(_fTickRate);
		}
        
		public void RemoveFromTarget(EntityEffectRemovalData _effectGroupRemovalData)
		{
			// A second removal is logged and ignored.
			if (bDisposed)
			{
				Debug.Log("Tried to remove effect that was already disposed");
				return;
			}
			// Without this flag, Dispose below would return without doing anything.
			bReadyToDispose = true;

			// Deactivate runs first, while the bundle and the target can still be read.
			Deactivate(_effectGroupRemovalData);
			StopContinuousVfx();
			Dispose();
		}

		public void Dispose()
		{
			// Runs once, and only after bReadyToDispose is set; the flag is cleared so a later
			// call does nothing.
			if(bDisposed || !bReadyToDispose)
			{
				return;
			}
			bReadyToDispose = false;

			// An exception from subclass cleanup is logged, and the instance is still marked as
			// disposed below.
			try
			{
				DisposeInternal();

				EffectGroupOwnerInstance = null;
				m_implementationData.Dispose();
				m_implementationData = null;
				
				// Also stops the looping particles for callers that set bReadyToDispose and call
				// Dispose directly.
				StopContinuousVfx();
			}
			catch (Exception _ex)
			{
				Debug.LogError(_ex);
			}
			bDisposed = true;
		}

		private void StopContinuousVfx()
		{
			if (m_effectContinuousVfxInstance != null)
			{
				m_effectContinuousVfxInstance.Stop(true);
				m_effectContinuousVfxInstance = null;
			}
		}

		/// <summary>
		/// With the default true, this also calls the subclass hook that registers the instance
		/// with the group; passing false only sets the reference.
		/// </summary>
		public void SetEffectGroupOwner(EntityEffectGroup _effectGroup, bool _bRegisterInGroup = true)
		{
			EffectGroupOwnerInstance = _effectGroup;

			if (_bRegisterInGroup)
			{
				RegisterInEffectGroup(_effectGroup);
			}
		}

		protected abstract void RegisterInEffectGroup(EntityEffectGroup _effectGroup);

		protected virtual void OnBeforeApplyImplementation() { }
		/// <summary>
		/// Called with 0 for immediate activation and with a tick or frame interval otherwise;
		/// subclasses treat a positive value as a continuous call.
		/// </summary>
		protected abstract void Activate(float _fTickRate = 0);
		protected virtual void OnUpdate(float _fDeltaTime, float _fTimeSinceApplied) { }
		protected virtual void OnFixedUpdate(float _fFixedDeltaTime, float _fTimeSinceApplied) { }
		protected virtual void Deactivate(EntityEffectRemovalData _effectGroupRemovalData) { }
		protected virtual void DisposeInternal() { }
	}
}
