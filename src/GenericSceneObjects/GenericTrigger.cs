/*
 * Tracks which colliding objects are inside a trigger volume and raises OnTriggerStateChanged when
 * the trigger becomes active or inactive. Entering adds an object to a set; optionally, only
 * entities that pass the configured check are added. Exiting removes the object. The active state
 * is derived from the size of the set, and for player entities it can require as many objects as
 * the game's total player count. EnableTrigger toggles the collider through a layer-based helper,
 * passing the layer cached in Awake or on the first call.
 */
using System.Collections.Generic;
using WelroRix.Unity.Extensions;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameState;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

namespace ELLEDEX.GenericSceneObjects
{
    public class GenericTrigger : MonoBehaviour
    {
        private enum EntityCheckType
        {
            Entity,
            CoreEntities,
            StaticEntities,
            PlayerEntities
        }

        #region Editor Backing Fields

        /// <summary>
        /// When false, any collider counts and the entity check type is not applied on entry.
        /// </summary>
        [SerializeField] private bool m_bOnlyEntities = false;
        [SerializeField] private EntityCheckType m_eEntityCheckType = EntityCheckType.Entity;
        /// <summary>
        /// Only the PlayerEntities check type reads this flag.
        /// </summary>
        [Tooltip("Only relevant for Coop Mode. If true, requires both Players to enter the Trigger, otherwise one is enough.")]
        [SerializeField] private bool m_bRequiresAllPlayers = true;

        #endregion

        #region Public

        public delegate void TriggerActiveStateChangedEvent(bool _bTriggerActive, GameObject _goChangedBy);

        public event TriggerActiveStateChangedEvent OnTriggerStateChanged;

        /// <summary>
        /// True only when entity filtering is on and the filter is set to player entities.
        /// </summary>
        public bool bOnlyPlayerEntities => m_bOnlyEntities && m_eEntityCheckType == EntityCheckType.PlayerEntities;
        public bool bTriggerActive { get; private set;}

        #endregion

        #region Private

        private bool m_bCachedDefaultLayer;
        /// <summary>
        /// Layer the object had before any EnableTrigger call. It is passed by reference to the
        /// collider helper.
        /// </summary>
        private int m_iDefaultLayer;

        /// <summary>
        /// Keyed by the collider's GameObject, so two colliders on one object count once, and the
        /// first of them to exit removes it.
        /// </summary>
        private readonly HashSet<GameObject> m_hashValidObjectsInTrigger = new HashSet<GameObject>();

        #endregion


        #region Monobehaviour Lifecycle

        private void Awake()
        {
            if (!m_bCachedDefaultLayer)
            {
                CacheDefaultLayer();
            }
        }

        private void OnDestroy()
        {
            // Drops all subscribers so the destroyed trigger keeps no references to them.
            OnTriggerStateChanged = null;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!m_bOnlyEntities || bIsColliderValidEntity(other))
            {
                m_hashValidObjectsInTrigger.Add(other.gameObject);

                // Raises the event only on the change from inactive to active, naming the entering
                // object as the cause.
                if (!bTriggerActive && bShouldBeActive())
                {
                    SetTriggerActiveState(true, other.gameObject);
                }
            }
        }
        
        private void OnTriggerExit(Collider other)
        {
            // An object that was never accepted makes Remove return false, and nothing changes.
            bool bRemovedSuccessfully = m_hashValidObjectsInTrigger.Remove(other.gameObject);
            

            // Unlike entry, the current state is not checked here. A removal while the count was
            // already below the threshold still raises the event with false.
            if (bRemovedSuccessfully && !bShouldBeActive())
            {
                SetTriggerActiveState(false, other.gameObject);
            }
        }
        #endregion

        #region Private Methods
        
        private void SetTriggerActiveState(bool _bActive, GameObject _goChangedBy)
        {
            bTriggerActive = _bActive;
            OnTriggerStateChanged?.Invoke(bTriggerActive, _goChangedBy);
        }
        
        bool bIsColliderValidEntity(Collider _collider)
        {
            if (_collider.TryGetComponent(out EntityCollisionHandler entityCollisionHandler))
            {
                return bIsEntityValid(entityCollisionHandler.Entity);
            }
            return false;
        }

        bool bIsEntityValid(Entity _entity)
        {
            bool _bIsEntityValid;
            switch (m_eEntityCheckType)
            {
                // Here any collider with an EntityCollisionHandler whose Entity is set passes.
                case EntityCheckType.Entity :
                    _bIsEntityValid = _entity != null;
                    break;
                case EntityCheckType.CoreEntities :
                    _bIsEntityValid = !_entity.DataSheetInstance.bIsStaticEntity;
                    break;
                case EntityCheckType.StaticEntities :
                    _bIsEntityValid = _entity.DataSheetInstance.bIsStaticEntity;
                    break;
                case EntityCheckType.PlayerEntities :
                    // A non-negative player ID marks a player entity.
                    _bIsEntityValid = _entity.iPlayerId >= 0;
                    break;
                default:
                    _bIsEntityValid = false;
                    break;
            }

            return _bIsEntityValid;
        }

        bool bShouldBeActive()
        {
            bool _bShouldBeActive;
            if (m_eEntityCheckType == EntityCheckType.PlayerEntities)
            {
                // The player rule applies whenever the check type is PlayerEntities, even when
                // entity filtering is off. Example: with two players in total and all players
                // required, one player inside gives 1 >= 2, which is false; both inside gives
                // true. When not all players are required, one is enough.
                _bShouldBeActive = m_bRequiresAllPlayers ? m_hashValidObjectsInTrigger.Count >= GameStateManager.iTotalPlayerCount : m_hashValidObjectsInTrigger.Count >= 1;
            }
            else
            {
                _bShouldBeActive = m_hashValidObjectsInTrigger.Count > 0;
            }
            
            return _bShouldBeActive;
        }
        #endregion

        #region Public Methods

        public void EnableTrigger(bool _bEnable)
        {
            if (!m_bCachedDefaultLayer)
            {
                CacheDefaultLayer();
            }
            
            // Caching first gives the helper the object's own layer, even when this is called
            // before Awake.
            gameObject.CustomEnableCollider(_bEnable, ref m_iDefaultLayer);
        }

        

        public void LogValidObjects()
        {
            // Debug aid that logs the name of each object currently counted inside.
            m_hashValidObjectsInTrigger.ForEach(e =>
            {
                Debug.Log(e.name);
            });
        }

        #endregion


        void CacheDefaultLayer()
        {
            m_iDefaultLayer = gameObject.layer;
            m_bCachedDefaultLayer = true;
        }
    }
}
