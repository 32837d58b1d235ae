/*
 * Scales an entity up while the keyword is active and keeps that scale correct when the entity's
 * runtime data sheet is replaced. ShrunkKeyword takes precedence: if it is present, neither apply,
 * remove nor the event handler changes the size. Apply grows the entity and subscribes to the
 * global EntityRuntimeDataSheetChangedEvent through the singleton event manager. Remove shrinks it
 * back and unsubscribes. The event reaches every listener for every entity, so the handler first
 * filters down to its own target.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;

using WelroRix.Singletons;
using WelroRix.Unity.EventManager;


namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "EnlargedKeyword", menuName = "Entities/Keywords/Enlarged")]
    public class EnlargedKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new EnlargedKeywordImplementation(this, _implementationData);
        }
    }

    public class EnlargedKeywordImplementation : KeywordImplementation<EnlargedKeyword>
    {        
        //==================================================================================================================================//

        public EnlargedKeywordImplementation(EnlargedKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // Remove runs the same ShrunkKeyword check before fDecreaseSize, so the size calls
            // stay paired only while the entity's ShrunkKeyword state is the same at both times.
            if(!_entityTarget.bHasKeyword<ShrunkKeyword>()) { _entityTarget.fIncreaseSize(); }

            // A listener is added on each apply. The matching RemoveListener in remove keeps a
            // removed implementation from reacting to later data sheet changes.
            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.AddListener<EntityRuntimeDataSheetChangedEvent>(OnEntityDataSheetChanged);
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            if(!_entityTarget.bHasKeyword<ShrunkKeyword>()) { _entityTarget.fDecreaseSize(); }

            MonoBehaviourSingleton<UnityEventManager<EntityEvent>>.Instance.RemoveListener<EntityRuntimeDataSheetChangedEvent>(OnEntityDataSheetChanged);
        }

        private void OnEntityDataSheetChanged(EntityRuntimeDataSheetChangedEvent _event)
        {
            // The event is raised for data sheet changes on any entity, so only changes to this
            // implementation's own target, taken from the base class's implementation data, are
            // handled.
            if(_event.m_entitySender != m_implementationData.m_entityTarget) { return; }
            if(_event.m_entitySender.bHasKeyword<ShrunkKeyword>()) { return; }

            EntitySizeComponent entitySizeComponent = _event.m_entitySender.SubComponent<EntitySizeComponent>();
            // If the new sheet instance asks for a larger size, the entity is rescaled for the new
            // sheet and its eSize. Otherwise any existing scaling is reset, and an unscaled entity
            // is left as is.
            if(_event.m_newDataSheetInstance.bIncreaseSize())
            {
                entitySizeComponent.ScaleAfterDataSheetChanged(_event.m_newDataSheet, _event.m_newDataSheetInstance.eSize);
            }
            else
            {
                if (entitySizeComponent.bIsScaled) { entitySizeComponent.ResetScaling(); }
            }
        }
    }
}
