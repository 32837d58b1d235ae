/*
 * Keeps the set of ability effects that are active on one entity, with one implementation per
 * effect definition. DoApplyEffect either refreshes an implementation that is already active or
 * creates, registers and applies a new one. A list keeps the update order and a dictionary keyed
 * by the effect definition answers lookups, and the two are changed together. The removal helpers
 * walk the list backwards and call RemoveFromTarget on matching entries. The index-based remover
 * drops an entry from both collections only when it reports bCanRemoveEffect, and the keyword and
 * damage handlers add filtered removals on top.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities.SubComponents;
using static ELLEDEX.Entities.SubComponents.Damage;
using ELLEDEX.Keywords;
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX.GameConstants;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// A non-generic base, so callers can update and clear effect sets of different effect types
    /// through one reference.
    /// </summary>
    public abstract class EntityEffectsBase
    {
        public abstract void UpdateEffects(float _fDeltaTime);
        public abstract void RemoveInnateEffects();
        public abstract void RemoveAllEffects(EffectRemovalData _effectRemovalData);
        public abstract void RemoveExpiredEffects(EffectRemovalData _effectRemovalData);
    }

    public class EntityEffects<TEffectBase, TEffectImplementation> : EntityEffectsBase
    where TEffectBase : GenericAbilityEffectBase<TEffectImplementation>
    where TEffectImplementation : AbilityEffectImplementation<TEffectBase>
    {


        protected EffectConstants m_effectConstants;
        /// <summary>
        /// Mirrors m_liActiveEffectImplementations, keyed by effect definition, so each definition
        /// maps to a single active implementation.
        /// </summary>
        protected Dictionary<TEffectBase, TEffectImplementation> m_dictEffectImplementationLookup;
        protected List<TEffectImplementation> m_liActiveEffectImplementations;
        EntityEffectHandler.InternalEffectsChangedEvent m_effectsChangedCallback;

        public EntityEffects(EffectConstants _effectConstants, EntityEffectHandler.InternalEffectsChangedEvent _effectsChangedCallback)
        {
            m_effectConstants = _effectConstants;
            m_liActiveEffectImplementations = new List<TEffectImplementation>();
            m_dictEffectImplementationLookup = new Dictionary<TEffectBase, TEffectImplementation>();
            m_effectsChangedCallback = _effectsChangedCallback;
        }

        public override void UpdateEffects(float _fDeltaTime)
        {
            // Count is read again on every step, so if an update adds an entry, that entry is also
            // updated in the same pass.
            for (int i = 0; i < m_liActiveEffectImplementations.Count; i++)
            {
                m_liActiveEffectImplementations[i].Update(_fDeltaTime);
            }
        }

        public bool bIsEffectActive(TEffectBase _effectBase)
        {
            return m_dictEffectImplementationLookup.ContainsKey(_effectBase);
        }

        bool bIsEffectActive(TEffectBase _effectBase, out TEffectImplementation o_effectImplementation)
        {
            return m_dictEffectImplementationLookup.TryGetValue(_effectBase, out o_effectImplementation);
        }

        /// <summary>
        /// Returns whether any effect is active, optionally ignoring exploit effects.
        /// </summary>
        public bool bAnyEffectActive(bool _bIgnoreExploitEffects)
        {
            if (m_liActiveEffectImplementations.Count == 0)
                return false;

            if (!_bIgnoreExploitEffects)
                return true;

            // Example: with two active effects that are both exploit effects, ignoring exploit
            // effects returns false; a single non-exploit effect makes it true.
            return m_liActiveEffectImplementations.Exists(e => !e.AbilityEffectBase.bIsExploitEffect);
        }

        public TEffectImplementation DoApplyEffect(TEffectBase _abilityEffect, Entity _entityOwner, Entity _entityTarget, bool _bIsInnate,
            AbilityAreaObject _abilityAreaOwner)
        {
            if (_abilityEffect != null)
            {
                TEffectImplementation effectImplementation;
                // Applying an effect that is already active does not stack. The existing
                // implementation is told about the new owner and returned, which also keeps the
                // dictionary Add below from meeting a duplicate key.
                if (bIsEffectActive(_abilityEffect, out effectImplementation))
                {
                    effectImplementation.OnAppliedWhileActive(_entityOwner);
                    return effectImplementation;
                }

                effectImplementation = _abilityEffect.CreateGenericInstance(new AbilityEffectImplementationData(
                    _entityOwner, _entityTarget, m_effectConstants, _bIsInnate, _abilityAreaOwner));
                // OnBeforeApply runs before registration. The applied event is triggered after
                // registration but before ApplyToTarget, so bIsEffectActive already reports true
                // when the event is raised and when ApplyToTarget runs.
                effectImplementation.OnBeforeApply();
                AddEffectImplementation(_abilityEffect, effectImplementation);

                MonoBehaviourSingleton<UnityEventManager<AbilityEffectEvent>>.Instance.TriggerEvent(
                    new AbilityEffectAppliedEvent(effectImplementation));

                effectImplementation.ApplyToTarget();
                return effectImplementation;
            }

            // A null definition applies nothing and yields the default value instead of an
            // implementation.
            return default(TEffectImplementation);
        }

        void AddEffectImplementation(TEffectBase _effectBase, TEffectImplementation _effectImplementation)
        {
            m_liActiveEffectImplementations.Add(_effectImplementation);
            m_dictEffectImplementationLookup.Add(_effectBase, _effectImplementation);
        }

        /// <summary>
        /// Returns whether the effect was deemed removable and removed.
        /// </summary>
        public bool bTryRemoveEffectImplementation(TEffectImplementation _effectImplementation)
        {
            return bRemoveEffectImplementation(_effectImplementation);
        }

        public override void RemoveInnateEffects()
        {
            // Walks from the end so that, if RemoveFromTarget takes the entry out of the list,
            // indices still to be visited do not shift. Innate effects are removed with null
            // removal data.
            for (int i = m_liActiveEffectImplementations.Count - 1; i >= 0; i--)
            {
                if (m_liActiveEffectImplementations[i].bIsInnate)
                {
                    m_liActiveEffectImplementations[i].RemoveFromTarget(null);
                }
            }
        }

        public override void RemoveAllEffects(EffectRemovalData _effectRemovalData)
        {
            // The extra upper-bound check stops the loop from indexing past the end if one
            // RemoveFromTarget call shrinks the list by more than one entry.
            for (int i = m_liActiveEffectImplementations.Count - 1; i >= 0 && i < m_liActiveEffectImplementations.Count; i--)
            {
                m_liActiveEffectImplementations[i].RemoveFromTarget(_effectRemovalData);
            }
        }

        public override void RemoveExpiredEffects(EffectRemovalData _effectRemovalData)
        {
            for (int i = m_liActiveEffectImplementations.Count - 1; i >= 0; i--)
            {
                // Only entries whose bShouldExpire is true are handed to RemoveFromTarget; the
                // others stay in place.
                if (m_liActiveEffectImplementations[i].bShouldExpire())
                {
                    m_liActiveEffectImplementations[i].RemoveFromTarget(_effectRemovalData);
                }
            }
        }

        bool bRemoveEffectImplementation(TEffectImplementation _effectImplementation)
        {
            // IndexOf searches the list, so an implementation that was never added, or was already
            // removed, gives -1 and false without touching either collection.
            int iEffectIndex = m_liActiveEffectImplementations.IndexOf(_effectImplementation);
            return iEffectIndex >= 0 && bRemoveEffectImplementation(iEffectIndex);
        }

        bool bRemoveEffectImplementation(int _iEffectIndex)
        {
            if (_iEffectIndex >= 0 && m_liActiveEffectImplementations.Count > _iEffectIndex)
            {
                TEffectImplementation effectImplementation = m_liActiveEffectImplementations[_iEffectIndex];
                // An entry that refuses removal through bCanRemoveEffect stays in both
                // collections, and the call returns false.
                if (effectImplementation != null && effectImplementation.bCanRemoveEffect())
                {
                    m_liActiveEffectImplementations.RemoveAt(_iEffectIndex);
                    // The dictionary key comes from the implementation's AbilityEffect, so the
                    // lookup stays in step only while that is the same object the entry was added
                    // under.
                    m_dictEffectImplementationLookup.Remove(effectImplementation.AbilityEffect);
                    return true;
                }
            }

            return false;
        }
    }

    public class KeywordEffectHandler : EntityEffects<KeywordEffect, KeywordEffectImplementation>
    {
        public KeywordEffectHandler(EffectConstants _effectConstants, EntityEffectHandler.InternalEffectsChangedEvent _effectsChangedCallback)
            : base(_effectConstants, _effectsChangedCallback) { }

        /// <summary>
        /// Walks active keyword effects backwards. Each one whose definition applies the given
        /// keyword is asked to remove itself with the supplied removal data.
        /// </summary>
        public void TryRemoveKeywordEffectsWithKeyword<T>(T _keywordBase, EffectRemovalData _effectRemovalData) where T : KeywordBase
        {
            for (int i = m_liActiveEffectImplementations.Count - 1; i >= 0; i--)
            {
                if (m_liActiveEffectImplementations[i].AbilityEffect.bAppliesKeyword<T>(_keywordBase))
                {
                    m_liActiveEffectImplementations[i].RemoveFromTarget(_effectRemovalData);
                }
            }
        }

        public void TryRemoveKeywordEffectsWithKeywords<TKeyword>(IList<TKeyword> _liKeywords, EffectRemovalData _effectRemovalData)
        where TKeyword : KeywordBase
        {
            // Same as the single-keyword version, but matches effects that apply any keyword in
            // the list.
            for (int i = m_liActiveEffectImplementations.Count - 1; i >= 0; i--)
            {
                if (m_liActiveEffectImplementations[i].AbilityEffect.bAppliesAnyKeywordOfList(_liKeywords))
                {
                    m_liActiveEffectImplementations[i].RemoveFromTarget(_effectRemovalData);
                }
            }
        }
    }

    public class DamageEffectHandler : EntityEffects<DamageEffect, DamageEffectImplementation>
    {
        public DamageEffectHandler(EffectConstants _effectConstants, EntityEffectHandler.InternalEffectsChangedEvent _effectsChangedCallback)
            : base(_effectConstants, _effectsChangedCallback) { }

        public void RemoveDamageEffectsOfType(DamageType _eDamageType, EffectRemovalData _effectRemovalData)
        {
            // Every active damage effect whose definition has the given damage type is asked to
            // remove itself, walking backwards as in the base removals.
            for (int i = m_liActiveEffectImplementations.Count - 1; i >= 0; i--)
            {
                if (m_liActiveEffectImplementations[i].AbilityEffect.eDamageType == _eDamageType)
                {
                    m_liActiveEffectImplementations[i].RemoveFromTarget(_effectRemovalData);
                }
            }
        }
    }
}
