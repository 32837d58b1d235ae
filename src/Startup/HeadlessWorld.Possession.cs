using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.GameConstants;
using ELLEDEX.Keywords;
using ELLEDEX.SceneManagement;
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
		/// it; the world's effect constants hold it (CreateGameConstants).
		/// </summary>
		public static EntityEffectGroup SetCompanionEffectGroup()
		{
			return Constants.Instance.EffectConstants.CompanionEffectGroup;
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
		/// Player 0's sub component of type T (the player prefab carries the interaction and
		/// artifact components the game's player prefab has), or null without a body.
		/// </summary>
		public static T AddPlayerSubComponent<T>() where T : EntitySubComponent
		{
			return GetPlayerEntity(0)?.GetComponent<T>();
		}

		/// <summary>
		/// The effect group entities that stay after defeat receive; the world's entity constants
		/// hold it (CreateGameConstants).
		/// </summary>
		public static void SetDefeatedEffectGroup()
		{
		}

		/// <summary>
		/// The random seed manager of the core scene, which drops draw from (a defeated player
		/// drops what it carries).
		/// </summary>
		public static RandomSeedManager CreateRandomSeedManager()
		{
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
