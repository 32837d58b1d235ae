/*
 * A component that takes part in the line-of-sight manager's tracking without visuals of its own.
 * It registers on enable, and if the manager does not exist yet it waits on OnInstanceCreated; it
 * unregisters on disable. The manager drives it through IOnScreenStateChanged and
 * IOnPlayerLineOfSightStateChanged, which cache the state and raise the matching events. Its
 * transform is the point projected and raycast to, and its own GameObject is treated as its
 * collider.
 */
using System;
using UnityEngine;
using WelroRix.Singletons;

namespace ELLEDEX.LineOfSight
{
    /// <summary>
    /// An object that hides its renderers when not in any player's line of sight
    /// </summary>
    public class LineOfSightObject : MonoBehaviour, ILineOfSightObject
    {
        /// <summary>
        /// Viewport-space bounds, 0 to 1 on each axis, that the manager tests the reference point
        /// against. The defaults cover the whole view.
        /// </summary>
        [SerializeField]
        private Vector2 m_v2ViewPosOnScreenMin = Vector2.zero;

        [SerializeField]
        private Vector2 m_v2ViewPosOnScreenMax = Vector2.one;


        // ILineOfSightObject Variables ==============================================================================

        // Line of sight state changed event; use the below actions for on-screen and line-of-sight events
        public event Action<bool> OnLineOfSightStateChanged;

        // On-screen state changed event
        public event Action<bool> OnOnScreenStateChanged;

        // Line of sight
        public bool bIsInLineOfSight { get; private set; }

        // On-screen
        public bool bIsOnScreen { get; private set; }

        public Vector2 v2ViewPosOnScreenMinThreshhold => m_v2ViewPosOnScreenMin;

        public Vector2 v2ViewPosOnScreenMaxThreshhold => m_v2ViewPosOnScreenMax;

        public ILineOfSightObject.LineOfSightObjectType ILineOfSightObjectType => ILineOfSightObject.LineOfSightObjectType.None;

        /// <summary>
        /// The manager invokes this for each player whose view of the object changes.
        /// OnLineOfSightStateChanged, by contrast, fires only when the object enters the first
        /// player's view or leaves the last one's.
        /// </summary>
        public Action<ILineOfSightObject, bool> OnLineOfSightVisibilityChanged { get; set; }


        // React To Enable / Disable ==================================================================================

        private void OnEnable()
        {
            IRegisterLineOfSightObject();
        }

        private void OnDisable()
        {
            // Drops any pending subscription, so a disabled object is not registered later when
            // the manager appears.
            MonoBehaviourSingleton<LineOfSightManager>.OnInstanceCreated -= IRegisterLineOfSightObject;
            IUnregisterLineOfSightObject();
        }

        private void OnDestroy()
        {
            // Clearing the events releases the subscribers they reference.
            OnLineOfSightStateChanged = null;
            OnOnScreenStateChanged = null;
        }

        public void IOnPlayerLineOfSightStateChanged(bool _bInLineOfSight)
        {
            bIsInLineOfSight = _bInLineOfSight;
            OnLineOfSightStateChanged?.Invoke(_bInLineOfSight);
        }

        public void IOnScreenStateChanged(bool _bIsOnScreen)
        {
            bIsOnScreen = _bIsOnScreen;
            OnOnScreenStateChanged?.Invoke(_bIsOnScreen);
        }

        public void IRegisterLineOfSightObject()
        {
            // Unsubscribing first keeps repeated calls from stacking duplicate subscriptions. When
            // the instance-created event fires, this method runs again, unsubscribes and
            // registers.
            MonoBehaviourSingleton<LineOfSightManager>.OnInstanceCreated -= IRegisterLineOfSightObject;
            if (MonoBehaviourSingleton<LineOfSightManager>.Instance != null)
            {
                MonoBehaviourSingleton<LineOfSightManager>.Instance.RegisterLineOfSightObject(this);
            }
            else
            {
                MonoBehaviourSingleton<LineOfSightManager>.OnInstanceCreated += IRegisterLineOfSightObject;
            }
        }

        public void IUnregisterLineOfSightObject()
        {
            // Without a manager instance there is nothing to unregister from.
            if (MonoBehaviourSingleton<LineOfSightManager>.Instance != null)
            {
                MonoBehaviourSingleton<LineOfSightManager>.Instance.UnregisterLineOfSightObject(this);
            }
        }

        public GameObject IGetColliderGameObject()
        {
            // Raycast hits on this GameObject's collider are not counted as obstructions for this
            // object.
            return gameObject;
        }

        public Transform IGetLineOfSightReferencePoint()
        {
            // The position of this transform is the point tested for screen bounds and line of
            // sight.
            return transform;
        }

        public GameObject IGetParentGameObject()
        {
            return gameObject;
        }

        public void IEnableVisuals(bool _bEnable)
        {
            // This is not a visual object! Only for use with entities / environment actions
        }
    }
}
