/*
 * Contracts for objects that receive effects. IPhysicsEffectReceiver takes forces and torque on a
 * physics target transform. IEntityEffectHandler, for entities, microprops and interactables,
 * applies or queues effect groups, reports which effect types it handles and which blockers stop
 * them, raises events as blockers come and go, removes effect group instances and exposes anchors
 * for VFX and SFX.
 */
using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities.Effects {
    public interface IPhysicsEffectReceiver {
        Transform tPhysicsTargetTransform { get; }

        void ApplyRbMovementForce(Vector3 _v3LocalForce, ForceMode _eForceMode);
        void AddRbTorque(Vector3 _v3Torque, ForceMode _eForceMode);
    }

    public interface IEntityEffectHandler {
        enum EntityEffectHandlerType {
            Entity,
            Microprop,
            Interactable,
        }

        EntityEffectHandlerType eEffectHandlerType { get; }

        delegate void EffectBlockerChangedEvent(IEffectBlocker _IEffectBlocker);
        event EffectBlockerChangedEvent OnEffectBlockerAdded;
        event EffectBlockerChangedEvent OnEffectBlockerRemoved;

        void QueueDelayedEffectGroup(object _source, EffectGroupData _effectGroupData, EntityEffectHandler.DelayFunctionCall _callback);
        /// <summary>
        /// Only the effect group and owners are required; the defaults mean no area owner, not
        /// innate, not contact, zero duration override, no child groups, and Temporary unless
        /// duration override is switched on.
        /// </summary>
        EntityEffectGroup TryApplyEffectGroup(EntityEffectGroup _effectGroup, Entity _originalEntityOwner, Entity _entityOwner, AbilityAreaObject _abilityAreaOwner = null, bool _bIsInnate = false, bool _bIsContact = false, float _fDurationOverride = 0.0f, List<EntityEffectGroup> _liChildEffectGroups = null, bool _bOverrideDurationType = false, EntityEffectDataEnums.DurationType _eDurationType = EntityEffectDataEnums.DurationType.Temporary);
        bool bHandlesEffectType(EntityEffectDataEnums.EffectType _eEffectType);
        /// <summary>
        /// The out parameter reports the blocker responsible when the call returns true.
        /// </summary>
        bool bBlocksEffect(EntityEffectDataEnums.EffectType _eEffectType, EntityEffectGroup.EffectGroupSubType _eEffectGroupSubType, out IEffectBlocker _IBlockedBy);
        void RemoveEffectGroupInstance(EntityEffectGroup _effectGroupInstance, EntityEffectRemovalData _removalData);
        bool bAllowUpdateTimeSinceApplied(EntityEffectGroup _effectGroup);

        Transform tGetEffectGroupSfxTarget();

        Transform tGetTransform();
        Transform tGetUseAbilityVfxAnchor();
        Transform tGetVisualCenterAnchor();
    }
}
