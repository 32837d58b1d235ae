/*
 * A keyword whose implementation registers itself as an effect blocker on the target's effect
 * handler. It lets only Damage effects through and accepts every effect group subtype. Blocked
 * effects trigger no extra action.
 */
using UnityEngine;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
	[CreateAssetMenu(fileName = "BarrierKeyword", menuName = "Entities/Keywords/Barrier")]
	public class BarrierKeyword : KeywordBase
	{
		#region METHODS
		protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
		{
			return new BarrierKeywordImplementation(this, _implementationData);
		}
		#endregion
	}

	public class BarrierKeywordImplementation : KeywordImplementation<BarrierKeyword>, IEffectBlocker
	{
		#region CONSTRUCTORS
		public BarrierKeywordImplementation(BarrierKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
		{
		}
		#endregion

		#region INTERFACES
		//===IEffectBlocker===     
		public bool bCanApplyEffect(EntityEffectDataEnums.EffectType _effectType)
		{
			// Damage is the only effect type that passes; every other EffectType returns false.
			if (_effectType == EntityEffectDataEnums.EffectType.Damage)
			{
				return (true);
			}
			return (false);
		}

		/// <summary>
		/// No filtering happens at group level; only the effect type decides.
		/// </summary>
		public bool bCanApplyEffectGroupSubType(EntityEffectGroup.EffectGroupSubType _eSubType)
		{
			return (true);
		}

		public void OnPreventedEffect(IEntityEffectHandler _IEntityEffectHandler)
		{
			// No actions are performed when an effect is blocked by Barrier.
		}
		//==================

		protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
		{
			// Registers this implementation instance, the same reference removal passes; the
			// handler is fetched without a presence check.
			_entityTarget.SubComponent<EntityEffectHandler>().AddEffectBlocker(this);
		}

		protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
		{
			_entityTarget.SubComponent<EntityEffectHandler>().RemoveEffectBlocker(this);
		}
		#endregion
	}
}
