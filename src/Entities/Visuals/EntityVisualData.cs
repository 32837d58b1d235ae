/*
 * Asset describing an entity's visuals: an addressable reference to the visuals prefab and flags
 * for pool culling, line-of-sight hiding and wand display. It also holds an optional character
 * configuration and animator override controller. CharacterEntityVisuals loads the configuration
 * from here unless a transform is being reverted.
 */
using ELLEDEX.CharacterCreation;
using UnityEngine;

namespace ELLEDEX.Entities.Visuals
{
    [CreateAssetMenu(fileName = "EntityVisualData", menuName = "Entities/VisualData")]
    public class EntityVisualData : ScriptableObject
    {
        [ SerializeField]
        EntityVisualReference p_visualsRef = default;
        /// <summary>
        /// If true, entity visual pools will not be culled for this visual datas prefab.
        /// </summary>
        [ SerializeField, Tooltip("If true, entity visual pools will not be culled for this visual datas prefab.")]
        bool m_bDontCullVisualPool;
        [ SerializeField]
        bool m_bDontHideWhileNotInLoS;
        /// <summary>
        /// Only relevant for NPCs such as bosses.
        /// </summary>
        [ SerializeField, Tooltip("Only relevant for NPCs such as bosses.")]
        bool m_bDisplayWandByDefault;
        [ SerializeField]
        CharacterCustomizationSaveData m_characterConfiguration;
        [ SerializeField]
        AnimatorOverrideController m_overrideController;

        public EntityVisualReference VisualRef { get => p_visualsRef; }
        public bool bDontCullVisualPool { get => m_bDontCullVisualPool; }
        public bool bDontHideWhileNotInLos { get => m_bDontHideWhileNotInLoS; }
        public bool bDisplayWandByDefault { get => m_bDisplayWandByDefault; }
        public CharacterCustomizationSaveData CharacterConfiguration { get => m_characterConfiguration; }
        public AnimatorOverrideController OverrideController { get => m_overrideController; }

        public Color m_debugColor = Color.white;

        public override string ToString()
        {
            // Returns the asset name so logs and the inspector show which visual data is meant.
            return name;
        }

        internal bool bHasVisualRef()
        {
            // Needs both a reference and a runtime key that Addressables considers valid; an unset
            // reference fails here.
            if(p_visualsRef != null && p_visualsRef.RuntimeKeyIsValid())
            {
                return true;
            }
            return false;
        }
    }
}
