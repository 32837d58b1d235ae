/*
 * A keyword that turns an AI entity into the companion of the player who owns the keyword effect.
 * Apply needs a live target with an AI agent and AI data, plus an owner with a player controller;
 * any missing piece makes it return early. It then links the companion, adds walkable tag 1, sets
 * affiliation and companion flags, scales and refills health, adds a movement override, broadcasts
 * an event and subscribes to combat changes. The combat handler toggles the movement override.
 * Removal undoes most of this through fields cached by apply.
 */
using UnityEngine;
using ELLEDEX.GameState;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using static ELLEDEX.Entities.SubComponents.Damage;
using ELLEDEX.Entities.PossessionSystem;
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.Keywords
{
	[CreateAssetMenu(fileName = "CompanionKeyword", menuName = "Entities/Keywords/Companion")]
	public class CompanionKeyword : KeywordBase
	{
		#region FIELDS
		/// <summary>
		/// Multiplies the data sheet's max health; the default 2 doubles it.
		/// </summary>
		[SerializeField, Tooltip("The companions max base health is modified by this value.")] private float m_fBaseHealthModifier = 2f;
		#endregion

		#region PROPERTIES
		public float fBaseHealthModifier => m_fBaseHealthModifier;
		#endregion

		#region METHODS
		protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
		{
			return new CompanionKeywordImplementation(this, _implementationData);
		}
		#endregion
	}

	public class CompanionKeywordImplementation : KeywordImplementation<CompanionKeyword>
	{
		#region FIELDS
		/// <summary>
		/// Cached at apply and read at removal, which uses these fields rather than its own
		/// parameter.
		/// </summary>
		private Entity m_entityTarget;
		private Entity m_entityOwner;
		private EntityAIAgent m_aiAgent;
		#endregion

		#region CONSTRUCTORS
		public CompanionKeywordImplementation(CompanionKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData)
		{
		}
		#endregion

		#region METHODS
		protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
		{
			m_entityTarget = _entityTarget;
			// The target is stored before this check; m_entityOwner is still unset when apply
			// returns here, which makes removal's guard return.
			if (m_entityTarget == null || _entityTarget.bTryGetSubComponent(out m_aiAgent) == false || m_entityTarget.bDefeated || m_entityTarget.DataSheetInstance.EntityAIDataInstance == null)
			{
				return;
			}

			// The owner is the entity behind the keyword effect implementation that applied this
			// keyword.
			m_entityOwner = ImplementationData.m_keywordEffectImplementation.EntityOwner;
			if (m_entityOwner == null)
			{
				return;
			}

			PlayerEntityController playerController = m_entityOwner.PlayerEntityController;
			if (playerController == null)
			{
				return;
			}

			// Apply reaches the companion through the owner's PlayerEntityController; removal
			// instead looks it up by player id.
			playerController.SetEntityCompanion(_entityTarget);
			// The same tag value is removed at removal.
			m_aiAgent.AgentPath.AddWalkableTag(1);
			m_entityTarget.SetEntityAffiliation(EntityDataEnums.Affiliation.PlayerAlly);
			m_entityTarget.SetCompanion(true);
			// fGetMaxHealth depends on co-op mode. With a modifier of 2 and a sheet max of 50, the
			// instance max becomes 100.
			m_entityTarget.DataSheetInstance.SetMaxHealth(Keyword.fBaseHealthModifier * m_entityTarget.DataSheet.fGetMaxHealth(GameStateManager.bPlayingCoop));
			// Runs after SetMaxHealth so the reset uses the scaled maximum.
			m_entityTarget.ResetEntityHealth(EntityHealth.HealthType.Health);

			// Added with the same pattern and value that the combat handler and removal pass.
			m_entityTarget.AddMovementPatternOverride(m_entityTarget.DataSheet.PlayerMovementPattern, 1);
			UnityEventManager<EntityEvent>.Instance.TriggerEvent(new EntityBecameCompanionEvent(m_entityTarget));

			// Subscribed only after every check passed; removal unsubscribes.
			EntityManager.OnPlayerCombatStateChanged += OnPlayerCombatStateChanged;
		}

		/// <summary>
		/// In combat the player movement override is dropped; once combat ends it is added back.
		/// </summary>
		private void OnPlayerCombatStateChanged(bool _bPlayerInCombat)
		{
			if (_bPlayerInCombat)
			{
				m_entityTarget.RemoveMovementPatternOverride(m_entityTarget.DataSheet.PlayerMovementPattern, 1);
			}
			else
			{
				m_entityTarget.AddMovementPatternOverride(m_entityTarget.DataSheet.PlayerMovementPattern, 1);
			}
		}

		private void OnPathfindingGridAdjusted()
		{
		}

		protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
		{
			// A null m_entityOwner means apply never got past its owner lookup, so there is
			// nothing to undo.
			if (m_entityTarget == null || m_entityOwner == null)
			{
				return;
			}

			PlayerEntityController playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(m_entityOwner.iPlayerId);
			if (playerController == null)
			{
				return;
			}

			// Restores the unscaled sheet maximum; unlike apply, current health is not reset.
			m_entityTarget.DataSheetInstance.SetMaxHealth(m_entityTarget.DataSheet.fGetMaxHealth(GameStateManager.bPlayingCoop));
			m_aiAgent.AgentPath.RemoveWalkableTag(1);
			playerController.ClearEntityCompanion();
			m_entityTarget.SetCompanion(false);

			m_entityTarget.RemoveMovementPatternOverride(m_entityTarget.DataSheet.PlayerMovementPattern, 1);
			// Unsubscribing ends the override toggling for this implementation.
			EntityManager.OnPlayerCombatStateChanged -= OnPlayerCombatStateChanged;
		}
		#endregion
	}
}
