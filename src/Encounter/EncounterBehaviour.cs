/*
 * Drives an encounter's BehaviorDesigner tree: StartBehaviour assigns the external behaviour,
 * passes the scene data and spawned boss as tree variables, optionally gives the boss AI a
 * scripted follow target, and enables the tree; StopBehaviour disables it. Both do nothing unless
 * a tree and an external behaviour are assigned. OnEncounterSceneDataTypeChanged keeps the scene
 * data object matched to the selected type.
 */
using BehaviorDesigner.Runtime;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;
namespace ELLEDEX.Encounter
{
    [System.Serializable]
    public class EncounterBehaviour
    {
        /// <summary>
        /// Name of the boss AI tree variable that receives the phase 2 follow point.
        /// </summary>
        private const string c_strScriptedTarget = "m_tScriptedTarget";

        [SerializeField]
        private BehaviorTree m_behaviorTree = default;
        [SerializeField]
        private ExternalBehavior m_encounterBehavior = default;

        [SerializeField]
        private SingleEntitySpawner m_bossEntitySpawner = default;

        [SerializeField]
        private bool m_bStartWhenEnabled = default;
        [SerializeField]
        private bool m_bRestartWhenComplete = default;

        [SerializeField]
        private EncounterSceneDataType m_eEncounterSceneDataType = default;
        /// <summary>
        /// Data to be passed into the behaviour tree during the boss fight.
        /// </summary>
        [SerializeReference]
        private EncounterSceneData m_encounterSceneData = default;
        /// <summary>
        /// Encounter to be started after this encounter is finished. Can be null.
        /// </summary>
        [SerializeField]
        private Encounter m_nextEncounter = default;

        public EncounterSceneDataType eEncounterSceneDataType => m_eEncounterSceneDataType;

        /// <summary>
        /// None clears the data, FinalBossPhase2 ensures an instance of that type, and any other
        /// value leaves it as is.
        /// </summary>
        private void OnEncounterSceneDataTypeChanged()
        {
            switch (m_eEncounterSceneDataType)
            {
                case EncounterSceneDataType.None:
                    m_encounterSceneData = null;
                    break;

                case EncounterSceneDataType.FinalBossPhase2:
                    TryCreateEncounterSceneData<FinalBossPhase2SceneData>();
                    break;
            }
        }

        public EncounterSceneData EncounterSceneData => m_encounterSceneData;
        public Encounter NextEncounter => m_nextEncounter;

        private bool bHasEncounterSceneData => m_eEncounterSceneDataType != EncounterSceneDataType.None;
        public SingleEntitySpawner BossEntitySpawner => m_bossEntitySpawner;

        /// <summary>
        /// Encounter behaviour that should be executed
        /// </summary>
        public ExternalBehavior EncounterBehavior => m_encounterBehavior;

        private void TryCreateEncounterSceneData<TSceneData>() where TSceneData : EncounterSceneData, new()
        {
            // Exact type comparison, not subtype: an existing instance of the same type is kept
            // with its values, anything else is replaced with a new one.
            if (m_encounterSceneData == null || !m_encounterSceneData.GetType().Equals(typeof(TSceneData)))
            {
                m_encounterSceneData = new TSceneData();
            }
        }

        internal void StartBehaviour()
        {
            if (m_behaviorTree == null || m_encounterBehavior == null)
                return;

            m_behaviorTree.ExternalBehavior = m_encounterBehavior;

            // The scripted target is set only when a boss exists and the scene data is of the
            // phase 2 type.
            if (m_bossEntitySpawner.SpawnedEntity != null && m_encounterSceneData is FinalBossPhase2SceneData phase2SceneData)
            {
                m_bossEntitySpawner.SpawnedEntity.SubComponent<EntityAIAgent>().SetBehaviourTreeVariable(c_strScriptedTarget, phase2SceneData.TFollowPoint);
            }

            // Variable names must match the tree's variables; scene data and boss are set even
            // when null.
            m_behaviorTree.SetVariableValue("m_encounterSceneData", m_encounterSceneData);
            m_behaviorTree.SetVariableValue("m_bossEntity", m_bossEntitySpawner.SpawnedEntity);
            m_behaviorTree.EnableBehavior();
        }

        internal void StopBehaviour()
        {
            if (m_behaviorTree == null || m_encounterBehavior == null)
                return;

            m_behaviorTree.DisableBehavior();
        }
    }
}
