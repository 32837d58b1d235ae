/*
 * Base class for the components that make up an entity. It stores the owning Entity and offers
 * virtual hooks, most of them empty, for initialization, ticks, possession, spawn and recycle,
 * defeat, restore, destroy, data-sheet changes and pause, which subclasses override. The only
 * shared logic is sleep gating: a serialized flag mask names the sleep modes in which the
 * component may keep running, and OnSleepStateChanged switches Unity's enabled flag to match.
 */
using UnityEngine;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.Visuals;
using ELLEDEX.Keywords;

namespace ELLEDEX.Entities
{
    public class EntitySubComponent : MonoBehaviour, IEntitySubComponent
    {
        /// <summary>
        /// Bit mask of sleep modes in which this component may stay enabled; it is tested with
        /// bitwise AND.
        /// </summary>
        [SerializeField]
        private EntitySleepMode m_eAllowUpdatesDuringSleepMode;

        //Setting this for subcomponents like AnimationRigging to know which entity the subcomponent is attached to easily.
        protected Entity m_entity;
        public Entity Entity
        {
            get { return m_entity; }
        }

        public virtual void InitializeSubComponent()
        {

        }

        /// <summary>
        /// Stores the owner so that later hooks and subclasses can reach it through m_entity.
        /// </summary>
        public virtual void SetMainComponent(Entity _mainComponent)
        {
            m_entity = _mainComponent;
        }

        internal virtual void OnEntitySeedDataSet()
        {
            
        }
        
        public virtual void OnEntityInitialized()
        {
            
        }

        public virtual void OnAfterEntitySubComponentsInitialized()
        {

        }

        internal virtual void OnEnabled()
        {

        }

        internal virtual void OnDisabled()
        {

        }

        #region Internal Updates
        internal bool bCanUpdateSubComponentInSleepMode(EntitySleepMode _eSleepMode)
        {
            // An entity that is not asleep always lets its subcomponents update, whatever the mask
            // says.
            if (_eSleepMode == EntitySleepMode.NotAsleep)       return true;
            // Any bit shared between the sleep mode and the mask allows updates; a mask with no
            // bits set disables the component in every sleep mode.
            return (_eSleepMode & m_eAllowUpdatesDuringSleepMode) != 0;
        }

        internal virtual void OnUpdate(float _fDeltaTime)
        {

        }

        internal virtual void OnFixedUpdate(float _fFixedDeltaTime)
        {
            
        }

        internal void OnSleepStateChanged(EntitySleepMode _eSleepMode)
        {
            bool bNewEnabledState;
            bNewEnabledState = bCanUpdateSubComponentInSleepMode(_eSleepMode);

            // Acts only on a real change, so OnEnabledStateChanged is not called when the state is
            // already correct.
            if (enabled != bNewEnabledState)
            {
                enabled = bNewEnabledState;
                // Called after enabled has been set, so overrides see the new state.
                OnEnabledStateChanged(bNewEnabledState);
            }
        }

        internal virtual void OnEnabledStateChanged(bool _bEnabled)
        {

        }
        #endregion

        #region Possession
        public virtual void OnPossessEntity(EntityController _entityController)
        {
            
        }

        internal virtual void OnUnpossessEntity()
        {
            
        }
        #endregion

        #region Spawn Interface
        internal virtual void OnBeforeSpawn()//Invoked before entiy spawned
        {

        }

        internal virtual void OnBeforeRecycle()//Invoked before Entity recycled
        {

        }

        /// <summary>
        /// Check entity ToInitialState sub method for checks
        /// </summary>
        /// <returns></returns>
        internal virtual bool bValidateRecyclingState()
        {
            // The default allows recycling; subclasses return false to report a state that is not
            // valid for recycling.
            return true;
        }

        public virtual void OnEntityDefeated(EntityDestroyData _entityDestroyData) { }
        #endregion

        #region Entity Restoring
        public virtual void OnEntityRestored() { }
        #endregion

        #region Entity Destroy
        //Called before entity .Destroy event is triggered.
        public virtual void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData) { }
        #endregion

        #region DataSheet Changed Interface
        public virtual void OnBeforeRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, 
            EntityDataSheetInstance _oldDataSheetInstance, 
            bool _bRevertToOriginal) { }

        public virtual void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, 
            EntityDataSheetInstance _newDataSheetInstance, 
            EntityDataSheetInstance _oldDataSheetInstance, 
            bool _bRevertToOriginal) { }

        public virtual void OnAfterRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, 
            EntityDataSheetInstance _newDataSheetInstance, 
            EntityDataSheetInstance _oldDataSheetInstance, 
            bool _bRevertToOriginal) { }
        #endregion

        #region Pause
        public virtual void OnGamePaused(bool _bPaused) {

        }
        #endregion
    }
}
