/*
 * Holds Odin-serialized, string-keyed tables of abilities and consumables in a ScriptableObject
 * asset, and exposes the first initialized asset through a static field. InitContainer must run
 * before Instance is used, and later calls on other assets leave Instance unchanged. Lookups log a
 * warning and return null when a key is missing.
 */
namespace ELLEDEX.Entities.PossessionSystem
{    
    using ELLEDEX.Consumables;
    using ELLEDEX.EntityAbilities;
    using Sirenix.OdinInspector;
    using Sirenix.Serialization;
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(fileName = "SpellContainer", menuName = "SpellContainer")]
    public class PlayerSpellContainer : SerializedScriptableObject
    {
        public static PlayerSpellContainer Instance;

        /// <summary>
        /// Odin serialization is used because Unity's own serializer cannot store dictionaries or
        /// interface-typed values.
        /// </summary>
        [OdinSerialize]
        private Dictionary<string, IAbilityGetter> m_dictSpellContainer = new Dictionary<string, IAbilityGetter>();
        public Dictionary<string, IAbilityGetter> dictSpellContainer
        {
            get => m_dictSpellContainer;
        }

        [OdinSerialize]
        private Dictionary<string, Consumable> m_dictConsumablesContainer = new Dictionary<string, Consumable>();
        public Dictionary<string, Consumable> dictConsumablesContainer
        {
            get => m_dictConsumablesContainer;
        }

        private const string m_infoBoxDescription = "Once added, keys cannot be edited! This is extremely important because these are used to load the player spells.";

        public void InitContainer()
        {
            if (Instance == null)
            {
                Instance = this;
            }

            SetAbilityIdentifier();
            SetConsumableIdentifier();
        }

        private void SetAbilityIdentifier()
        {
        }

        private void SetConsumableIdentifier()
        {
        }

        /// <summary>
        /// TryGetValue leaves the out value null on a miss, so a missing key and a key stored with
        /// a null value both log and return null. A null key makes Dictionary throw.
        /// </summary>
        public IAbilityGetter GetAbilityByKey(string _strKey)
        {
            m_dictSpellContainer.TryGetValue(_strKey, out IAbilityGetter ability);

            if (ability == null)
            {
                Debug.LogWarning("Could not retrieve IAbilityGetter with the key " + _strKey);
            }

            return ability;
        }

        public Consumable GetConsumableByKey(string _strKey)
        {
            m_dictConsumablesContainer.TryGetValue(_strKey, out Consumable consumable);

            if (consumable == null)
            {
                Debug.LogWarning("Could not retrieve IAbilityGetter with the key " + _strKey);
            }

            return consumable;
        }
    }
}
