/*
 * Applies a keyword effect's data to its target entity. Activation notifies the target and adds a
 * keyword blocker for each entry in the data's block list; deactivation notifies the target of
 * removal and removes the same blockers. Both steps do nothing when the target is null. The
 * constructor turns tick handling on, and the first activation that reaches a target turns it off.
 */
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Keywords;

namespace ELLEDEX.Entities.Effects
{
    /// <summary>
    /// Effect implementation defining how to apply the (data) EntityKeywordEffectData. I.e. when to add, what result a remvoal has and so forth.
    /// </summary>
    public class EntityKeywordEffectImplementation : GenericEntityEffectImplementationBase<EntityKeywordEffectData>
    {
        /*********************************************************
       *	                  P U B L I C                         *
       ********************************************************/
       
        public EntityKeywordEffectImplementation(EntityKeywordEffectData _effectData, EntityEffectImplementationData _effectImplementationData) : base(_effectData, _effectImplementationData) 
        {
            m_bHandleTicks = true;
        }

        protected override void RegisterInEffectGroup(EntityEffectGroup _effectGroup)
        {
            _effectGroup.RegisterEffectImplementation(this);
        }

        protected override void Activate(float _fTickRate = 0)
        {
            if (EntityTarget == null)
            {
                return;
            }

            EntityTarget.OnKeywordEffectApplied(this);

            // This flag is cleared only after the target has been notified. A null target returns
            // early and leaves tick handling on.
            m_bHandleTicks = false;

            // Apply keyword blockers
            for (int i = 0; i < EffectData.liBlockKeywords.Count; i++)
            {
                // The effect data is passed as the blocker's source, while removal passes only the
                // keyword.
                EntityTarget.AddKeywordBlocker(EffectData.liBlockKeywords[i], this.EffectData);
            }
        }

        protected override void Deactivate(EntityEffectRemovalData _effectGroupRemovalData)
        {
            if (EntityTarget == null)
            {
                return;
            }
            EntityTarget.OnKeywordEffectRemoved(this, _effectGroupRemovalData);

            // Remove keyword blocker
            for (int i = 0; i < EffectData.liBlockKeywords.Count; i++)
            {
                EntityTarget.RemoveKeywordBlocker(EffectData.liBlockKeywords[i]);
            }
        }
    }
}
