/*
 * A singleton that tracks registered line-of-sight objects. Each frame it sorts them into on
 * screen and off screen using the main camera's view-projection matrix. For each on-screen object
 * it then asks every player's controller, through the possession manager, whether that player's
 * line of sight is blocked. One hash set per player records what that player sees. Objects are
 * told when their on-screen state changes, when the first player gains sight of them and when the
 * last player loses it. Raycast helpers and a targeting-change listener that hides entities sit
 * alongside.
 */
using System.Collections.Generic;
using UnityEngine;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;

namespace ELLEDEX.LineOfSight
{
    public class LineOfSightManager : MonoBehaviourSingleton<LineOfSightManager>
    {
        /// <summary>
        /// Every registered object, whether on screen or not. It is walked backwards each frame.
        /// </summary>
        private List<ILineOfSightObject> m_liAllLineOfSightObjects = new List<ILineOfSightObject>();

        [DebugWatch]
        private List<ILineOfSightObject>	m_liOnScreenLineOfSightObjects = new List<ILineOfSightObject>();

        [DebugWatch]
        private HashSet<ILineOfSightObject> m_hashOnScreenLineOfSightObjects = new HashSet<ILineOfSightObject>();

        [SerializeField]
        private LayerMask m_playerLineOfSightBlockingMask;

        /// <summary>
        /// Tag checked with CompareTag. Hits on objects with this tag do not count as blockers in
        /// player raycasts.
        /// </summary>
        [SerializeField]
        private string m_strPlayerIgnoredLOSBlocker;

        [DebugWatch]
        private List<HashSet<ILineOfSightObject>> m_liObjectsInPlayerLineOfSight = new List<HashSet<ILineOfSightObject>>();

        /// <summary>
        /// Fixed buffer of eight for RaycastNonAlloc, so at most eight hits are examined. The
        /// buffer is shared, so its contents are valid only until the next call.
        /// </summary>
        private RaycastHit[] m_arPlayerRaycastHits = new RaycastHit[8];
        
        
        // Initialization ==================================================================================================

        private void Start()
        {
            // Add a list of rendered line of sight objects per player.
            m_liObjectsInPlayerLineOfSight.Add(new HashSet<ILineOfSightObject>());
            // Two sets mean player indices 0 and 1 are evaluated, because the per-player loops run
            // over this list's Count.
            m_liObjectsInPlayerLineOfSight.Add(new HashSet<ILineOfSightObject>());

            // Targeting changes arrive through the player entity event manager and go to
            // OnPlayerTargetingDataChanged.
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.AddListener<PlayerTargetingDataChangedEvent>(OnPlayerTargetingDataChanged);
        }


        // Updating ===========================================================================================

        private void Update()
        {
            // The on-screen pass runs first, so the line-of-sight pass sees this frame's on-screen
            // list.
            UpdateOnScreenLineOfSightObjects();

            UpdateLineOfSightObjectStates();
        }

        public void RegisterLineOfSightObject(ILineOfSightObject _lineOfSightObject, bool _bCheckLoS = false)
        {
            m_liAllLineOfSightObjects.Add(_lineOfSightObject);

            if (_bCheckLoS)
            {
                // With the flag set, the object is evaluated for every player right away, even if
                // it is not yet on screen.
                UpdateLineOfSightObjectState(_lineOfSightObject);
            }
            else
            {
                // Without the flag, its visuals are turned off until the per-frame passes report
                // changes.
                _lineOfSightObject.IEnableVisuals(false);
            }
        }

        public void UnregisterLineOfSightObject(ILineOfSightObject _lineOfSightObject)
        {
            m_liAllLineOfSightObjects.Remove(_lineOfSightObject);

            // Also takes it out of every player's set, sending a lost-sight notification if any
            // player could see it.
            RemoveOnScreenLineOfSightObject(_lineOfSightObject);
        }

        /// <summary>
        /// Updates the lists of on-screen line of sight objects every update
        /// </summary>
        private void UpdateOnScreenLineOfSightObjects()
        {
            // Matrices that will make it possible to determine whether a given position in the world is on screen
            Matrix4x4 v = Camera.main.worldToCameraMatrix;
            // Projection times view maps a world point to clip space. MultiplyPoint then divides
            // by w, which gives coordinates in the -1 to 1 range.
            Matrix4x4 vp = Camera.main.projectionMatrix * v;

            for (int i = m_liAllLineOfSightObjects.Count - 1; i >= 0; i--)
            {
                ILineOfSightObject lineOfSightObject = m_liAllLineOfSightObjects[i];

                // Convert 3D position to screen space 2D position
                Vector3 screenPos = vp.MultiplyPoint(lineOfSightObject.IGetLineOfSightReferencePoint().position);
                // Maps that range to 0 to 1. For example, x = -1 becomes 0, 0 becomes 0.5 and 1
                // becomes 1. Only x and y are tested against the object's thresholds, and z is
                // ignored.
                Vector3 v3ViewPosition = new Vector3(screenPos.x + 1, screenPos.y + 1, screenPos.z + 1) * 0.5f;

                // Determine whether the object is on screen
                bool bIsOnScreen =
                    v3ViewPosition.x >= lineOfSightObject.v2ViewPosOnScreenMinThreshhold.x &&
                    v3ViewPosition.x <= lineOfSightObject.v2ViewPosOnScreenMaxThreshhold.x &&
                    v3ViewPosition.y >= lineOfSightObject.v2ViewPosOnScreenMinThreshhold.y &&
                    v3ViewPosition.y <= lineOfSightObject.v2ViewPosOnScreenMaxThreshhold.y;

                // If our state has changed, handle the change
                if (bIsOnScreen != m_hashOnScreenLineOfSightObjects.Contains(lineOfSightObject))
                {
                    OnObjectOnScreenStateChanged(lineOfSightObject, bIsOnScreen);
                }
            }
        }

