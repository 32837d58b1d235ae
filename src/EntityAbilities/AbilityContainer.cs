/*
 * Editor-created asset that groups an icon sprite, a description and a list of ability getters. It
 * derives from Odin's serialized asset base, which lets the interface-typed getter list be stored.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ELLEDEX.EntityAbilities
{
    [CreateAssetMenu(fileName = "AbilityContainer_", menuName = "Abilities/Container")]
    public class AbilityContainer : SerializedScriptableObject
    {
        [SerializeField] private Sprite m_sprite;
        public Sprite Sprite
        {
            get { return m_sprite; }
        }
        [SerializeField] private string m_strDescription;
        public string strDescription
        {
            get { return m_strDescription; }
        }
        
        /// <summary>
        /// Starts as an empty list, so a new asset yields an empty list rather than null.
        /// </summary>
        [SerializeField] private List<IAbilityGetter> m_liAbilities = new List<IAbilityGetter>();
        public List<IAbilityGetter> liAbilities
        {
            get { return m_liAbilities; }
        }
    }
}
