/*
 * Hands control of a target entity to the player controller that owns the keyword effect, and
 * gives control back when the keyword is removed. Application caches the owner's
 * PlayerEntityController and subscribes to data-sheet change events. If the target has
 * TransformKeyword, possession waits for that entity's first data-sheet change. ApplyPossession
 * records the target's previous controller, sets m_bPossessionApplied and can switch affiliation
 * to PlayerAlly; removal uses those values to restore the target. A data-sheet change after
 * possession interrupts the ability of the owner's original possessed entity instead.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// Applies and removes the Possessed keyword implementation.
    /// </summary>
    public class PossessedKeywordImplementation : KeywordImplementation<PossessedKeyword>
    {
        //Member Fields
        #region
        
        private PlayerEntityController m_ownerEntityController;
        /// <summary>
        /// Controller that held the target before possession; removal hands the target back to it
        /// unless the target is inanimate. It may be null if nothing controlled the target.
        /// </summary>
        private EntityController m_entityControllerCache;
        private Entity m_entityTarget;
        /// <summary>
        /// Only written when the keyword changes affiliation, so it is read only under that same
        /// condition.
        /// </summary>
        private EntityDataEnums.Affiliation m_affiliationCache;
        
        /// <summary>
        /// Set only inside ApplyPossession, so a target still waiting on a transform is not treated
        /// as possessed during removal.
        /// </summary>
        private bool m_bPossessionApplied = false;
        #endregion

        //Constructors
        #region
        
        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The Keyword's ScriptableObject.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public PossessedKeywordImplementation(PossessedKeyword _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData) { }
        #endregion
        

        //Keyword Application and Removal Methods
        #region

        /// <summary>
        /// Handles Keyword application logic.
        /// </summary>
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // A missing effect implementation, owner or player controller all leave this null, and
            // then neither application nor removal does anything.
            m_ownerEntityController = m_implementationData.m_keywordEffectImplementation?.EntityOwner?.PlayerEntityController;

            if (m_ownerEntityController == null)
                return;

            m_entityTarget = _entityTarget;
            // Registered before the transform check so a transforming target can still be
            // possessed once its data sheet changes.
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityRuntimeDataSheetChangedEvent>(OnRuntimeDataSheetChanges);
            
            //Cannot directly possess and entity that is being transformed. Listener will wait until transformed entity is ready.
            if (m_entityTarget.bHasKeyword<TransformKeyword>())
                return;
            
            ApplyPossession();
        }

        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            // A destroyed target, or an application that found no owner controller, skips every
            // restoration step below.
            if(_entityTarget.bDestroyed || m_ownerEntityController == null)
                return;
            
            // Releases the target from the owner before the cached controller takes it back.
            if (m_ownerEntityController.bOverridePossessingEntity)
                m_ownerEntityController.TryUnpossessEntity(EntityUnpossessReason.PossessSpell);
            
            _entityTarget.ResetAllInputs();

            if (m_entityControllerCache != null && !_entityTarget.bHasKeyword<InanimateKeyword>())
                m_entityControllerCache.PossessEntity(_entityTarget);

            // Reads DataSheetInstance here, matching where ApplyPossession added the pattern from.
            if (_entityTarget.DataSheetInstance.PlayerMovementPattern != null)
                _entityTarget.RemoveMovementPatternOverride(_entityTarget.DataSheetInstance.PlayerMovementPattern);
            
            if(_entityTarget.bTryGetSubComponent<EntityAIAgent>(out EntityAIAgent entityAIAgent))
                entityAIAgent.SetIsOverridePossessed(false);

            // Both conditions must hold, because without an applied possession m_affiliationCache
            // was never written.
            if (Keyword.bChangeAffiliation && m_bPossessionApplied)
                _entityTarget.SetEntityAffiliation(m_affiliationCache);
            
            UnityEventManager<EntityEvent>.Instance?.RemoveListener<EntityRuntimeDataSheetChangedEvent>(OnRuntimeDataSheetChanges);
        }
        
        private void OnRuntimeDataSheetChanges(EntityRuntimeDataSheetChangedEvent _event)
        {
            // The event fires for every entity, so changes on any other entity are ignored.
            if (_event.m_entitySender != m_entityTarget)
                return;

            // Once possessed, any further data-sheet change interrupts instead of possessing
            // again.
            if (m_bPossessionApplied)
            {
                InterruptPossessor();
                return;
            }
            
            ApplyPossession();
        }

        private void ApplyPossession()
        {
            m_bPossessionApplied = true;

            // Read before unpossessing, since TryUnpossessEntity detaches the target from this
            // controller.
            m_entityControllerCache = m_entityTarget.EntityController;
            m_entityControllerCache?.TryUnpossessEntity(EntityUnpossessReason.PossessSpell);
            
            m_ownerEntityController.OverridePossessEntity(m_entityTarget);
            
            if (m_entityTarget.DataSheetInstance.PlayerMovementPattern != null)
                m_entityTarget.AddMovementPatternOverride(m_entityTarget.DataSheetInstance.PlayerMovementPattern);
            
            if(m_entityTarget.bTryGetSubComponent<EntityAIAgent>(out EntityAIAgent entityAIAgent))
                entityAIAgent.SetIsOverridePossessed(true);
            
            if (Keyword.bChangeAffiliation)
            {
                // Captured before the switch to PlayerAlly so removal can put it back.
                m_affiliationCache = m_entityTarget.eGetAffiliation(false);
                m_entityTarget.SetEntityAffiliation(EntityDataEnums.Affiliation.PlayerAlly);
            }
        }

        private void InterruptPossessor()
        {
            // Without an ability handler on the owner's original entity there is nothing to
            // interrupt.
            if(!m_ownerEntityController.OriginalPossessedEntity.bTryGetSubComponent<EntityAbilityHandler>(out EntityAbilityHandler entityAbilityHandler))
                return;
            
            entityAbilityHandler.IInterruptAbility(EntityAbilityHandler.FinishUsingAbilityMode.InterruptedBySpecialEffect);
        }
        
        #endregion

        //Dispose
        #region

        public override void Dispose()
        {
            // Clears the cached controllers and the applied flag before the base class disposes.
            m_ownerEntityController = null;
            m_entityControllerCache = null;
            m_bPossessionApplied = false;
            base.Dispose();
        }
        #endregion
    }
}
