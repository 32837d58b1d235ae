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
		/// The data sheet of an entity a player can take over: an enemy without contact damage
		/// that is destroyed on defeat.
		/// </summary>
		public static EntityDataSheet CreatePossessableDataSheet(string _strName, float _fHealth)
		{
			return CreateDataSheet(_strName, Affiliation.Enemy, _fHealth, true);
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
