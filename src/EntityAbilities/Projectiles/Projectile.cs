/*
 * Spawns pooled projectiles for an ability use, moves them each frame, and turns their hits into
 * pooled ability areas. SpawnProjectile picks a target and direction for each projectile, applies
 * spread, takes a Projectile from the pooler and calls InitializeProjectile. Update and
 * OnTriggerEnter do nothing until InitializeProjectile has run. Update moves the projectile with
 * the owner's delta time and counts its lifetime. OnTriggerEnter filters colliders and calls
 * Explode, which spawns an area and, unless the projectile pierces, calls DestroyProjectile to
 * return the projectile and its visual to their pools. Reflect swaps owner, direction and
 * affiliation mid-flight.
 */
using System;
using System.Collections.Generic;
using LB_ObjectPooling.Unity;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Audio;
using ELLEDEX.AbilityArea;
using ELLEDEX.AbilityStateMachine;
using ELLEDEX.Entities;
using static ELLEDEX.Entities.EntityDataEnums;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAffiliations;
using ELLEDEX.GameConstants;
using WelroRix.Unity.Extensions;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.Projectiles
{
	public class Projectile : MonoBehaviour, IEntityDependency
	{
		private EntityConstants m_entityConstants;
		private ProjectileSpawnData m_projectileSpawnData;
		private Affiliation m_eOwnerAffiliation;
		private ProjectileData m_projectileData;
		[Watch] private ProjectileVisual m_projectileVisual;
		private bool m_bInitialized;
		private bool m_bIsDestroyed;
		private AbilityUsageData m_abilityUsageData;
		private float m_fTimeAlive;
		private AbilityAreaObject m_abilityAreaInstance;
		/// <summary>
		/// Entities already hit. The set exists only for piercing projectiles without multiple hits
		/// and is null otherwise, which matches the early return in bCanHitEntity.
		/// </summary>
		private HashSet<Entity> m_hashHitEntities;

		/// <summary>
		/// Raised when the projectile times out, explodes into its final hit, or is reflected.
		/// InitializeProjectile replaces any earlier subscriber, and DestroyProjectile clears it.
		/// </summary>
		public event Action<Projectile> OnProjectileOwnerChanged;

		public bool bHasBeenReflected { get; private set; }
		public bool bCanBeReflected => !m_projectileData.bCannotBeReflected;

		/// <summary>
		/// Shared by every projectile's tracking box cast, so at most 16 hits are seen per cast.
		/// </summary>
		private static RaycastHit[] s_arEntityTrackBuffer = new RaycastHit[16];
		/// <summary>
		/// Every SpawnProjectile call reuses this list, so the next call overwrites the list it
		/// returns; callers that keep the references must copy it.
		/// </summary>
		public static List<Projectile> s_liSpawnedProjectiles = new List<Projectile>();

		public static List<Projectile> SpawnProjectile(
			IAbilityHandler _abilityHandler,
			AbilityUsageData _abilityUsageData,
			Transform _tSpawnPoint,
			Action<Projectile> _OnProjectileOwnerChangedCallback = null,
			Transform _tIgnoreTransform = null,
			EntityArtifacts _entityArtifacts = null)
		{
			// Old slots are nulled rather than removed. If this call spawns fewer projectiles than
			// the previous one, the trailing slots stay null in the returned list.
			ResetStaticProjectileList();

			int iProjectileAmount = _abilityUsageData.GetProjectileDataByPowerlevel().iProjectileAmount;

			for (int i = 0; i < iProjectileAmount; i++)
			{
				Projectile projectile = SpawnSingleProjectile(
					_abilityHandler,
					_abilityUsageData,
					_tSpawnPoint,
					_OnProjectileOwnerChangedCallback,
					_tIgnoreTransform,
					_entityArtifacts,
					i,
					iProjectileAmount);
				
				// Existing slots are overwritten first; a projectile is appended only when the
				// list is shorter than its index.
				if (s_liSpawnedProjectiles.Count > i)
				{
					s_liSpawnedProjectiles[i] = projectile;
				}
				else
				{
					s_liSpawnedProjectiles.Add(projectile);
				}
			}

			return s_liSpawnedProjectiles;
		}

		private static void ResetStaticProjectileList()
		{
			for (int i = 0; i < s_liSpawnedProjectiles.Count; i++)
			{
				s_liSpawnedProjectiles[i] = null;
			}
		}

		private static Projectile SpawnSingleProjectile(
			IAbilityHandler _abilityHandler,
			AbilityUsageData _abilityUsageData,
			Transform _tSpawnPoint,
			Action<Projectile> _OnProjectileOwnerChangedCallback,
			Transform _tIgnoreTransform,
			EntityArtifacts _entityArtifacts,
			int _iProjectileIndex,
			int _iTotalProjectileAmount)
		{
			ProjectileSpawnData spawnData = new ProjectileSpawnData(
				_abilityHandler,
				MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.AbilityAreaPrefab,
				_tIgnoreTransform,
				_iProjectileIndex,
				_iTotalProjectileAmount);
			spawnData.m_abilityUsageData = _abilityUsageData;
			
			Vector3 v3SpawnDirection = Vector3.zero;

			// The handler may fill v3SpawnDirection through ref even when it returns no target.
			// That direction is then used for the tracking search and as the fallback aim.
			spawnData.m_tProjectileTarget = _abilityHandler.tGetProjectileTarget(_abilityUsageData, ref v3SpawnDirection);
			
					
			// The tracking search runs only when homing is on and the handler returned no target.
			// A target from the handler needs no search.
			bool bIsTrackingEnabled = spawnData.m_tProjectileTarget == null && spawnData.m_abilityUsageData.TargetingData.m_projectileData.MovementData.bHoming;
			
			if (spawnData.m_tProjectileTarget != null)
			{
				v3SpawnDirection = spawnData.m_tProjectileTarget.position - _tSpawnPoint.position;
			}
			else if(bIsTrackingEnabled)
			{	
				// Takes the first visible entity from a box cast along the handler's direction. If
				// none is found, the projectile keeps that direction and flies with no target.
				Entity eClosestEntity = FindClosestEntityToMoveDirection(_tSpawnPoint.position, v3SpawnDirection, _tIgnoreTransform);
				spawnData.m_tProjectileTarget = eClosestEntity?.tVisualCenterAnchor;
				
				if (spawnData.m_tProjectileTarget != null)
				{
					v3SpawnDirection = spawnData.m_tProjectileTarget.position - _tSpawnPoint.position;
				}
			}

			// Alter spawn direction
			ProjectileData projectileData = _abilityUsageData.GetProjectileDataByPowerlevel();
			
			// An axis-aligned direction overrides any aim at the target, but the target is still
			// stored for homing. If the direction is still zero at this point, the spawn point's
			// forward is used.
			if (projectileData.bUseAxisAlignedDirection)
			{
				v3SpawnDirection = projectileData.v3AxisAlignedDirection.normalized;
			}
			else if (v3SpawnDirection == Vector3.zero)
			{
				v3SpawnDirection = _tSpawnPoint.forward;
			}
			
			v3SpawnDirection = CalculateProjectileSpread(v3SpawnDirection, _iProjectileIndex, projectileData);

						
			spawnData.m_v3SpawnDirection = v3SpawnDirection;
			// The offset is added in world space and does not rotate with the spawn point.
			Vector3 v3SpawnPosition = _tSpawnPoint.position + projectileData.v3SpawnPositionOffset;
			
			// The rotation faces the final direction after spread, and homing movement starts from
			// that forward.
			Projectile projectile = UnityObjectPooler.Spawn(projectileData.ProjectilePrefab, v3SpawnPosition, Quaternion.LookRotation(spawnData.m_v3SpawnDirection, Vector3.up));
			projectile.InitializeProjectile(spawnData, _OnProjectileOwnerChangedCallback, bIsTrackingEnabled, _entityArtifacts);
			return projectile;
		}

		/// <summary>
		/// Rotates the direction around world up. Example with 3 projectiles and fFixedSpreadAngle
		/// 60: the step is 60 / 2 = 30, so indices 0, 1 and 2 get -30, 0 and +30 degrees, each plus
		/// its own random deviation. With a fixed spread of 0, each projectile gets only its own
		/// deviation.
		/// </summary>
		private static Vector3 CalculateProjectileSpread(Vector3 _v3SpawnDirection, int _iProjectileIndex, ProjectileData _projectileData)
		{
			float fProjectileDeviation = fCalculateDeviation(_projectileData);
			
			// Only one projectile
			if (_projectileData.iProjectileAmount == 1)
			{
				if (fProjectileDeviation == 0)
				{
					return _v3SpawnDirection;
				}
				
				// Deviate the only one projectile
				return Quaternion.AngleAxis(fProjectileDeviation, Vector3.up) * _v3SpawnDirection;
			}
			
			// Fixed spread between projectiles
			if (_projectileData.fFixedSpreadAngle == 0)
			{
				return Quaternion.AngleAxis(fProjectileDeviation, Vector3.up) * _v3SpawnDirection;
			}
			
			float fAngleBetweenProjectiles = _projectileData.fFixedSpreadAngle / (_projectileData.iProjectileAmount - 1);
			
			return Quaternion.AngleAxis(-_projectileData.fFixedSpreadAngle / 2 + fAngleBetweenProjectiles * _iProjectileIndex + fProjectileDeviation, Vector3.up) * _v3SpawnDirection;
		}

		/// <summary>
		/// Returns an angle whose magnitude lies between min and max. Example: min 5 and max 15
		/// give a roll range of ±10, so a roll of 4 becomes 9 and a roll of -3 becomes -8. A roll
		/// of exactly 0 stays 0, because Sign(0) is 0.
		/// </summary>
		private static float fCalculateDeviation(ProjectileData _projectileData)
		{
			float fMaxDeviationAngle = _projectileData.fMaxRandomAngleDeviation - _projectileData.fMinRandomAngleDeviation;
			float fDeviationAngle = UnityEngine.Random.Range(-fMaxDeviationAngle, fMaxDeviationAngle);
			
			return fDeviationAngle + System.MathF.Sign(fDeviationAngle) * _projectileData.fMinRandomAngleDeviation;
		}
		
		/// <summary>
		/// Runs each time the pooler hands out this projectile, so every per-flight field is reset
		/// here.
		/// </summary>
		public void InitializeProjectile(ProjectileSpawnData _spawnData, Action<Projectile> OnProjectileDestroyedCallback, bool _bUpdateTargetWhileMoving, EntityArtifacts _entityArtifacts = null)
		{
			m_entityConstants = MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.EntityConstants;

			m_projectileSpawnData = _spawnData;

			m_projectileData = _spawnData.m_abilityUsageData.GetProjectileDataByPowerlevel();

			m_bIsDestroyed = false;
			
			m_abilityUsageData = _spawnData.m_abilityUsageData;

			// Plain assignment, not +=, drops any handler left over from an earlier use of this
			// pooled instance.
			OnProjectileOwnerChanged = OnProjectileDestroyedCallback;
			// Registers this projectile with the usage data. DestroyProjectile removes it again,
			// so the two calls must stay paired.
			m_abilityUsageData.AddDependency(this);
			
			m_eOwnerAffiliation = _spawnData.m_ownerAbilityHandler.eGetOwnerAffiliation();
			
			m_fTimeAlive = 0;
			
			if (m_projectileData.bPierceEntities && !m_projectileData.bEnableMultipleHits)
			{
				m_hashHitEntities = new HashSet<Entity>();
			}
			
			// Update and OnTriggerEnter return early until this flag is true.
			m_bInitialized = true;

			// Only spawn a new visual, if the prefab doesn't already has one assigned.
			if (m_projectileVisual == null)
			{
				ProjectileVisual visual = UnityObjectPooler.Spawn(m_projectileData.ProjectileVisual, transform.position, Quaternion.identity, transform);
				// Reset after spawning as a child, so the visual sits exactly on the projectile
				// whatever the pooled object's last transform was.
				visual.transform.localRotation = Quaternion.identity;
				visual.transform.localPosition = Vector3.zero;

				visual.OnSpawn();
				m_projectileVisual = visual;
			}

			PlayProjectileSfx(m_projectileData.OnSpawnSfx);
		}

		public void Update()
		{
			if (m_bIsDestroyed || !m_bInitialized)
			{
				return;
			}

			// Movement and lifetime both follow whatever delta time the owner reports.
			float fDeltaTime = m_projectileSpawnData.m_ownerAbilityHandler.fGetOwnerDeltaTime();

			HandleMovement(fDeltaTime);

			HandleLifeTime(fDeltaTime);
		}

		private void HandleLifeTime(float _fDeltaTime)
		{
			m_fTimeAlive += _fDeltaTime;
			// A lifetime of 0 or less means the projectile never times out.
			if (m_projectileData.fLifeTime > 0 && m_fTimeAlive >= m_projectileData.fLifeTime)
			{
				// Explode(null) always passes bCanHitEntity and destroys the projectile itself, so
				// no second destroy happens here.
				if (m_projectileData.bExplodeOnLifetimeEnd)
				{
					Explode(null);
					return;
				}

				OnProjectileOwnerChanged?.Invoke(this);
				DestroyProjectile();
			}
		}

		private void HandleMovement(float _fDeltaTime)
		{
			// Check if tracking is enabled
			if (m_projectileData.MovementData.bHoming)
			{
				if (m_projectileSpawnData.m_tProjectileTarget != null)
				{
					// Turns at most fGetTurnSpeed degrees per second toward the target, then
					// always moves along the current forward. A lost target just leaves the
					// heading unchanged.
					Quaternion qTargetRotation = Quaternion.LookRotation(m_projectileSpawnData.m_tProjectileTarget.position - transform.position, Vector3.up);

					transform.rotation = Quaternion.RotateTowards(transform.rotation, qTargetRotation, fGetTurnSpeed() * _fDeltaTime);
				}

				transform.position += transform.forward * fGetMoveSpeed() * fGetArcMoveSpeedMultiplier() * _fDeltaTime;
				return;
			}

			// Else use default forward movement
			transform.position = Vector3.MoveTowards(transform.position, transform.position + m_projectileSpawnData.m_v3SpawnDirection, fGetMoveSpeed() * fGetArcMoveSpeedMultiplier() * _fDeltaTime);
		}
		
		private float fGetTurnSpeed()
		{
			float fMultiplier = 1;
			
			if (m_projectileData.MovementData.bUseTurnSpeedMultiplier)
			{
				// Samples the curve at the fraction of lifetime elapsed; for example, 1 second of
				// a 4-second lifetime gives 0.25. Epsilon keeps a lifetime of 0 from dividing by
				// zero.
				fMultiplier = m_projectileData.MovementData.TurnSpeedMultiplier.Evaluate(m_fTimeAlive / Mathf.Max(m_projectileData.fLifeTime, Mathf.Epsilon));
			}
			
			return m_projectileData.MovementData.fTurnSpeed * fMultiplier;
		}
			
		private float fGetMoveSpeed()
		{
			float fMultiplier = 1;
			
			if (m_projectileData.MovementData.bUseMoveSpeedMultiplier)
			{
				fMultiplier = m_projectileData.MovementData.MoveSpeedMultiplier.Evaluate(m_fTimeAlive / Mathf.Max(m_projectileData.fLifeTime, Mathf.Epsilon));
			}
			
			return m_projectileData.MovementData.fMoveSpeed * fMultiplier;
		}

		/// <summary>
		/// Spreads projectile indices evenly over the curve's 0 to 1 range. With 3 projectiles the
		/// step is 0.5, so indices 0, 1 and 2 sample 0, 0.5 and 1. A single projectile returns 1,
		/// which also avoids dividing by zero.
		/// </summary>
		private float fGetArcMoveSpeedMultiplier()
		{
			if (!m_projectileData.MovementData.bUseArcBasedMoveSpeedMultiplier || m_projectileSpawnData.m_iTotalProjectileCount == 1)
			{
				return 1;
			}
			
			float fArcStepSize = 1.0f / (m_projectileSpawnData.m_iTotalProjectileCount - 1.0f);
			return m_projectileData.MovementData.ArcBasedMoveSpeedMultiplier.Evaluate(fArcStepSize * m_projectileSpawnData.m_iProjectileIndex);
		}

		/// <summary>
		/// Box-casts from a point offset along the direction, with half the configured box scale as
		/// half extents. Returns the first hit in buffer order whose collider has an
		/// EntityCollisionHandler, is not the ignored transform, and whose entity renderers are
		/// visible. The cast does not sort hits by distance.
		/// </summary>
		private static Entity FindClosestEntityToMoveDirection(Vector3 _v3Position, Vector3 _v3Direction, Transform _tIgnoreCollider = null)
		{
			// Normalizing makes the start offset and the cast range world-unit distances.
			_v3Direction.Normalize();
			
			int iHits = Physics.BoxCastNonAlloc(
				_v3Position + _v3Direction * MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.fProjectileTrackingOverlapStartOffset,
				MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.v3ProjectileTrackingBoxScale / 2f,
				_v3Direction,
				s_arEntityTrackBuffer,
				Quaternion.LookRotation(_v3Direction, Vector3.up),
				MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.fProjectileTrackingRange,
				MonoBehaviourSingleton<GameConstants.GameConstants>.Instance.AbilityConstants.ProjectileTrackingMask);

			if (iHits == 0)
			{
				return null;
			}

			for (int i = 0; i < iHits; i++)
			{
				if (s_arEntityTrackBuffer[i].collider.TryGetComponent(out EntityCollisionHandler entityCollisionHandler) && entityCollisionHandler.transform != _tIgnoreCollider && entityCollisionHandler.Entity.bRenderersVisible)
				{
					return entityCollisionHandler.Entity;
				}
			}

			return null;
		}

		private void OnTriggerEnter(Collider other)
		{
			// The ignore collider is set at spawn and replaced by Reflect, and it is compared by
			// transform.
			if (!m_bInitialized || m_bIsDestroyed ||other.transform == m_projectileSpawnData.m_tIgnoreCollider)
			{
				return;
			}
			
			if (bShouldIgnoreCollision(other))
			{
				return;
			}
			
			EntityCollisionHandler entityCollisionHandler = other.GetComponent<EntityCollisionHandler>();
			Entity entityHit = entityCollisionHandler?.Entity;
			
			// An entity whose disposition toward the owner's affiliation is not in the affected
			// set is passed through without exploding. Reflect changes the owner affiliation used
			// here.
			if (entityHit != null && !EntityDispositionHelper.bDispositionPresetHasFlag(m_abilityUsageData.TargetingData.m_eAffectedDispositions, MonoBehaviourSingleton<EntityManager>.Instance.eGetEntityDisposition(m_eOwnerAffiliation, entityHit.DataSheetInstance.eAffiliation)))
			{
				return;
			}
			
			// A static entity's obstacle, floor or wall collider counts as terrain, so the
			// projectile explodes without hitting that entity.
			if (entityHit != null && bTreatStaticEntityAsImpassableCollision(entityHit, other))
			{
				entityHit = null;
			}

			// Colliders without an entity always explode. For an entity, bOnProjectileHit, given
			// the closest point on its bounds, decides whether Explode runs.
			if (entityHit == null || entityHit.bOnProjectileHit(this, entityCollisionHandler.Collider.ClosestPointOnBounds(transform.position)))
			{
				Explode(entityHit);
			}
		}

		private bool bShouldIgnoreCollision(Collider _other)
		{
			if (!m_projectileData.bCollideWithFloor && m_entityConstants.FloorLayer.bHasLayer(_other.gameObject.layer))
			{
				return true;
			}
			
			if (m_projectileData.bPierceObstacles && m_entityConstants.ObstacleLayer.bHasLayer(_other.gameObject.layer))
			{
				return true;
			}
			
			// Ability area colliders are always passed through.
			if (m_entityConstants.AbilityAreaLayer.bHasLayer(_other.gameObject.layer))
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Only static entities can be treated as terrain; for them, any obstacle, floor or wall
		/// layer counts.
		/// </summary>
		private bool bTreatStaticEntityAsImpassableCollision(Entity _entityHit, Collider _other)
		{
			if (!_entityHit.DataSheetInstance.bIsStaticEntity)
			{
				return false;
			}
			
			if (m_entityConstants.ObstacleLayer.bHasLayer(_other.gameObject.layer))
			{
				return true;
			}
			
			if (m_entityConstants.FloorLayer.bHasLayer(_other.gameObject.layer))
			{
				return true;
			}
			
			if (m_entityConstants.WallLayer.bHasLayer(_other.gameObject.layer))
			{
				return true;
			}
			
			return false;
		}

		private void Explode(Entity _entityHit)
		{
			// A piercing projectile that has already hit this entity does nothing, so re-entering
			// the same entity causes no second hit.
			if (!bCanHitEntity(_entityHit))
			{
				return;
			}
			
			// Claims a new area from the pool for each hit. A piercing projectile can create
			// several areas, and this field keeps only the latest.
			m_abilityAreaInstance = UnityObjectPooler.ClaimObject(m_projectileSpawnData.p_abilityAreaPrefab);
			m_abilityAreaInstance.SetData(m_projectileSpawnData.m_ownerAbilityHandler,  m_projectileSpawnData.m_abilityUsageData, null);

			PlayOnHitEffects();
			
			// The area is placed at the hit entity's position, not the contact point. With no
			// entity, it uses the projectile's position.
			Vector3 v3EffectPosition = _entityHit != null ? _entityHit.transform.position : transform.position;
			
			m_abilityAreaInstance.transform.SetPositionAndRotation(v3EffectPosition, transform.rotation);
			m_abilityAreaInstance.gameObject.SetActive(true);
			m_abilityAreaInstance.Activate();

			// Only a piercing projectile that hit an entity survives. A terrain hit or a lifetime
			// explosion always ends it.
			if (_entityHit == null || (_entityHit && !m_projectileData.bPierceEntities))
			{
				OnProjectileOwnerChanged?.Invoke(this);
				
				DestroyProjectile();
			}
		}

		private bool bCanHitEntity(Entity _entityHit)
		{
			// Terrain hits, non-piercing projectiles and multi-hit projectiles are always allowed.
			// Otherwise HashSet.Add returns false for an entity already recorded.
			if (_entityHit == null || !m_projectileData.bPierceEntities || m_projectileData.bEnableMultipleHits)
			{
				return true;
			}
			
			if(m_hashHitEntities.Add(_entityHit))
			{
				return true;
			}
			
			return false;
		}

		private void PlayOnHitEffects()
		{
			PlayVisualEffects();
			PlayProjectileSfx(m_projectileData.OnHitSfx);
		}

		public void Reflect(IAbilityHandler _abilityHandler, Transform _tNewIgnoreCollider, IAbilityGetter _IReflectiveAbility)
		{
			// bCanBeReflected is not checked in this method.
			bHasBeenReflected = true;
			
			m_projectileSpawnData.m_tIgnoreCollider = _tNewIgnoreCollider;

			if (m_projectileSpawnData.m_tProjectileTarget != null)
			{
				// Asks the previous owner's handler for the reflect target, because the owner is
				// replaced only further down.
				m_projectileSpawnData.m_tProjectileTarget = m_projectileSpawnData.m_ownerAbilityHandler.tGetProjectileReflectTarget();
				m_projectileSpawnData.m_v3SpawnDirection = (m_projectileSpawnData.m_tProjectileTarget.position - transform.position).normalized;
			}
			else
			{
				// Without a target the projectile reverses. The flipped direction drives
				// non-homing movement, and transform.forward below drives homing.
				m_projectileSpawnData.m_v3SpawnDirection *= -1;
			}
			
			transform.forward = m_projectileSpawnData.m_v3SpawnDirection;
			
			// Raised while the projectile still holds its previous owner and affiliation.
			OnProjectileOwnerChanged?.Invoke(this); 
			m_projectileSpawnData.m_ownerAbilityHandler = _abilityHandler;
			m_eOwnerAffiliation = _abilityHandler.eGetOwnerAffiliation();
			
			// Records the reflecting ability on the usage data carried with the projectile.
			m_projectileSpawnData.m_abilityUsageData.IOriginalAbility = _IReflectiveAbility;
			
			// Reset Timer
			m_fTimeAlive = 0;
		}
		
		private void PlayVisualEffects()
		{
			GameplayVFXHelper.SpawnParticleSystem(m_projectileData.OnHitVfx, transform);
		}
		
		private void PlayProjectileSfx(AudioClipData _audioClip)
		{
			MonoBehaviourSingleton<GameplaySFXHelper>.Instance.PlayOneShot(_audioClip, m_projectileData.Audio3dSettings, m_projectileData);
		}
		
		/// <summary>
		/// Destroys the projectile without raising OnProjectileOwnerChanged, unlike the lifetime
		/// and explosion paths.
		/// </summary>
		public void ExternalDestroyProjectile()
		{
			DestroyProjectile();
		}

		/// <summary>
		/// Order matters. The destroy sound and both recycles read m_projectileData, so it is
		/// nulled last, and the spawn data is disposed before its reference is dropped.
		/// </summary>
		private void DestroyProjectile()
		{
			PlayProjectileSfx(m_projectileData.OnDestroySfx);
			
			m_projectileSpawnData.Dispose();
			m_projectileSpawnData = null;
			
			// Reset relevant references
			bHasBeenReflected = false;
			
			OnProjectileOwnerChanged = null;
			m_bIsDestroyed = true;
			m_bInitialized = false;
			m_abilityAreaInstance = null;
			
			m_abilityUsageData.RemoveDependency(this);
			m_abilityUsageData = null;
			
			// Recycle
			m_projectileVisual.transform.SetParent(null, true);
			m_projectileVisual.RecycleOnClear(m_projectileData.ProjectileVisual);
			
			m_projectileVisual = null;
			m_hashHitEntities = null;
			
			// Recycle projectile
			UnityObjectPooler.Recycle(m_projectileData.ProjectilePrefab, this);
			
			m_projectileData = null;
		}
	}
}
