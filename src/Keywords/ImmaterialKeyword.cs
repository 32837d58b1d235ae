/*
 * Makes an entity immaterial while the keyword is active. The implementation acts as an effect
 * blocker that rejects Physics effects, sets the entity's immaterial flag, and gives its visuals
 * an override material. InvisibleKeyword takes precedence over the material: the material is set
 * only when the entity is not invisible. A keyword-change subscription puts the material back when
 * Invisible is removed while this keyword is still active. Remove undoes the blocker, the flag and
 * the subscription, and clears the material only if the entity is not invisible.
 */
using ELLEDEX.AbilityEffects;

using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.GameConstants;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "ImmaterialKeyword", menuName = "Entities/Keywords/Immaterial")]
    public class ImmaterialKeyword : KeywordBase
    {
        [SerializeField]
        private EntityConstants m_entityConstants;

        /// <summary>
        /// The material put on the entity's visuals while it is immaterial.
        /// </summary>
        [SerializeField]
        private Material m_overrideMaterial;
        internal Material OverrideMaterial { get { return m_overrideMaterial; } }
        public EntityConstants EntityConstants { get { return m_entityConstants; } }

        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new ImmaterialKeywordImplementation(this, _implementationData);
        }
    }

    public class ImmaterialKeywordImplementation : KeywordImplementation<ImmaterialKeyword>, IEffectBlocker
    {
        /// <summary>
        /// Cached on apply because the keyword-change handler is given only the changed keyword and
        /// the applied flag, not the entity.
        /// </summary>
        private Entity m_entityTarget;

        //==================================================================================================================================//

        public ImmaterialKeywordImplementation(ImmaterialKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        public bool bCanApplyEffect(EntityEffectDataEnums.EffectType _effectType)
        {
            // Every effect type except Physics is allowed. For example, Physics returns false and
            // Damage returns true.
            return _effectType != EntityEffectDataEnums.EffectType.Physics;
        }

        public bool bCanApplyEffectGroupSubType(EntityEffectGroup.EffectGroupSubType _eSubType)
        {
            // Sub-types are never blocked by this keyword.
            return true;
        }

        /// <summary>
        /// Prevented effects are dropped without a message.
        /// </summary>
        public void OnPreventedEffect(IEntityEffectHandler _IEntityEffectHandler)
        {
        }

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            m_entityTarget = _entityTarget;
            // The blocker is registered only when the entity has an EntityEffectHandler. Remove
            // uses the same lookup.
            if (_entityTarget.bTryGetSubComponent(out EntityEffectHandler entityEffectHandler)) { entityEffectHandler.AddEffectBlocker(this); }

            _entityTarget.SetImmaterial(true);

            // Subscribed after the target is cached, so the handler always has an entity to work
            // with. Remove takes it off with -=.
            _entityTarget.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged += OnTargetKeywordsChanged;

            // An invisible entity keeps its visuals untouched. The material is applied later by
            // the handler if Invisible is removed.
            if (!_entityTarget.bHasKeyword<InvisibleKeyword>())
            {
                _entityTarget.SubComponent<EntityVisualComponent>().SetOverrideMaterial(Keyword.OverrideMaterial);
            }
        }

        private void OnTargetKeywordsChanged(KeywordImplementationBase _keywordChanged, bool _bApplied)
        {
            // Only the removal of InvisibleKeyword matters here. When Invisible is applied, or
            // when other keywords change, nothing happens.
            if(_keywordChanged.KeywordBase is InvisibleKeyword && !_bApplied)
            {
                m_entityTarget.SubComponent<EntityVisualComponent>().SetOverrideMaterial(Keyword.OverrideMaterial);
            }
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            if (_entityTarget.bTryGetSubComponent(out EntityEffectHandler entityEffectHandler)) { entityEffectHandler.RemoveEffectBlocker(this); }

            _entityTarget.SetImmaterial(false);

            _entityTarget.SubComponent<EntityKeywordHandler>().OnActiveKeywordsChanged -= OnTargetKeywordsChanged;

            // When the entity is invisible, the material is left alone.
            if (!_entityTarget.bHasKeyword<InvisibleKeyword>())
            {
                _entityTarget.SubComponent<EntityVisualComponent>().ClearOverrideMaterial();
            }
        }
    }
}
