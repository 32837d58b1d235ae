/*
 * Pins an entity in place while the keyword is active. Apply registers the implementation as an
 * effect blocker for Movement and Physics effects. It then adds the asset's movement pattern as an
 * override with the value 10, freezes the rigidbody's X and Z position, and resets movement. When
 * a blocked effect is attempted, an EntityEffectsBlockedEvent carrying a message from the game
 * constants is raised through the singleton event manager. Remove undoes the blocker, the override
 * and the constraints, but does not reset movement.
 */
using ELLEDEX.AbilityEffects;

using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Entities.EntityMovement;
using ELLEDEX.Entities.Effects.EffectGroup;

using ELLEDEX.GameConstants;

using WelroRix.Singletons;
using WelroRix.Unity.EventManager;


namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "ImmobilizedKeyword", menuName = "Entities/Keywords/Immobilized")]
    public class ImmobilizedKeyword : KeywordBase
    {
        //==================================================================================================================================//

        [SerializeField]
        private EntityMovementPattern m_immobilizedMovementPattern;
        /// <summary>
        /// The pattern passed as the override. The same object is passed on remove.
        /// </summary>
        public EntityMovementPattern ImmobilizedMovementPattern { get { return m_immobilizedMovementPattern; } }

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new ImmobilizedKeywordImplementation(this, _implementationData);
        }
    }

    /// <summary>
    /// Blocks effect application involving movement and/or physics.
    /// </summary>
    public class ImmobilizedKeywordImplementation : KeywordImplementation<ImmobilizedKeyword>, IEffectBlocker
    {
        //==================================================================================================================================//

        public ImmobilizedKeywordImplementation(ImmobilizedKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        public bool bCanApplyEffect(EntityEffectDataEnums.EffectType _effectType)
        {
            // Returns false for Movement and Physics and true for every other type. For example,
            // Damage still gets through.
            if (_effectType == EntityEffectDataEnums.EffectType.Movement 
                || _effectType == EntityEffectDataEnums.EffectType.Physics) { return false; }
            return true;
        }
        /// <summary>
        /// Sub-types are not filtered.
        /// </summary>
        public bool bCanApplyEffectGroupSubType(EntityEffectGroup.EffectGroupSubType _eSubType) { return true; }

        public void OnPreventedEffect(IEntityEffectHandler _IEntityEffectHandler)
        {
            // The message text comes from the game constants' entity condition settings. The event
            // is raised with null as its second argument.
            EffectBlockMessageData effectBlockMessageData = new EffectBlockMessageData();
            effectBlockMessageData.m_strText = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConditionConstants.ImmobilizedKeywordBlockMessage;
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.TriggerEvent(new EntityEffectsBlockedEvent(_IEntityEffectHandler, null, effectBlockMessageData));
        }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Uses SubComponent directly, so this expects the entity to have an
            // EntityEffectHandler.
            _entityTarget.SubComponent<EntityEffectHandler>().AddEffectBlocker(this);

            // The value 10 is passed again on remove. HastenedKeyword passes 2 for its own
            // override.
            _entityTarget.AddMovementPatternOverride(Keyword.ImmobilizedMovementPattern, 10);

            // Y is not frozen, so only horizontal position is locked by this constraint.
            _entityTarget.AddRigidbodyConstraints(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ);

            // Called last, after the override and the constraints are in place.
            _entityTarget.ResetMovement();
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            _entityTarget.SubComponent<EntityEffectHandler>().RemoveEffectBlocker(this);
            _entityTarget.RemoveMovementPatternOverride(Keyword.ImmobilizedMovementPattern, 10);

            // The same X and Z flags are removed, which leaves Y and any other constraints as they
            // are.
            _entityTarget.RemoveRigidbodyConstraints(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ);
        }
    }
}
