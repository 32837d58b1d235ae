using ELLEDEX.Entities.Effects;
using UnityEngine;

namespace ELLEDEX.Entities
{
    /// <summary>
    /// Effect data that adds entity tags to the target while the effect is active.
    /// </summary>
    public class AddTagEffectData : EntitySpecialEffectData
    {
        /// <summary>
        /// The same tag may appear more than once. Each copy is added and later removed one at a
        /// time.
        /// </summary>
        [SerializeField]
        private EntityTag[] m_entityTags;
        public EntityTag[] EntityTags => m_entityTags;

        public override EntityEffectImplementationBase CreateInstance(EntityEffectImplementationData _effectImplementationData)
        {
            return new AddTagEffectImplementation(this, _effectImplementationData);
        }
    }
}
