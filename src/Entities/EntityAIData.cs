/*
 * Holds an entity's AI profile as an asset. It stores a behaviour tree and one pathfinding preset
 * for each of the idle, alert and aggro states. It also keeps the condition lists for entering
 * each state, the sight and aggro ranges, and the list of AI actions. Nearly everything is read
 * through getters. The only values changed at run time are CurrentBehaviourPreset and
 * bUseMovementModifier, which live on the asset instance itself, so every holder of the same
 * instance sees the change. InitInstance should run before CurrentBehaviourPreset is read, because
 * until then it is null.
 */
using BehaviorDesigner.Runtime;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.AI;
using ELLEDEX.AI.Behaviors;
using ELLEDEX.AI.Behaviors.Movement;
using ELLEDEX.Entities.DataConditions;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.Entities
{
    [CreateAssetMenu(fileName = "EntityAIData_", menuName = "Entities/AIData")]
    public class EntityAIData : SerializedScriptableObject
    {
        [SerializeField] ExternalBehavior m_externalBehaviorTree;

        //Contains three different pathfinding presets which are used whenever the entity is in a new state. Usually 'Move Away' should be used for Idle and 'Move to' should be used for Alert and Aggro.
        [SerializeField] AIBehaviourPreset m_idleBehaviourPreset;
        [SerializeField] AIBehaviourPreset m_alertBehaviourPreset;
        /// <summary>
        /// FormerlySerializedAs keeps the value saved under the older field name m_behaviourPreset,
        /// so existing assets still load it as the aggro preset.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_behaviourPreset")] AIBehaviourPreset m_aggroBehaviourPreset;

        [SerializeField, Tooltip("If true, an agents cooldowns will not be resetted upon switching agent states.")]
        bool m_bDontResetAbilityCooldownsOnAggroStateChange;

        [SerializeField] EntityDataConditionList m_enterIdleConditions = new EntityDataConditionList();

        [SerializeField, Tooltip("If true, agents can transition from aggro back to alert. Normally it is Idle -> Alert -> Aggro -> Idle")]
        bool m_bCanTransitionFromAggroToAlert = default;
        [SerializeField] EntityDataConditionList m_enterAlertConditions = new EntityDataConditionList();
        [SerializeField] EntityDataConditionList m_enterAggroConditions = new EntityDataConditionList();

        //LineOfSight and Aggro Range are the max values. There can be only states in that range when conditions are given.
        [SerializeField, Min(1f)] float m_fLineOfSightRange = 6f;

        /// <summary>
        /// The inspector keeps the angle at 1 or above, and iLineOfSightVertices is derived from
        /// it.
        /// </summary>
        [SerializeField, Min(1f)] int m_iLineOfSightAngle = 60;

        [SerializeField, Min(1f)] float m_fAggroRange = 3f;

        /// <summary>
        /// Stored by Odin's serializer rather than Unity's; OnExtendActionsChanged either pads it
        /// to 8 entries or trims it to 4.
        /// </summary>
        [OdinSerialize] List<AIAction> m_liAIActions = new List<AIAction>();

        [SerializeField, Tooltip("If true, the agent can have up to 8 actions. NOTE: Requires the usage of a custom behaviour tree.")]
        bool m_bExtendActions;

        public ExternalBehavior ExternalBehaviorTree
        {
            get { return m_externalBehaviorTree; }
        }

        /// <summary>
        /// Idle behaviour should typically be set to 'Run Away' pathfinding so that Idle Entities will move away from the player / friendlies.
        /// </summary>
        public AIBehaviourPreset IdleBehaviourPreset
        {
            get { return m_idleBehaviourPreset; }
        }
        public AIBehaviourPreset AlertBehaviourPreset
        {
            get { return m_alertBehaviourPreset; }
        }
        public AIBehaviourPreset AggroBehaviourPreset
        {
            get { return m_aggroBehaviourPreset; }
        }
        public bool bDontResetAbilityCooldownsOnAggroStateChange
        {
            get { return m_bDontResetAbilityCooldownsOnAggroStateChange; }
        }
        public EntityDataConditionList EnterIdleConditions
        {
            get { return m_enterIdleConditions; }
        }

        public bool bCanTransitionFromAggroToAlert
        {
            get { return m_bCanTransitionFromAggroToAlert; }
        }
        public EntityDataConditionList EnterAlertConditions
        {
            get { return m_enterAlertConditions; }
        }
        public EntityDataConditionList EnterAggroConditions
        {
            get { return m_enterAggroConditions; }
        }

        public float fLineOfSightRange
        {
            get { return m_fLineOfSightRange; }
        }

        public int iLineOfSightAngle
        {
            get { return m_iLineOfSightAngle; }
        }

        [Watch]
        public int iLineOfSightVertices
        {
            // The division is between ints, so it truncates before RoundToInt sees it: 60 gives 5,
            // and 70 also gives 5 rather than 6, because 70 / 12 is already 5.
            get { return Mathf.RoundToInt(m_iLineOfSightAngle / 12); }
        }

        public float fAggroRange
        {
            get { return m_fAggroRange; }
        }
        public List<AIAction> liAIActions
        {
            get { return m_liAIActions; }
        }

        /// <summary>
        /// Starts true on each instance and changes only through SetUseMovementModifier.
        /// </summary>
        public bool bUseMovementModifier { get; private set; } = true;


        /// <summary>
        /// Can be used to override the default 'Use Movement Modifiers' flag in the battle field file.
        /// </summary>
        /// <param name="_bUseMovementModifier"></param>
        public void SetUseMovementModifier(bool _bUseMovementModifier)
        {
            bUseMovementModifier = _bUseMovementModifier;
        }

        public AIBehaviourPreset CurrentBehaviourPreset { get; private set; }

        /// <summary>
        /// Initializes instance values.
        /// </summary>
        public void InitInstance()
        {
            // Resets the current preset to the idle one; before this runs, CurrentBehaviourPreset
            // is null.
            CurrentBehaviourPreset = m_idleBehaviourPreset;
        }

        public void ApplyBehaviourPresetValues(AIBehaviourPreset _behaviourPreset)
        {
            // Accepts any preset, including one not held by this asset, or null, and makes it
            // current without checking.
            CurrentBehaviourPreset = _behaviourPreset;
        }

        //EDITOR

        bool bHasIdlePreset
        {
            get { return m_idleBehaviourPreset != null; }
        }

        /// <summary>
        /// Makes the action list match the extend flag. With the flag set, new AIAction entries are
        /// appended until there are 8, so 4 entries gain 4 and a list of 8 or more is left alone.
        /// With it cleared, entries are removed from the end until at most 4 remain, so 6 entries
        /// lose the last 2 and their data is gone.
        /// </summary>
        void OnExtendActionsChanged()
        {
            if (m_bExtendActions)
            {
                int iRemainingListSlots = 8 - m_liAIActions.Count;
                for (int i = 0; i < iRemainingListSlots; i++)
                {
                    m_liAIActions.Add(new AIAction());
                }
            }
            else
            {
                while (m_liAIActions.Count > 4)
                {
                    m_liAIActions.RemoveAt(m_liAIActions.Count - 1);
                }
            }
        }
    }
}
