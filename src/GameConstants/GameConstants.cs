/*
 * A scene component, built on a generic singleton base typed with itself, that gathers references
 * to the game's constant assets so other code can reach them all through one object. Each field is
 * filled in the inspector and exposed by a read-only property of the same type, with no loading,
 * copying or validation in between, so an unassigned slot simply reads back as null. FXConstants,
 * MapMarkerConstants, PhysicsConstants, PlayerCursorConstants and ProgressionMilestoneConstants
 * are ScriptableObjects, so every reader shares one asset instance and a change made to one at
 * runtime is seen by all of them.
 */
using WelroRix.Singletons;
using ELLEDEX.GameConstants.Audio;
using ELLEDEX.Entities;

using UnityEngine;

namespace ELLEDEX.GameConstants
{
    public class GameConstants : MonoBehaviourSingleton<GameConstants>
    {
        [SerializeField]
        private AbilityAudioConstants m_abilityAudioConstants = null;

        [SerializeField]
        private AbilityConstants m_abilityConstants = null;

        [SerializeField]
        private AIConstants m_aiConstants = null;

        [SerializeField]
        private DamageConstants m_damageConstants = null;

        [SerializeField]
        private DropConstants m_dropConstants = null;

        [SerializeField]
        private EffectConstants m_effectConstants = null;

        [SerializeField]
        private PhysicsConstants m_physicsConstants = null;

        [SerializeField]
        private PlayerCursorConstants m_playerCursorConstants = null;

        [SerializeField]
        private EntityConditionConstants m_entityConditionConstants = null;

        /// <summary>
        /// The field is named m_visualConstants but exposed as EntityVisualConstants; renaming the
        /// field without a FormerlySerializedAs attribute would drop its assigned asset from the
        /// serialized scene data.
        /// </summary>
        [SerializeField]
        private EntityVisualConstants m_visualConstants = null;

        [SerializeField]
        private EntityConstants m_entityConstants = null;

        [SerializeField]
        private EntityTagConstants m_entityTagConstants = null;

        [SerializeField]
        private MapMarkerConstants m_mapMarkerConstants = null;

        [SerializeField]
        private DungeonGenerationConstants m_dungeonGenerationConstants = null;

        [SerializeField]
        private ShopConstants m_shopConstants = null;

        [SerializeField]
        private FXConstants m_fxConstants = null;

        [SerializeField]
        private ProgressionMilestoneConstants m_progressionMilestoneConstants = null;

        [SerializeField]
        private AddressableConstants m_addressableConstants = null;

        /// <summary>
        /// Getters have no setter, so these references can't be replaced through the properties,
        /// only through the inspector or serialization.
        /// </summary>
        public AbilityAudioConstants AbilityAudioConstants => m_abilityAudioConstants;

        public AbilityConstants AbilityConstants => m_abilityConstants;

        public AIConstants AIConstants => m_aiConstants;

        public DamageConstants DamageConstants => m_damageConstants;

        public DropConstants DropConstants => m_dropConstants;

        public EffectConstants EffectConstants => m_effectConstants;

        public PhysicsConstants PhysicsConstants => m_physicsConstants;

        public PlayerCursorConstants PlayerCursorConstants => m_playerCursorConstants;

        public EntityConditionConstants EntityConditionConstants => m_entityConditionConstants;

        public EntityVisualConstants EntityVisualConstants => m_visualConstants;

        public EntityConstants EntityConstants => m_entityConstants;

        public EntityTagConstants EntityTagConstants => m_entityTagConstants;

        public MapMarkerConstants MapMarkerConstants => m_mapMarkerConstants;

        public DungeonGenerationConstants DungeonGenerationConstants => m_dungeonGenerationConstants;

        public ShopConstants ShopConstants => m_shopConstants;

        public FXConstants FXConstants => m_fxConstants;

        public ProgressionMilestoneConstants ProgressionMilestoneConstants => m_progressionMilestoneConstants;

        public AddressableConstants AddressableConstants => m_addressableConstants;
    }
}
