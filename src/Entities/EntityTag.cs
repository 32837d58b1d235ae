/*
 * Editor-created asset that holds one tag name, exposed read-only as strTagName.
 */
using UnityEngine;

namespace ELLEDEX.Entities
{
    [CreateAssetMenu(fileName = "Tag_", menuName = "Entities/Tag")]
    public class EntityTag : ScriptableObject
    {
        [SerializeField]
        private string m_strTagName;
        public string strTagName => m_strTagName;
    }
}
