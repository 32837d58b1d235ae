/*
 * Gathers into one asset the EntityTag references for health, currency, experience, artifact and
 * consumable containers, and exposes each through a read-only property.
 */
using ELLEDEX.Entities;
using UnityEngine;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = "EntityTagsConstants", menuName = "GameConstants/EntityTags")]
    public class EntityTagConstants : ScriptableObject
    {
        #region Fields
        /// <summary>
        /// Tags are asset references assigned in the inspector; any left unassigned come back as
        /// null.
        /// </summary>
        [SerializeField]
        private EntityTag m_healthContainerTag;
        [SerializeField]
        private EntityTag m_currencyContainerTag;
        [SerializeField]
        private EntityTag m_experienceContainerTag;
        [SerializeField]
        private EntityTag m_artifactContainerTag;
        [SerializeField]
        private EntityTag m_consumableContainerTag;
        #endregion Fields

        #region Properties
        public EntityTag HealthContainerTag => m_healthContainerTag;
        public EntityTag CurrencyContainerTag => m_currencyContainerTag;
        public EntityTag ExperienceContainerTag => m_experienceContainerTag;
        public EntityTag ArtifactContainerTag => m_artifactContainerTag;
        public EntityTag ConsumableContainerTag => m_consumableContainerTag;
        #endregion Properties
    }
}
