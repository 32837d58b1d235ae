/*
 * Editor-created asset holding one projectile's configuration, which Projectile reads when it
 * spawns, moves, collides and recycles. Fields are serialized privately and exposed only through
 * read-only properties.
 */
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using ELLEDEX.Audio;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.GameConstants;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.EntityAbilities.Projectiles
{
	[CreateAssetMenu(fileName = "ProjectileData_", menuName = "Entities/Abilities/Projectile/ProjectileData")]
	public class ProjectileData : ScriptableObject
	{
		/// <summary>
		/// Pooled visual that Projectile spawns as a child when the prefab has none; it is also the
		/// pool key for recycling that visual.
		/// </summary>
		[SerializeField] private ProjectileVisual m_projectileVisual;

		public ProjectileVisual ProjectileVisual => m_projectileVisual;

		/// <summary>
		/// Pool key for both spawning and recycling the projectile.
		/// </summary>
		[SerializeField] private Projectile p_projectile;

		public Projectile ProjectilePrefab => p_projectile;

		[SerializeField] private AutoRecycleParticleSystem m_onHitVfx;
		public AutoRecycleParticleSystem OnHitVfx => m_onHitVfx;

		[SerializeField] private Audio3DSettings m_audio3dSettings;
		public Audio3DSettings Audio3dSettings => m_audio3dSettings;

		[SerializeField] private AudioClipData m_onSpawnSfx;
		public AudioClipData OnSpawnSfx => m_onSpawnSfx;
		
		[SerializeField] private AudioClipData m_onHitSfx;
		public AudioClipData OnHitSfx => m_onHitSfx;
		
		[SerializeField] private AudioClipData m_onDestroySfx;
		public AudioClipData OnDestroySfx => m_onDestroySfx;

		/// <summary>
		/// Number of projectiles SpawnProjectile creates per use. At 1, the fixed spread is not
		/// applied.
		/// </summary>
		[SerializeField] private int m_iProjectileAmount = 1;
		
		/// <summary>
		/// Added in world space to the spawn point, without rotation.
		/// </summary>
		[SerializeField] private Vector3 m_v3SpawnPositionOffset;
		public Vector3 v3SpawnPositionOffset => m_v3SpawnPositionOffset;
		
		[SerializeField] private ProjectileMovementData m_movementData;
		public ProjectileMovementData MovementData => m_movementData;
		
		/// <summary>
		/// Seconds before timeout; 0 or less disables it. Also the denominator when sampling the
		/// speed curves.
		/// </summary>
		[SerializeField] private float m_fLifeTime;
		public float fLifeTime => m_fLifeTime;

		[SerializeField] private bool m_bExplodeOnLifetimeEnd;
		public bool bExplodeOnLifetimeEnd => m_bExplodeOnLifetimeEnd;
		
		[SerializeField] private bool m_bCannotBeReflected;
		public bool bCannotBeReflected => m_bCannotBeReflected;
		
		[SerializeField] private bool m_bCollideWithFloor;
		public bool bCollideWithFloor => m_bCollideWithFloor;
		
		/// <summary>
		/// FormerlySerializedAs lets assets saved under m_bPiercing load into this field.
		/// </summary>
		[SerializeField, FormerlySerializedAs("m_bPiercing")] private bool m_bPierceEntities;
		public bool bPierceEntities => m_bPierceEntities;
		
		/// <summary>
		/// Has an effect only with entity piercing. Without it, Projectile records hit entities so
		/// each one is hit once.
		/// </summary>
		[SerializeField, Tooltip("If true, entities can be hit multiple times by one projectile.")]
		private bool m_bEnableMultipleHits;
		public bool bEnableMultipleHits => m_bEnableMultipleHits;
		
		[SerializeField] private bool m_bPierceObstacles;
		public bool bPierceObstacles => m_bPierceObstacles;

		private bool bShowFixedSpreadAngle => m_iProjectileAmount > 1;
		private bool bHasProjectileVisual => m_projectileVisual != null;
		private bool bHasProjectilePrefab => p_projectile != null;
		private bool bHasMovementData => m_movementData != null;
		private bool bHasLifeTime => m_fLifeTime > 0;

		/// <summary>
		/// When set, the normalized direction below replaces any aim at the target.
		/// </summary>
		[SerializeField] private bool m_bUseAxisAlignedDirection;
		public bool bUseAxisAlignedDirection => m_bUseAxisAlignedDirection;
		
		[SerializeField] private Vector3 m_v3AxisAlignedDirection;
		public Vector3 v3AxisAlignedDirection => m_v3AxisAlignedDirection;
		
		/// <summary>
		/// Total arc in degrees across all projectiles: with 3 projectiles and 60, they fly at -30,
		/// 0 and +30 degrees.
		/// </summary>
		[SerializeField] private float m_fFixedSpreadAngle;
		
		/// <summary>
		/// Projectile.fCalculateDeviation combines this with the max to give a magnitude between
		/// them on either side; for example, min 5 and max 15 give ±5 to ±15 degrees.
		/// </summary>
		[SerializeField, Tooltip("The minimum angle deviation. Optional: Can be left as 0, then only the max deviation is used.")]
		private float m_fMinRandomAngleDeviation;
		
		[SerializeField, Tooltip("Adds a random angle deviation to projectiles. Value is a range from negative fRandomAngleDeviation to positive fRandomAngleDeviation")]
		private float m_fRandomAngleDeviation;
		
		public int iProjectileAmount => m_iProjectileAmount;
		public float fFixedSpreadAngle => m_fFixedSpreadAngle;
		public float fMinRandomAngleDeviation => m_fMinRandomAngleDeviation;
		public float fMaxRandomAngleDeviation => m_fRandomAngleDeviation;
	}
}
