/*
 * Holds what a global ability cast needs. The serialized fields set the ability, who owns it,
 * where it targets and whether it is limited to one cast per frame. Owner, target entity and
 * target transform are set at runtime through setters, and internal implementation data is filled
 * by AssignImplementationDataInfo. The copy constructor duplicates all of this under a fresh id,
 * and Dispose clears only the runtime references.
 */
using ELLEDEX.AbilityArea;
using ELLEDEX.Entities;
using System;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.GlobalAbilities
{
    /// <summary>
    /// Holds data necessary for casting a global ability for the intended purpose.
    /// </summary>
    [Serializable]
    public class GlobalAbilityRegistrationData
    {
        /// <summary>
        /// Selects which side of an effect is treated as the ability's owner.
        /// </summary>
        public enum GlobalAbilityOwner
        {
            EffectOwner,
            AffectedEntity,
        }

        /// <summary>
        /// Selects where the cast is aimed: either entity, or the centre of the ability area.
        /// </summary>
        public enum GlobalAbilityTargetLocation
        {
            AffectedEntity,
            EffectOwner,
            AbilityAreaCenter
        }

        [SerializeField]
        private IAbilityGetter m_ability;
        [SerializeField]
        private GlobalAbilityOwner m_eAbilityOwner;
        [SerializeField]
        private GlobalAbilityTargetLocation m_eTargetLocation;
        /// <summary>
        /// GlobalAbilityManager rejects a second registration of the same ability within one frame
        /// when this is set.
        /// </summary>
        [Tooltip("Limits the casting of this Ability to 1 per frame.")]
        [SerializeField]
        private bool m_bSingleCast;


        public IAbilityGetter Ability { get { return m_ability; } } 
        public GlobalAbilityOwner eAbilityOwner { get { return m_eAbilityOwner; } }
        public GlobalAbilityTargetLocation eTargetLocation { get { return m_eTargetLocation; } }
        public IAbilityGetter iOriginalAbility { get; set; }
        public bool bSingleCast { get { return m_bSingleCast; } }
        public Transform tTargetTransform { get; private set; }
        public Entity EntityTarget { get; private set; }
        public Entity EntityOwner { get; private set; }
        /// <summary>
        /// Valid only when the implementation owner and the target transform are both set;
        /// EntityOwner alone does not count.
        /// </summary>
        public bool bIsValid { get { return ImplementationDataEntityOwner != null && tTargetTransform != null; } }

        // Used for debugging only
        private readonly int m_iID;

        internal Entity ImplementationDataEntityOwner { get; private set; }
        internal Entity ImplementationDataEntityTarget { get; private set; }
        internal AbilityAreaObject ImplementationDataAbilityAreaCache { get; private set; }

        /// <summary>
        /// Static counter shared by all instances; each constructor takes the next value.
        /// </summary>
        private static int s_iRegistrationDataCounter = 0;

        public GlobalAbilityRegistrationData() 
        {
            // IDs run 0, 1, 2 and so on in construction order and are used only by ToString.
            m_iID = s_iRegistrationDataCounter++;
        }

        public GlobalAbilityRegistrationData(GlobalAbilityRegistrationData _original)
        {
            // A copy gets a new id rather than the original's. The entities, transform and area
            // are shared references, not duplicates.
            m_iID = s_iRegistrationDataCounter++;

            iOriginalAbility = _original.iOriginalAbility;
            m_ability = _original.m_ability;
            m_eAbilityOwner = _original.m_eAbilityOwner;
            m_eTargetLocation = _original.m_eTargetLocation;
            m_bSingleCast = _original.m_bSingleCast;
            EntityOwner = _original.EntityOwner;
            EntityTarget = _original.EntityTarget;
            tTargetTransform = _original.tTargetTransform;

            ImplementationDataEntityOwner = _original.ImplementationDataEntityOwner;
            ImplementationDataEntityTarget = _original.ImplementationDataEntityTarget;
            ImplementationDataAbilityAreaCache = _original.ImplementationDataAbilityAreaCache;
        }

        public void SetTargetTransform(Transform _tTargetTransform)
        {
            tTargetTransform = _tTargetTransform;
        }

        public void SetOwnerEntity(Entity _ownerEntity)
        {
            EntityOwner = _ownerEntity;
        }

        public void SetTargetEntity(Entity _targetEntity = null)
        {
            EntityTarget = _targetEntity;
        }

        internal void AssignImplementationDataInfo(Entity _entityTarget, Entity _entityOwner, AbilityAreaObject _abilityArea)
        {
            ImplementationDataEntityTarget = _entityTarget;
            ImplementationDataEntityOwner = _entityOwner;
            ImplementationDataAbilityAreaCache = _abilityArea;
        }

        /// <summary>
        /// Clears only runtime references. The serialized ability, owner and target enums and the
        /// single-cast flag stay, so the instance can be filled again.
        /// </summary>
        internal void Dispose()
        {
            ImplementationDataEntityTarget = null;
            ImplementationDataEntityOwner = null;
            ImplementationDataAbilityAreaCache = null;
            iOriginalAbility = null;
            EntityOwner = null;
            EntityTarget = null;
            tTargetTransform = null;
        }

        public override string ToString()
        {
            // The name carries only the instance id, for example GlobalAbilityRegistrationData_3.
            return string.Format("GlobalAbilityRegistrationData_{0}", m_iID);
        }
    }
}