        /// <summary>
        /// Updates the on-screen line of sight objects' visibility after checking to see if there any WorldEntityVisuals occluding the object from the player's line of sight
        /// </summary>
        private void UpdateLineOfSightObjectStates()
        {
            for (int i = m_liOnScreenLineOfSightObjects.Count - 1; i >= 0; i--)
            {
                ILineOfSightObject lineOfSightObject = m_liOnScreenLineOfSightObjects[i];
                // Null entries are skipped instead of being evaluated.
                if (lineOfSightObject == null) continue;

                UpdateLineOfSightObjectState(lineOfSightObject);
            }
        }

        private void UpdateLineOfSightObjectState(ILineOfSightObject _ILineOfSightObject)
        {
            for (int i = 0; i < m_liObjectsInPlayerLineOfSight.Count; i++)
            {
                // Determine whether this player has line of sight to this object or not
                bool bIsInLineOfSight = !bIsPlayerLineOfSightToTargetObstructed(i, _ILineOfSightObject);

                // If our state has changed, handle the change
                if (bIsInLineOfSight != m_liObjectsInPlayerLineOfSight[i].Contains(_ILineOfSightObject))
                {
                    // The manager's own sets are updated before the object's per-player visibility
                    // action fires with the new state.
                    OnObjectChangedPlayerLineOfSightState(_ILineOfSightObject, bIsInLineOfSight, i);
                    _ILineOfSightObject.OnLineOfSightVisibilityChanged?.Invoke(_ILineOfSightObject, bIsInLineOfSight);
                }
            }
        }

        private bool bIsPlayerLineOfSightToTargetObstructed(int _iPlayerId, ILineOfSightObject _ILineOfSightObject)
        {
            PlayerEntityController playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(_iPlayerId);
            return playerController == null || playerController.bIsLineOfSightToTargetObstructed(_ILineOfSightObject);
        }

        public bool bIsPlayerLineOfSightToTargetObstructed(Entity _entityOwner, ILineOfSightObject _lineOfSightObject)
        {
            // Any hit whose collider GameObject is not the target's collider object and does not
            // carry the ignored tag counts as a blocker.
            bool bIsObstructed(int _iCount)
            {
                for (int i = 0; i < _iCount; i++)
                {
                    if (m_arPlayerRaycastHits[i].collider.gameObject != _lineOfSightObject.IGetColliderGameObject() && !m_arPlayerRaycastHits[i].collider.gameObject.CompareTag(m_strPlayerIgnoredLOSBlocker))
                    {
                        return true;
                    }
                }
                return false;
            }

            Vector3 v3VisualCenter = _entityOwner.tVisualCenterAnchor.position;
            Vector3 v3Distance = (_lineOfSightObject.IGetLineOfSightReferencePoint()).position - v3VisualCenter;

            // The ray runs from the entity's visual center toward the target's reference point.
            // Its length equals the distance, so hits beyond the target are not returned, and only
            // layers in the mask are tested.
            int iPlayerRaycastHits = Physics.RaycastNonAlloc(v3VisualCenter, v3Distance, m_arPlayerRaycastHits, v3Distance.magnitude, m_playerLineOfSightBlockingMask);

            return bIsObstructed(iPlayerRaycastHits);
        }

        public bool bIsEntityLineOfSightToTargetObstructed(Entity _entityOwner, ILineOfSightObject _lineOfSightObject)
        {
            Vector3 v3VisualCenter = _entityOwner.tVisualCenterAnchor.position;
            Vector3 v3Distance = (_lineOfSightObject.IGetLineOfSightReferencePoint()).position - v3VisualCenter;

            // Only the nearest hit is considered. The line is obstructed only if that hit is
            // something other than the target's collider object, and the ignored tag is not
            // checked here.
            return Physics.Raycast(v3VisualCenter, v3Distance, out RaycastHit hit, v3Distance.magnitude, m_playerLineOfSightBlockingMask) && hit.collider.gameObject != _lineOfSightObject.IGetColliderGameObject();
        }

