/*
 * Contract between an ability state machine and the entity using the ability: it starts,
 * interrupts and finishes abilities, advances and resets a chain index per usage, stores a room
 * target position, and exposes owner, target, delta time and affiliation. The finished-ability
 * event uses the generic state machine's delegate closed over EntityAbilityHandler.
 */
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities.Projectiles;
using UnityEngine;

namespace ELLEDEX.AbilityStateMachine {
    public interface IAbilityHandler {
        void IActivateAbility(EntityAbilities.AbilityUsageData _abilityUsageData);
        void IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode _eFinishMode);
        void IOnAbilityFinished(EntityAbilities.AbilityUsageData _abilityUsageData, EntityAbilityHandler.FinishUsingAbilityMode _eFinishAbilityMode);
        void IIncrementAbilityChainIndex(EntityAbilities.AbilityUsageData _abilityUsageData);
        void IResetChainIndex(EntityAbilities.AbilityUsageData _abilityUsageData);

        Vector3 IGetRoomTargetPosition();
        void ISetRoomTargetPosition(Vector3 _v3TargetPosition);

        event GenericAbilityStateMachine<EntityAbilityHandler>.FinishedAbilityEvent OnFinishedAbility;

        Transform tGetAbilityTarget();
        /// <summary>
        /// The ref vector lets the implementation write back a direction for the case with no
        /// target.
        /// </summary>
        Transform tGetProjectileTarget(EntityAbilities.AbilityUsageData _abilityUsageData, ref Vector3 r_v3NoTargetDirection);
        Transform tGetProjectileReflectTarget();

        /// <summary>
        /// Original owner and owner are separate queries, so an implementation may return different
        /// entities.
        /// </summary>
        Entities.Entity GetOriginalOwner();
        Entities.Entity GetOwnerEntity();
        Entities.Entity GetTargetEntity();
        float fGetOwnerDeltaTime();
        Entities.EntityDataEnums.Affiliation eGetOwnerAffiliation(); 

        bool bInCastSequence { get; set; }

    }
}
