/*
 * Adds the tags listed in AddTagEffectData to the target entity's data sheet when the effect
 * activates, and removes the same tags when it deactivates, so the tags are present only while the
 * effect is active.
 */
using ELLEDEX.Entities.Effects;
using UnityEngine;
using EffectGroup = ELLEDEX.Entities.Effects.EffectGroup;

namespace ELLEDEX.Entities
{
    public class AddTagEffectImplementation : EntitySpecialEffectImplementation
    {
        private AddTagEffectData effectData;

        public AddTagEffectImplementation(EntitySpecialEffectData _effectData, EntityEffectImplementationData _effectImplementationData)
            : base(_effectData, _effectImplementationData)
        {
            effectData = _effectData as AddTagEffectData;

            // No need to handle ticks.
            m_bHandleTicks = false;
        }

        protected override void Activate(float _fTickRate = 0)
        {
            // With no target there is nothing to tag; Deactivate makes the same check, so adds and
            // removes stay paired.
            if (EntityTarget == null)
                return;

            // Add tags to entity.
            foreach (var entityTag in effectData.EntityTags)
            {
                EntityTarget.DataSheetInstance.liEntityTags.Add(entityTag);
            }
        }

        protected override void Deactivate(EffectGroup.EntityEffectRemovalData _effectGroupRemovalData)
        {
            if (EntityTarget == null)
                return;

            // Remove tags from entity.
            foreach (var entityTag in effectData.EntityTags)
            {
                // Removal walks the same configured array as Activate, undoing each entry it
                // added.
                EntityTarget.DataSheetInstance.liEntityTags.Remove(entityTag);
            }
        }
    }
}
