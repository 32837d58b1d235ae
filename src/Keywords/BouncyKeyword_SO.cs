/*
 * A keyword that swaps the target's collision material for a bouncy one and blocks effect groups
 * flagged as Collision. Apply registers the blocker, then caches the collision handler and sets
 * the material. Removal unregisters the blocker and, through the cached handler, resets the
 * material to the project default from PhysicsConstants.
 */
using UnityEngine;
using ELLEDEX.GameConstants;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.Keywords
{
	[CreateAssetMenu(fileName = "BouncyKeyword", menuName = "Entities/Keywords/Bouncy")]
	public class BouncyKeyword : KeywordBase
	{
		#region FIELDS
		[SerializeField] private PhysicsConstants m_physicsConstants;
		[SerializeField] private PhysicMaterial m_bouncyPhysicsMaterial;
		#endregion

		#region PROPERTIES
		public PhysicsConstants PhysicsConstants => m_physicsConstants;

		public PhysicMaterial BouncyPhysicsMaterial => m_bouncyPhysicsMaterial;
		#endregion

		#region METHODS
		protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
		{
			return new BouncyKeywordImplementation(this, _implementationData);
		}
		#endregion
	}

	public class BouncyKeywordImplementation : KeywordImplementation<BouncyKeyword>, IEffectBlocker
	{
		#region FIELDS
		/// <summary>
		/// Filled by bTryGetSubComponent at apply and reused at removal; it stays null when the
		/// target had no handler, which skips the reset.
		/// </summary>
		private EntityCollisionHandler m_collisionHandler;
		#endregion

		#region CONSTRUCTORS
		public BouncyKeywordImplementation(BouncyKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
		{
		}
		#endregion

		#region INTERFACES
		//===IEffectBlocker===     
		public bool bCanApplyEffect(EntityEffectDataEnums.EffectType _effectType)
		{
			// Every effect type passes; filtering is done only by group subtype.
			return (true);
		}

		public bool bCanApplyEffectGroupSubType(EntityEffectGroup.EffectGroupSubType _eSubType)
		{
			// HasFlag is true whenever the Collision bits are present, so a combined subtype such
			// as Collision plus another flag is blocked too.
			if (_eSubType.HasFlag(EntityEffectGroup.EffectGroupSubType.Collision))
			{
				return (false);
			}

			return (true);
		}

		public void OnPreventedEffect(IEntityEffectHandler _IEntityEffectHandler)
		{
			// No actions are performed when an effect is blocked by Bouncy.
		}
		//==================
		protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
		{
			_entityTarget.SubComponent<EntityEffectHandler>().AddEffectBlocker(this);

			if (_entityTarget.bTryGetSubComponent(out m_collisionHandler))
			{
				// Only reached when the out parameter found a handler.
				m_collisionHandler.SetMaterial(Keyword.BouncyPhysicsMaterial);
			}
		}

		protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
		{
			_entityTarget.SubComponent<EntityEffectHandler>().RemoveEffectBlocker(this);

			if (m_collisionHandler != null)
			{
				// Sets the default material from PhysicsConstants, not whatever material the
				// entity had before apply.
				m_collisionHandler.SetMaterial(Keyword.PhysicsConstants.EntityDefaultPhysicsMaterial);
			}
		}
		#endregion
	}
}
