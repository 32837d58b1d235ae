/*
 * A keyword that makes its target immaterial. When the target has an effect handler, the
 * implementation also registers itself as a blocker that rejects Physics effects. Removal
 * unregisters the blocker and sets the immaterial flag back to false.
 */
using UnityEngine;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
	[CreateAssetMenu(fileName = "CollisionlessKeyword", menuName = "Entities/Keywords/Collisionless")]
	public class CollisionlessKeyword : KeywordBase
	{
		#region METHODS
		protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
		{
			return new CollisionlessKeywordImplementation(this, _implementationData);
		}
		#endregion
	}

	public class CollisionlessKeywordImplementation : KeywordImplementation<CollisionlessKeyword>, IEffectBlocker
	{
		#region CONSTRUCTORS
		public CollisionlessKeywordImplementation(CollisionlessKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
		{
		}
		#endregion

		#region INTERFACES
		//===IEffectBlocker===     
		public bool bCanApplyEffect(EntityEffectDataEnums.EffectType _effectType)
		{
			// Every effect type except Physics passes.
			return (_effectType != EntityEffectDataEnums.EffectType.Physics);
		}

		public bool bCanApplyEffectGroupSubType(EntityEffectGroup.EffectGroupSubType _eSubType)
		{
			// No filtering by group subtype.
			return (true);
		}

		public void OnPreventedEffect(IEntityEffectHandler _IEntityEffectHandler)
		{
			// No actions are performed when an effect is blocked by Collisionless.
		}
		//==================

		protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
		{
			// The Try variant lets entities without an effect handler still become immaterial.
			if (_entityTarget.bTryGetSubComponent(out EntityEffectHandler effectHandler))
			{
				effectHandler.AddEffectBlocker(this);
			}

			// Runs whether or not a handler was found.
			_entityTarget.SetImmaterial(true);
		}

		protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
		{
			if (_entityTarget.bTryGetSubComponent(out EntityEffectHandler effectHandler))
			{
				effectHandler.RemoveEffectBlocker(this);
			}

			// Writes false rather than a value saved at apply.
			_entityTarget.SetImmaterial(false);
		}
		#endregion
	}
}
