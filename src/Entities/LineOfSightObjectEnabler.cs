/*
 * Keeps a GameObject active only while a line-of-sight object is on screen. Start takes the
 * initial state from LineOfSightManager, and the object's on-screen change event supplies later
 * states.
 */
using WelroRix.Singletons;
using ELLEDEX.LineOfSight;
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class LineOfSightObjectEnabler : MonoBehaviour
    {
        [ SerializeField]
        LineOfSightObject m_losObject;

        [ SerializeField]
        GameObject m_goObjectToDisable;

        void OnDestroy()
        {
            // Unsubscribes so the object no longer calls into a destroyed enabler.
            if (m_losObject != null) m_losObject.OnOnScreenStateChanged -= OnOnScreenStateChanged;
        }

        void Start()
        {
            m_losObject.OnOnScreenStateChanged += OnOnScreenStateChanged;
            m_goObjectToDisable.SetActive(MonoBehaviourSingleton<LineOfSightManager>.Instance.bIsLineOfSightObjectOnScreen(m_losObject));
        }

        void OnOnScreenStateChanged(bool _bOnScreen)
        {
            m_goObjectToDisable.SetActive(_bOnScreen);
        }
    }
}
