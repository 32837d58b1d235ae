/*
 * A MonoBehaviour that owns an array of condition-based event data entries and drives their
 * lifetime. In Awake it registers Initialize as a listener on
 * OrderedInitializer<CoreSceneInitializer> instead of doing setup directly. When that listener
 * runs, every non-null entry is initialized with the check target as both source and target.
 * OnDestroy disposes every non-null entry so that their subscriptions are dropped. Subclasses can
 * supply a different target by overriding CheckTarget.
 */
using ELLEDEX.DataConditions;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using WelroRix.Unity;

namespace ELLEDEX.GenericGameEvents
{
    /// <summary>
    /// Provides the framework to build Event Invokers for other object types based on Object States. Inherit from this class to create an EventInvoker for a new Object Type.
    /// </summary>
    public class GenericConditionBasedEventInvoker<TList, TCondition, TCheckTarget> : SerializedMonoBehaviour
    where TList : GenericDataConditionList<TCondition, TCheckTarget>
    where TCondition : IDataConditionBase<TCheckTarget>
    where TCheckTarget : class
    {
        [SerializeField, UnityEngine.Tooltip("If true, Conditions will only be checked on Awake instead of also reacting to Conditions changing after that.")]
        private bool m_bOnlyCheckOnAwake; 

        [SerializeField] private TCheckTarget m_checkTarget;

        /// <summary>
        /// Each entry holds its own conditions and events. Null entries are skipped during both
        /// setup and teardown.
        /// </summary>
        [OdinSerialize] GenericConditionBasedEventData<TList, TCondition, TCheckTarget>[] m_arDatas;

        virtual protected bool bShowCheckTargetInInspector { get { return true; } }
        /// <summary>
        /// This is read when Initialize runs, so an override must be able to return its target by
        /// the time the scene initializer calls back.
        /// </summary>
        virtual protected TCheckTarget CheckTarget { get { return m_checkTarget; } }

        //---------------------------------------------------------------------

        //---------------------------------------------------------------------
        #region Private Functions

        //---------------------------------------------------------------------

        private void OnDestroy()
        {
            if (m_arDatas == null)
                return;

            for (int i = 0; i < m_arDatas.Length; i++)
            {
                GenericConditionBasedEventData<TList, TCondition, TCheckTarget> data = m_arDatas[i];
                if (data != null)
                {
                    data.Dispose();
                }
            }
        }

        private void Awake()
        {
            //Subscribe to initialize event instead of initial awake/start, as other initializations with objects might take place
            OrderedInitializer<CoreSceneInitializer>.AddInitializedListener(Initialize);
        }

        //---------------------------------------------------------------------

        private void Initialize()
        {
            if (m_arDatas == null || m_arDatas.Length == 0)
                return;
            
            for (int i = 0; i < m_arDatas.Length; i++)
            {
                GenericConditionBasedEventData<TList, TCondition, TCheckTarget> data = m_arDatas[i];
                // Passing !m_bOnlyCheckOnAwake means that, when the flag is set, each entry
                // evaluates its conditions once and never subscribes to later changes.
                if (data != null)
                    data.Initialize(CheckTarget, CheckTarget, !m_bOnlyCheckOnAwake);
            }
        }
        #endregion
    }
}
