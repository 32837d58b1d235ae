using System;
using UnityEngine;

namespace ELLEDEX.World
{
	/// <summary>
	/// The spawn points of a room for both players and their companions. It turns into the
	/// teleportation data of those points where a teleport is asked for.
	/// </summary>
	[Serializable]
	public struct WorldRoomSpawnData
	{
		[SerializeField]
		private Transform m_tPlayer1Spawn;
		[SerializeField]
		private Transform m_tPlayer1CompanionSpawn;
		[SerializeField]
		private Transform m_tPlayer2Spawn;
		[SerializeField]
		private Transform m_tPlayer2CompanionSpawn;

		public WorldRoomSpawnData(Transform _tPlayer1Spawn, Transform _tPlayer1CompanionSpawn, Transform _tPlayer2Spawn, Transform _tPlayer2CompanionSpawn)
		{
			m_tPlayer1Spawn = _tPlayer1Spawn;
			m_tPlayer1CompanionSpawn = _tPlayer1CompanionSpawn;
			m_tPlayer2Spawn = _tPlayer2Spawn;
			m_tPlayer2CompanionSpawn = _tPlayer2CompanionSpawn;
		}

		public Transform tPlayer1Spawn => m_tPlayer1Spawn;
		public Transform tPlayer1CompanionSpawn => m_tPlayer1CompanionSpawn;
		public Transform tPlayer2Spawn => m_tPlayer2Spawn;
		public Transform tPlayer2CompanionSpawn => m_tPlayer2CompanionSpawn;

		/// <summary>
		/// Every spawn point must be set, the second player's included, even in single player.
		/// </summary>
		public static implicit operator WorldTeleportationData(WorldRoomSpawnData _spawnData)
		{
			return new WorldTeleportationData
			{
				m_v3TeleportPosP1 = _spawnData.m_tPlayer1Spawn.position,
				m_v3TeleportPosP1Companion = _spawnData.m_tPlayer1CompanionSpawn.position,
				m_v3TeleportPosP2 = _spawnData.m_tPlayer2Spawn.position,
				m_v3TeleportPosP2Companion = _spawnData.m_tPlayer2CompanionSpawn.position,
				m_qTeleportRotationP1 = _spawnData.m_tPlayer1Spawn.rotation,
				m_qTeleportRotationP1Companion = _spawnData.m_tPlayer1CompanionSpawn.rotation,
				m_qTeleportRotationP2 = _spawnData.m_tPlayer2Spawn.rotation,
				m_qTeleportRotationP2Companion = _spawnData.m_tPlayer2CompanionSpawn.rotation,
			};
		}
	}
}
