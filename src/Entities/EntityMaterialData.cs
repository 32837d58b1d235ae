/*
 * A per-entity material settings asset, created from the Entities/MaterialData menu, that exposes
 * a material enum value and a trigger flag through read-only properties.
 */
using UnityEngine;

namespace ELLEDEX.Entities
{
    [CreateAssetMenu(fileName = "EntityMaterialData_", menuName = "Entities/MaterialData")]
    public class EntityMaterialData : ScriptableObject
    {
        [SerializeField]
        private EntityDataEnums.EntityMaterial m_eMaterial;
        public EntityDataEnums.EntityMaterial eMaterial => m_eMaterial;

        [SerializeField]
        private bool m_bUseMaterialTrigger;
        public bool bUseMaterialTrigger => m_bUseMaterialTrigger;
    }
}
