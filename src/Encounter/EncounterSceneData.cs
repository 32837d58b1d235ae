/*
 * Holds per-encounter scene references. It defines an empty serializable base and a final-boss
 * phase-two subtype that exposes its arena transforms through read-only properties.
 */
using ELLEDEX.Entities;
using UnityEngine;
using System;

namespace ELLEDEX.Encounter
{
	#region Encounter Scene Data
	[Serializable]
	public class EncounterSceneData
	{
		
	}
	
    public class FinalBossPhase2SceneData : EncounterSceneData
    {
        /// <summary>
        /// Serialized but hidden in the inspector; the constructor sets it to FinalBossPhase2 so
        /// each new instance identifies its subtype.
        /// </summary>
        [SerializeField, HideInInspector]
        private EncounterSceneDataType m_eEncounterSceneDataType;
        [SerializeField]
		private Transform m_tArenaCenter;
        [SerializeField]
        private Transform m_tDestinationPoint;
        [SerializeField]
        private Transform m_tFollowPoint;
        /// <summary>
        /// The property returns this array itself, so callers can change its elements.
        /// </summary>
        [SerializeField]
        private Transform[] m_arBossMovementPoints;

        public FinalBossPhase2SceneData() : base()
        {
            m_eEncounterSceneDataType = EncounterSceneDataType.FinalBossPhase2;
        }

        public EncounterSceneDataType eEncounterSceneDataType { get => m_eEncounterSceneDataType; }
        public Transform tArenaCenter { get => m_tArenaCenter; }
        public Transform TDestinationPoint { get => m_tDestinationPoint; }
        public Transform TFollowPoint { get => m_tFollowPoint; }
        public Transform[] arBossMovementPoints { get => m_arBossMovementPoints; }
    }
	#endregion
}
