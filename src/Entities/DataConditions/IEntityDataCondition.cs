/*
 * Entity data condition that must be disposed and also decides whether effects may apply to a
 * target, with an optional owner and a list for block messages.
 */
using ELLEDEX.DataConditions;
using ELLEDEX.Entities.Effects;
using System.Collections.Generic;
using ELLEDEX.AbilityEffects;

namespace ELLEDEX.Entities.DataConditions {
    public interface IEntityDataCondition : IDataConditionBase<Entity>, System.IDisposable {
        bool bCanApplyEffects(List<EffectBlockMessageData> _liErrorTexts, EffectApplicationCondition _eApplicationCondition, Entity _entityTarget, Entity _entityOwner = null);
    }
}
