/*
 * Forces an entity to Tiny size while the keyword is active and restores a remembered size on
 * removal. Application stores the original size in m_eOriginalSize, shrinks the entity and
 * subscribes to data-sheet change events. Each later data-sheet change on the target replaces the
 * stored size with the new sheet's size and forces the new instance back to Tiny. Removal then
 * restores the latest stored size. Removal unsubscribes, restores that size and adds the Enlarged
 * step back if that keyword is present.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    /// <summary>
    /// A scriptable object defining a Shrunk keyword.
    /// </summary>
    [CreateAssetMenu(fileName = "ShrunkKeyword", menuName = "Entities/Keywords/Shrunk")]
    public class ShrunkKeyword : KeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData) 
        {
            // A new implementation is created for each application, so each one keeps its own
            // stored size.
            return new ShrunkKeywordImplementation(this, _implementationData);
        }
    }

    /// <summary>
    /// Applies and removes the Shrunk keyword implementation.
    /// </summary>
    public class ShrunkKeywordImplementation : KeywordImplementation<ShrunkKeyword>
    {
        //Const Fields
        #region
        private const EntityDataEnums.Size c_eTargetSize = EntityDataEnums.Size.Tiny;
        #endregion
        
        //Member Fields
        #region
        private EntityDataEnums.Size m_eOriginalSize;
        #endregion
        
        //Constructors
        #region
        
        /// <summary>
        /// Inheritance constructor. Sets the keyword and implementation data containers.
        /// </summary>
        /// <param name="_keywordBase">The keyword data container.</param>
        /// <param name="_implementationData">The implementation data.</param>
        public ShrunkKeywordImplementation(ShrunkKeyword _keywordBase, KeywordImplementationData _implementationData) 
            : base(_keywordBase, _implementationData) { }
        #endregion
        
        //Keyword Application and Removal
        #region
        
        /// <summary>
        /// Handles Keyword application logic.
        /// </summary>
        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter) 
        {
            // With Enlarged present, the sheet size is one enum step above the base, so one step
            // is subtracted. A base size N that was enlarged to N+1 stores N, and removal adds the
            // step back later.
            m_eOriginalSize = _entityTarget.bHasKeyword<EnlargedKeyword>() 
                ? _entityTarget.DataSheetInstance.eSize - 1
                : _entityTarget.DataSheetInstance.eSize;
            
            // Removal calls fSetSize with the same two kinds of value swapped, moving from Tiny
            // back to the stored size.
            _entityTarget.fSetSize(EntityDataEnums.Size.Tiny, _entityTarget.DataSheetInstance.eSize);
            // The handler filters on the target, because this event is raised for every entity.
            UnityEventManager<EntityEvent>.Instance.AddListener<EntityRuntimeDataSheetChangedEvent>(OnEntityDataSheetChanged);
        }
        
        /// <summary>
        /// Handles Keyword removal logic.
        /// </summary>
        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData) 
        {
            // Unsubscribed before the restore so later sheet changes no longer force Tiny.
            UnityEventManager<EntityEvent>.Instance.RemoveListener<EntityRuntimeDataSheetChangedEvent>(OnEntityDataSheetChanged);
            _entityTarget.fSetSize(m_eOriginalSize, EntityDataEnums.Size.Tiny);
            
            _entityTarget.SubComponent<EntitySizeComponent>();
            
            // The stored size left out the Enlarged step, so it is applied again here.
            if(_entityTarget.bHasKeyword<EnlargedKeyword>())
                _entityTarget.fIncreaseSize();
        }

        private void OnEntityDataSheetChanged(EntityRuntimeDataSheetChangedEvent _event)
        {
            if (_event.m_entitySender != m_implementationData.m_entityTarget)
                return;
            
            // Size comes from the new sheet asset, because the new instance is forced to Tiny on
            // the next line.
            m_eOriginalSize = _event.m_newDataSheet.eSize;
            _event.m_newDataSheetInstance.SetSize(EntityDataEnums.Size.Tiny);
            // Rescales against the new sheet now that its instance reports Tiny.
            m_implementationData.m_entityTarget.SubComponent<EntitySizeComponent>().ScaleAfterDataSheetChanged(_event.m_newDataSheet);
        }
        #endregion
    }
}
