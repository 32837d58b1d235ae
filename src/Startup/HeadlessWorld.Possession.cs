using System;
using System.Linq;
using System.Reflection;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.GameConstants;
using ELLEDEX.Keywords;
using ELLEDEX.SceneManagement;
using UnityEngine;
using static ELLEDEX.Entities.EntityDataEnums;
using Constants = ELLEDEX.GameConstants.GameConstants;

namespace ELLEDEX.Startup
{
	public static partial class HeadlessWorld
	{
		/// <summary>
		/// An effect group that, applied by a player's entity to another entity, gives that player
		/// control of it for _fDuration seconds through the Possessed keyword.
		/// </summary>
		public static EntityEffectGroup CreatePossessionEffectGroup(string _strName, float _fDuration)
		{
			return CreateKeywordEffectGroup(_strName, _fDuration, CreateAsset<PossessedKeyword>(_strName + "Keyword"));
		}

		/// <summary>
		/// The effect group that makes an entity the companion of the player whose entity applies
		/// it (the spawner gives it to the companions it spawns): the Companion keyword, lasting
		/// until it is removed. Set in the effect constants unless one is there.
		/// </summary>
		public static EntityEffectGroup SetCompanionEffectGroup()
		{
			EffectConstants effectConstants = Constants.Instance.EffectConstants;
			if (effectConstants.CompanionEffectGroup == null)
			{
				KeywordEffectGroupEntry entry = CreateEffectEntry<KeywordEffectGroupEntry, EntityKeywordEffectData>(EntityEffectDataEnums.EffectType.Keyword, EntityEffectDataEnums.EffectTiming.Continuous);
				entry.Effect.liApplyKeywords.Add(new KeywordParameterPair { m_keyword = CreateAsset<CompanionKeyword>("CompanionKeyword") });
				Set(effectConstants, "m_companionEffectGroup", CreateEffectGroup("Companion", EntityEffectDataEnums.DurationType.Persistent, 0f, entry));
			}
			return effectConstants.CompanionEffectGroup;
		}

		/// <summary>
		/// The data sheet of an entity a player can take over: an enemy without contact damage
		/// that is destroyed on defeat.
		/// </summary>
		public static EntityDataSheet CreatePossessableDataSheet(string _strName, float _fHealth)
		{
			return CreateDataSheet(_strName, Affiliation.Enemy, _fHealth, true);
		}

		/// <summary>
		/// Gives the prefab the player spawner spawns from, and player 0's body if there is one, a
		/// sub component of type T that the game's player prefab carries (possession of another
		/// entity switches the interaction component off; a defeated player's artifacts are
		/// cleared from the artifact component). Returns the body's component.
		/// </summary>
		public static T AddPlayerSubComponent<T>() where T : EntitySubComponent
		{
			AddSubComponent<T>((Entity)typeof(PlayerEntitySpawner).GetField("p_playerEntity", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PlayerEntitySpawner.Instance));
			Entity player = GetPlayerEntity(0);
			return player == null ? null : AddSubComponent<T>(player);
		}

		/// <summary>
		/// Adds a sub component of type T to the entity unless it has one. A spawned entity takes
		/// it in as at its awake, initialization and possession.
		/// </summary>
		private static T AddSubComponent<T>(Entity _entity) where T : EntitySubComponent
		{
			T subComponent = _entity.GetComponent<T>();
			if (subComponent != null)
			{
				return subComponent;
			}

			subComponent = Add<T>(_entity.gameObject);
			Type mainType = typeof(EntityMainComponent<IEntitySubComponent>);
			EntitySubComponent[] arSubComponents = (EntitySubComponent[])mainType.GetField("m_arSubComponents", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_entity);
			Set(_entity, "m_arSubComponents", arSubComponents.Append(subComponent).ToArray());
			Wire(_entity.gameObject);
			if (_entity.bInitialized)
			{
				mainType.GetMethod("InitDictionary", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_entity, null);
				subComponent.SetMainComponent(_entity);
				subComponent.InitializeSubComponent();
				subComponent.OnEntityInitialized();
				subComponent.OnAfterEntitySubComponentsInitialized();
				if (_entity.bIsPossessed)
				{
					subComponent.OnPossessEntity(_entity.EntityController);
				}
			}
			return subComponent;
		}

		/// <summary>
		/// Gives the entity constants the effect group entities that stay after defeat receive
		/// (one that lasts until it is removed and does nothing else), unless one is set already.
		/// </summary>
		public static void SetDefeatedEffectGroup()
		{
			EntityConstants entityConstants = Constants.Instance.EntityConstants;
			if (entityConstants.DefeatedEffectGroup == null)
			{
				EntityEffectGroup effectGroup = CreateAsset<EntityEffectGroup>("Defeated");
				Set(effectGroup, "m_eDurationType", EntityEffectDataEnums.DurationType.Persistent);
				Set(entityConstants, "m_defeatedEffectGroup", effectGroup);
			}
		}

		/// <summary>
		/// The random seed manager of the core scene, which drops draw from (a defeated player
		/// drops what it carries), unless one is there.
		/// </summary>
		public static RandomSeedManager CreateRandomSeedManager()
		{
			if (RandomSeedManager.Instance == null)
			{
				Add<RandomSeedManager>(new GameObject("RandomSeedManager"));
			}
			return RandomSeedManager.Instance;
		}

		/// <summary>
		/// Lets the level answer the defeat of all players as the dungeon does, with its scene
		/// operation reduced to nothing: the spawner's respawn callback runs at once.
		/// </summary>
		public static void RespawnPlayersWhenAllDefeated()
		{
			PlayerEntitySpawner.s_OnAllPlayersDefeatedEvent -= OnAllPlayersDefeated;
			PlayerEntitySpawner.s_OnAllPlayersDefeatedEvent += OnAllPlayersDefeated;
		}

		private static void OnAllPlayersDefeated(UnitySceneManager.SceneOperationFinishedEvent _respawnCallback)
		{
			_respawnCallback();
		}
	}
}