        private void OnObjectOnScreenStateChanged(ILineOfSightObject _lineOfSightObject, bool _bIsOnScreen)
        {
            if (_bIsOnScreen)
            {
                m_hashOnScreenLineOfSightObjects.Add(_lineOfSightObject);
                m_liOnScreenLineOfSightObjects.Add(_lineOfSightObject);
            }
            else
            {
                RemoveOnScreenLineOfSightObject(_lineOfSightObject);
            }

            // The object is notified only after the manager's own lists are updated.
            _lineOfSightObject.IOnScreenStateChanged(_bIsOnScreen);
        }

        private void OnObjectChangedPlayerLineOfSightState(ILineOfSightObject _lineOfSightObject, bool _bInLineOfSight, int _iPlayerIndex)
        {
            if (_bInLineOfSight)
            {
                // If the object was not in any player's lists previously, send that the state has changed
                bool bWasNotInAnyPlayerLineOfSight = !bIsObjectInAnyPlayerLineOfSight(_lineOfSightObject);

                m_liObjectsInPlayerLineOfSight[_iPlayerIndex].Add(_lineOfSightObject);

                if (bWasNotInAnyPlayerLineOfSight)
                {
                    _lineOfSightObject.IOnPlayerLineOfSightStateChanged(true);
                }

            }
            // Try to remove it from the list; if we were successful, check if this leaves it out of all players' lists and send a state change message
            else if (m_liObjectsInPlayerLineOfSight[_iPlayerIndex].Remove(_lineOfSightObject) && !bIsObjectInAnyPlayerLineOfSight(_lineOfSightObject))
            {
                _lineOfSightObject.IOnPlayerLineOfSightStateChanged(false);
            }
        }

        private void RemoveOnScreenLineOfSightObject(ILineOfSightObject _lineOfSightObject)
        {
            m_liOnScreenLineOfSightObjects.Remove(_lineOfSightObject);
            m_hashOnScreenLineOfSightObjects.Remove(_lineOfSightObject);

            // Leaving the screen clears the object from every player's set.
            // IOnPlayerLineOfSightStateChanged(false) fires once if any player could see it, but
            // the per-player visibility action is not invoked on this path.
            for (int i = m_liObjectsInPlayerLineOfSight.Count - 1; i >= 0; i--)
            {
                OnObjectChangedPlayerLineOfSightState(_lineOfSightObject, false, i);
            }
        }

        public bool bIsLineOfSightObjectOnScreen(ILineOfSightObject _lineOfSightObject)
        {
            return m_hashOnScreenLineOfSightObjects.Contains(_lineOfSightObject);
        }

        public bool bShouldEntityBeHidden(Entity _entity)
        {
            try
            {
                // An entity is hidden only if it is non-null, not a player, has a data sheet, has
                // not opted out through its visual data, and is not a companion. The entity
                // manager must also exist, and the entity must not be hard-locked by any player or
                // in any player's line of sight.
                return _entity != null && !_entity.bIsPlayerEntity && _entity.DataSheetInstance != null && !_entity.DataSheetInstance.VisualDataSO.bDontHideWhileNotInLos
                    && !_entity.DataSheetInstance.bIsCompanion && EntityManager.Instance != null && !EntityManager.Instance.bIsEntityHardLockedByAnyPlayer(_entity) && !bIsObjectInAnyPlayerLineOfSight(_entity);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                // Any exception is logged and treated as "do not hide".
                return false;
            }
        }

        public bool bIsObjectInPlayerLineOfSight(ILineOfSightObject _lineOfSightObject, int _iPlayerIndex)
        {
            // Indices at or above the number of player sets return false instead of throwing.
            return m_liObjectsInPlayerLineOfSight.Count > _iPlayerIndex && m_liObjectsInPlayerLineOfSight[_iPlayerIndex].Contains(_lineOfSightObject);
        }

        public bool bIsObjectInAnyPlayerLineOfSight(ILineOfSightObject _lineOfSightObject)
        {
            for (int i = 0; i < m_liObjectsInPlayerLineOfSight.Count; i++)
            {
                if (m_liObjectsInPlayerLineOfSight[i].Contains(_lineOfSightObject))
                {
                    return true;
                }
            }
            return false;
        }

        private void OnPlayerTargetingDataChanged(PlayerTargetingDataChangedEvent _event)
        {
            // Ensure that the entity is hidden if it should be
            Entity entityToHide = null;
            // The new target is checked first. If it qualifies, the previous target is not
            // considered even when it would also qualify.
            if (bShouldEntityBeHidden(_event.m_targetingData.CurrentTarget))
            {
                entityToHide = _event.m_targetingData.CurrentTarget;
            }
            else if (bShouldEntityBeHidden(_event.m_targetBeforeChange))
            {
                entityToHide = _event.m_targetBeforeChange;
            }

            if (entityToHide != null)
            {
                // Visuals are only turned off here. Turning them back on is left to other code.
                entityToHide.IEnableVisuals(false);
            }
        }
    }
}
