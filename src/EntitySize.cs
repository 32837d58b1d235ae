/*
 * Asset holding an inspector-edited lookup from each entity size value to a float scale, exposed
 * through a read-only property.
 */
using System.Collections.Generic;

using ELLEDEX.Entities;

using Sirenix.OdinInspector;

using UnityEngine;

[CreateAssetMenu(fileName = "EntitySizeDifference_", menuName = "Entities/Size")]
public class EntitySize : SerializedScriptableObject
{
    [SerializeField] Dictionary<EntityDataEnums.Size, float> m_dictSizeAndScale;

	public Dictionary<EntityDataEnums.Size, float> DictSizeAndScale => m_dictSizeAndScale;
}
