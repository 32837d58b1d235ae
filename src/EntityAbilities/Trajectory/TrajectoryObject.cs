/*
 * Moves one pooled projectile visual along a parabolic arc from a start position to a target
 * position, advanced each frame by TrajectoryObjectManager calling Update, then bReachedTarget,
 * then bOnReachedTarget. While flying it sphere-casts each step; a wall, or an entity that accepts
 * the hit, switches it to a falling state pulled by the manager's gravity. When a leg ends it
 * spawns an ability area, and a bouncy trajectory then builds a new leg from its current position
 * until its bounce count runs out. Bounces and Reflect rewrite the start and target positions
 * stored in m_trajectorySpawnData. DestroyTrajectory hands the visual back to the pool and
 * releases every registered dependency.
 */
using System;
using LB_ObjectPooling.Unity;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Singletons;
using WelroRix.Unity.Extensions;
using ELLEDEX.Audio;
using ELLEDEX.AbilityStateMachine;
using ELLEDEX.AbilityArea;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.Trajectory
{
    public class TrajectoryObject : IEntityDependency
    {
        private TrajectoryObjectManager m_trajectoryObjectManager;

        public TrajectorySpawnData TrajectorySpawnData => m_trajectorySpawnData;
        
        private TrajectorySpawnData m_trajectorySpawnData;

        private ProjectileVisual m_visualInstance;
		private TrajectoryData m_trajectoryData;

        private Vector3 m_v3TravelVelocity;
        private Vector3 m_v3StartToEnd;
        private float m_fTimeTraveled;
        private float m_fTimeFalling;

        private bool m_bFalling;
        private Vector3 m_v3FallingVelocity;

        private bool m_bSpawnedAbilityArea;
        private const float c_fSphereCastDistance = .5f;

        /// <summary>
        /// Static hit buffer shared by every instance; a sphere cast keeps at most 8 hits and drops
        /// the rest.
        /// </summary>
        private static RaycastHit[] s_raycastHits = new RaycastHit[8];
        
        /// <summary>
        /// Bounces still allowed; each bounce decrements it, and Reflect resets it to the
        /// configured amount.
        /// </summary>
        private int m_iBounceCount;

        public AutoRecycleParticleSystem m_vfxAreaPreviewInstance;
        public event Action<TrajectoryObject> OnTrajectoryOwnerChanged;

        public bool bHasBeenReflected { get; private set; }

        // In case the trajectory is bouncy, the height multiplier can be reduced in each bounce.
        private float m_fBounceHeightMultiplier = 1f;
        
        /// <summary>
        /// Start-to-end vector of the previous leg, stored just before a bounce recalculates the
        /// vectors.
        /// </summary>
        private Vector3 m_v3StartToEndCache;
        
        /// <summary>
        /// Point where the last wall or entity hit happened; a later bounce reflects away from it.
        /// </summary>
        private Vector3 m_v3WallHitpoint;

        public TrajectoryObject(TrajectoryObjectManager _trajectoryObjectManager, TrajectorySpawnData _trajectorySpawnData)
        {
	        m_trajectoryObjectManager = _trajectoryObjectManager;
			m_trajectorySpawnData = _trajectorySpawnData;
			
			// Registers with the usage data so both sides know of each other; Dispose removes the
			// registration.
			m_trajectorySpawnData.m_abilityUsageData.AddDependency(this);

			// The area preview reference moves to this object and is cleared on the usage data, so
			// from here only this object moves it and stops it.
			m_vfxAreaPreviewInstance = m_trajectorySpawnData.m_abilityUsageData.m_vfxAreaPreviewInstance;
			m_trajectorySpawnData.m_abilityUsageData.m_vfxAreaPreviewInstance = null;
			
			m_trajectoryData = m_trajectorySpawnData.m_abilityUsageData.GetTrajectoryDataByPowerlevel();
			
			// Copied here so bounces can count down without changing the shared trajectory data.
			m_iBounceCount = m_trajectoryData.iBounceAmount;

			CalculateTravelVectors();
			
			// Only the horizontal part of the flight sets the initial facing, so an uphill or
			// downhill target does not tilt the visual.
			Quaternion rot = Quaternion.LookRotation(new Vector3(m_v3StartToEnd.x, 0, m_v3StartToEnd.z), Vector3.up);
			
			m_visualInstance = UnityObjectPooler.Spawn(m_trajectoryData.Visual, _trajectorySpawnData.m_v3StartPosition, rot);
			m_visualInstance.OnSpawn();

			PlayOneShotSFX(m_trajectoryData.SfxOnSpawn);
        }

        /// <summary>
        /// Velocity is the whole leg spread over the configured travel time: start (0,0,0), target
        /// (10,0,0) and fTravelTime 2 give (5,0,0).
        /// </summary>
        private void CalculateTravelVectors()
        {
	        m_v3StartToEnd = m_trajectorySpawnData.m_v3TargetPosition - m_trajectorySpawnData.m_v3StartPosition;
			m_v3TravelVelocity = m_v3StartToEnd / m_trajectoryData.fTravelTime;
        }

        // This method updates the travel vectors in case of the trajectory being bouncy.
        // It sets the new target and direction according to if the projectile hit the ground or a wall.
        private void UpdateTravelVectorsAfterBounce()
        {
	        // Each bounce multiplies the arc height by the range factor, so with 0.5 the height
	        // runs 1, 0.5, 0.25 over successive legs.
	        if (m_trajectoryData.bRangeFactorAffectsHeight)
	        {
		        m_fBounceHeightMultiplier *= m_trajectoryData.fRangeFactor;
	        }

	        Vector3 v3StartToEnd, v3EndToStart;
	        Quaternion rot;
	        
	        Vector3 v3FinalDeviatedEndPos;
	        
	        // Falling means the leg ended after a wall or entity hit rather than on the ground, so
	        // the new leg points away from that hit point.
	        if (m_bFalling)
	        {
		        Vector3 v3WallReflectionDirection = (m_visualInstance.transform.position - m_v3WallHitpoint).normalized;
		        
		        v3WallReflectionDirection.y = 0;

		        // Without a previous leg stored, the distance back to the start gives the length
		        // of the new leg.
		        if (m_v3StartToEndCache == Vector3.zero)
		        {
			        v3StartToEnd = m_trajectorySpawnData.m_v3StartPosition - m_visualInstance.transform.position;
		        }
				else
				{
					v3StartToEnd = -m_v3StartToEndCache;
				}

				// Keeps the previous leg's length but points it horizontally away from the wall.
				v3EndToStart = v3StartToEnd.magnitude * v3WallReflectionDirection.normalized;
			}
	        else
	        {
		        // After a ground landing the new leg continues forward, scaled by the range
		        // factor: start (0,0,0), landing at (10,0,0) and factor 0.5 give a leg of (5,0,0)
		        // and a target at (15,0,0).
		        v3StartToEnd = m_trajectorySpawnData.m_v3StartPosition - m_visualInstance.transform.position;
		        v3EndToStart = -1f * (v3StartToEnd * m_trajectoryData.fRangeFactor);
	        }
	        
	        v3FinalDeviatedEndPos = v3TryApplyRandomAngleDeviation(v3EndToStart);
	        
	        // The current visual position becomes the start of the new leg.
	        m_trajectorySpawnData.m_v3StartPosition = m_visualInstance.transform.position;
	        m_trajectorySpawnData.m_v3TargetPosition = v3FinalDeviatedEndPos + m_visualInstance.transform.position;
	        // The new target is always placed on the ground plane at y 0.
	        m_trajectorySpawnData.m_v3TargetPosition.y = 0;

	        // m_v3StartToEnd still holds the finished leg here, because CalculateTravelVectors
	        // runs only on the next line.
	        m_v3StartToEndCache = m_v3StartToEnd;

	        CalculateTravelVectors();
	        
	        rot = Quaternion.LookRotation(new Vector3(m_v3StartToEnd.x, 0, m_v3StartToEnd.z), Vector3.up);

	        m_visualInstance.transform.SetPositionAndRotation(m_trajectorySpawnData.m_v3StartPosition, rot);
        }

        /// <summary>
        /// Rotates the given vector around the world Y axis by a random signed angle whose
        /// magnitude lies between the configured minimum and maximum.
        /// </summary>
        private Vector3 v3TryApplyRandomAngleDeviation(Vector3 _v3TargetPosition)
        {
	        void LogDeviations(float _fMinDeviation, float _fMaxDeviation, float _fDeviationDifference, float _fDeviation)
	        {
		        const string c_strMinMaxDeviation = "Min. Angle Deviation is {0}, Max. Angle Deviation is {1}.";
		        const string c_strDeviationCalculated = "The calculated difference between min and max is {0}. Final, calculated deviation is {1}";
		        
		        string strFullMessage = string.Format(c_strMinMaxDeviation, _fMinDeviation, _fMaxDeviation)
		                                + string.Format(c_strDeviationCalculated, _fDeviationDifference, _fDeviation);

		        Debug.Log(strFullMessage);
	        }
	        
	        float fCalculateDeviation()
	        {
		        // With min 10 and max 30 the difference is 20; a random -5 becomes -5 + (-1 * 10)
		        // = -15, so the magnitude always ends between 10 and 30 unless the random value is
		        // exactly 0.
		        float fDeviationDifference = m_trajectoryData.fMaxRandomAngleDeviation - m_trajectoryData.fMinRandomAngleDeviation;

		        // Generating a random float inside the difference between min and max angle deviation.
		        float fAngleDeviation = UnityEngine.Random.Range(-fDeviationDifference, fDeviationDifference);

		        // Switching the sign, so the deviation goes either left or right.
		        // Adding the minimum deviation, to ensure the deviation is not equal or below the minimum deviation.
		        fAngleDeviation += MathF.Sign(fAngleDeviation) * m_trajectoryData.fMinRandomAngleDeviation;

		        if (m_trajectoryData.bLogCalculatedAngleDeviations)
		        {
			        LogDeviations(m_trajectoryData.fMinRandomAngleDeviation, m_trajectoryData.fMaxRandomAngleDeviation, fDeviationDifference, fAngleDeviation);
		        }

		        return fAngleDeviation;
	        }
	        
	        // If the maximum deviation is 0, we'll return the target position and do not calculate anything.
	        // Otherwise we'll perform all the needed calculations.
	        if(m_trajectoryData.fMaxRandomAngleDeviation == 0)
	        {
		        return _v3TargetPosition;
	        }
	        else
	        {
		        float fAngleDeviation = fCalculateDeviation();
		        
		        // The rotation acts on the vector about the origin, and the caller adds the
		        // current position afterwards.
		        return (Quaternion.Euler(0, fAngleDeviation, 0) * _v3TargetPosition);
	        }
        }

        /// <summary>
        /// A zero or negative delta, such as from a paused owner, leaves all timers and positions
        /// unchanged.
        /// </summary>
        public void Update(float _fDeltaTime, float _fTrajectoryHeight)
        {
	        if (_fDeltaTime <= 0)
	        {
		        return;
	        }

	        m_fTimeTraveled += _fDeltaTime;

	        if (!m_bFalling)
	        {
		        // The curve remaps linear progress: 0.5 s travelled of a 2 s leg feeds 0.25 into
		        // TravelCurve, and its output becomes the lerp and arc parameter.
		        float fRelativeTime = m_trajectoryData.TravelCurve.Evaluate(m_fTimeTraveled / m_trajectoryData.fTravelTime);
				
		        Move(fRelativeTime, _fTrajectoryHeight, _fDeltaTime);
	        }
	        else
	        {
		        FallToGround(_fDeltaTime);
	        }
        }

        /// <summary>
        /// The manager checks this each frame before calling bOnReachedTarget.
        /// </summary>
        public bool bReachedTarget()
        {
	        // After a spawn with no bounce reset this stays true, so the manager destroys the
	        // object on the same check.
	        if (m_bSpawnedAbilityArea)
	        {
		        return true;
	        }
	        
	        // A falling object ends either when it touches the floor, which forces the timer to
	        // the limit, or after fFallingTimeUntilDestroy seconds in the air.
	        if (m_bFalling)
	        {
		        return m_fTimeFalling >= m_trajectoryObjectManager.fFallingTimeUntilDestroy;
	        }

	        return m_fTimeTraveled >= m_trajectoryData.fTravelTime;
        }

        /// <returns> True if the trajectory should be destroyed.</returns>
        public bool bOnReachedTarget()
        {
	        // The area is spawned at the end of every leg, whether the leg ended on target or by
	        // falling.
	        SpawnAbilityArea(m_visualInstance.transform.position, m_v3TravelVelocity);

	        if (!m_trajectoryData.bIsBouncy)
	        {
		        return true;
	        }

	        return bTryBounceTrajectory();
        }

		/// <returns> True if the trajectory should be destroyed.</returns>
        private bool bTryBounceTrajectory()
        {
	        // With bounces exhausted the object reports that it should be destroyed.
	        if (m_iBounceCount == 0)
	        {
		        return true;
	        }

	        // Cleared so bReachedTarget goes back to checking the timers for the new leg.
	        m_bSpawnedAbilityArea = false;

	        // This must run before m_bFalling is reset, because it branches on whether the last
	        // leg ended by falling.
	        UpdateTravelVectorsAfterBounce();
	        UpdateVFxAreaPreviewPosition(m_trajectorySpawnData.m_v3TargetPosition);

	        PlayOneShotSFX(m_trajectoryData.SfxOnBounce);
	        
	        // Starting the next leg in flight with fresh timers; returning false keeps the object
	        // in the manager's list.
	        m_bFalling = false;
	        m_fTimeTraveled = 0;
	        m_fTimeFalling = 0;
	        m_iBounceCount--;
	        
	        return false;
        }
        
        /// <summary>
        /// Null clips are skipped, so unset sounds stay silent.
        /// </summary>
        private void PlayOneShotSFX(AudioClipData _audioClipData)
        {
			if (_audioClipData != null)
			{
				GameplaySFXHelper.Instance.PlayOneShot(_audioClipData, m_trajectoryData.Audio3dSettings, m_trajectoryData);
			}
        }

        private void UpdateVFxAreaPreviewPosition(Vector3 _v3Position)
        {
	        if (m_vfxAreaPreviewInstance != null)
	        {
		        m_vfxAreaPreviewInstance.transform.position = _v3Position;
	        }
        }
        
        private void SpawnAbilityArea(Vector3 _v3Position, Vector3 _v3MovementDirection)
        {
	        // Only the horizontal movement direction orients the area, and a purely vertical or
	        // zero velocity falls back to world forward.
	        _v3MovementDirection.y = 0;

	        if (_v3MovementDirection == Vector3.zero)
	        {
		        _v3MovementDirection = Vector3.forward;
	        }
	        
	        AbilityAreaObject abilityAreaInstance = UnityObjectPooler.Spawn(
		        m_trajectorySpawnData.p_abilityAreaPrefab,
		        _v3Position,
		        Quaternion.LookRotation(_v3MovementDirection, Vector3.up));

			abilityAreaInstance.SetData(m_trajectorySpawnData.m_abilityHandler, m_trajectorySpawnData.m_abilityUsageData, m_trajectorySpawnData.m_entityArtifacts);
	        abilityAreaInstance.Activate();

	        // Makes bReachedTarget return true until a bounce clears it.
	        m_bSpawnedAbilityArea = true;
        }

        /// <summary>
        /// Advances the visual one step along the arc, then checks the step for collisions that end
        /// normal flight.
        /// </summary>
        private void Move(float _fRelativeTime, float _fTrajectoryHeight, float _fDeltaTime)
        {
	        Vector3 v3NewVisualPosition = v3GetTrajectoryPosition(
		        m_trajectorySpawnData.m_v3StartPosition,
		        m_trajectorySpawnData.m_v3TargetPosition,
		        m_fBounceHeightMultiplier * _fTrajectoryHeight,
		        _fRelativeTime);
			
	        // Vertical speed comes from this frame's height change: 1.0 to 1.2 over 0.02 s gives
	        // 10, which a later wall reflection keeps.
	        m_v3TravelVelocity.y = (v3NewVisualPosition.y - m_visualInstance.transform.position.y) / _fDeltaTime;

	        Vector3 v3Direction = v3NewVisualPosition - m_visualInstance.transform.position;

	        // The cast covers a fixed 0.5 units along the step direction, not the exact step
	        // length.
	        if (bCheckCollision(m_trajectoryObjectManager.CollisionLayerMask, v3Direction, c_fSphereCastDistance, out RaycastHit raycastHit))
	        {
		        // Ability areas only get notified and do not stop the flight.
		        if (GameConstants.GameConstants.Instance.EntityConstants.AbilityAreaLayer.bHasLayer(raycastHit.collider.gameObject.layer))
		        {
					raycastHit.collider.GetComponent<AbilityAreaObject>().AreaCollision.OnTrajectoryEnteredAbilityArea(this, raycastHit.point);
		        }
		        else if (!raycastHit.collider.gameObject.TryGetComponent(out EntityCollisionHandler collisionHandler) && raycastHit.collider != null
		                 || collisionHandler.Entity.bOnTrajectoryObjectHit(this, raycastHit.point))
		        {
			        // Reached when the hit collider has no EntityCollisionHandler, or when its
			        // entity's bOnTrajectoryObjectHit returns true; otherwise the projectile keeps
			        // flying.
			        m_v3WallHitpoint = raycastHit.point;
			        
			        m_bFalling = true;
		        }
	        }

	        // Move only runs while not falling, so m_bFalling being true here means it was set in
	        // this call and raycastHit holds a real hit.
	        if (m_bFalling)
	        {
		        v3NewVisualPosition = raycastHit.point;

		        // The travel velocity is mirrored off the hit surface, keeps its vertical speed,
		        // and has its lateral speed scaled: (10,2,0) against normal (-1,0,0) becomes
		        // (-10,2,0), then (-1,2,0) with the 0.1 multiplier.
		        m_v3FallingVelocity = Vector3.Reflect(m_v3TravelVelocity, raycastHit.normal);
		        m_v3FallingVelocity.y = m_v3TravelVelocity.y;

		        m_v3FallingVelocity.x *= m_trajectoryObjectManager.fLateralCollisionVelocityMultiplier;
		        m_v3FallingVelocity.z *= m_trajectoryObjectManager.fLateralCollisionVelocityMultiplier;
	        }
	        
	        m_visualInstance.transform.SetPositionAndRotation(v3NewVisualPosition, Quaternion.LookRotation(v3NewVisualPosition - m_visualInstance.transform.position));
        }

        /// <summary>
        /// Returns the nearest hit along the direction, skipping the spawn data's ignored collider.
        /// </summary>
        private bool bCheckCollision(LayerMask _layerMask, Vector3 _v3Direction, float _fDistance, out RaycastHit o_hitInfo)
        {
            o_hitInfo = default;
            
            // The cast starts slightly behind the visual, by the manager's backstep distance, so
            // surfaces the visual already touches are still found.
            var iHits = Physics.SphereCastNonAlloc(
                m_visualInstance.transform.position - (_v3Direction.normalized * m_trajectoryObjectManager.fSphereCastBackstepDistance),
                m_trajectoryData.fTrajectoryHitRadius,
                _v3Direction.normalized,
                s_raycastHits,
                _fDistance,
                _layerMask);

            var fMinDistance = Mathf.Infinity;
            var iMinIndex = -1;
            
            // Picks the hit with the smallest distance after correction; iMinIndex stays -1 when
            // every hit was ignored or none occurred.
            for (var i = 0; i < iHits; i++)
            {
                // If collider is ignored, continue 
                if (s_raycastHits[i].collider.transform == m_trajectorySpawnData.m_tIgnoreCollider) continue;

                // Fix hit position if hit is not valid
                CorrectHitData(ref s_raycastHits[i]);
                
                // Save smallest distance
                if (s_raycastHits[i].distance < fMinDistance)
                {
                    iMinIndex = i;
                    fMinDistance = s_raycastHits[i].distance;
                }
            }

            // No hit found
            if (iMinIndex == -1)
                return false;
            
            o_hitInfo = s_raycastHits[iMinIndex];
            return true;
        }

        /// <summary>
        /// Sphere casts report a zero point and zero distance for colliders that overlap at the
        /// start, so such hits get a real contact point.
        /// </summary>
        private void CorrectHitData(ref RaycastHit o_hitInfo)
        {
            Collider hitCollider = o_hitInfo.collider;
            
            // No collider, nothing to correct
            if (hitCollider == null)
                return;
            
            // Overlapping data is invalid
            if (o_hitInfo.point != Vector3.zero || o_hitInfo.distance >= Mathf.Epsilon) return;

            // The closest point on the collider to the visual replaces the zero point, so a wall
            // reflection has a usable position.
            o_hitInfo.point = Physics.ClosestPoint(
                m_visualInstance.transform.position, 
                o_hitInfo.collider, 
                hitCollider.transform.position, 
                hitCollider.transform.rotation);
        }
        
        private void FallToGround(float _fDeltaTime)
        {
	        // Gravity builds up over time, with the manager's default of -9.81 per second squared.
	        m_v3FallingVelocity.y += m_trajectoryObjectManager.fFallingAcceleration * _fDeltaTime;
	        
	        Vector3 v3NewVisualPosition = m_visualInstance.transform.position + (m_v3FallingVelocity * _fDeltaTime);
	        
	        Vector3 v3Direction = v3NewVisualPosition - m_visualInstance.transform.position;

	        // The area preview follows the falling object's ground projection at y 0.
	        UpdateVFxAreaPreviewPosition(new Vector3(v3NewVisualPosition.x, 0, v3NewVisualPosition.z));
	        
	        // Only floor-layer hits count here, so walls no longer stop a falling object.
	        if (bCheckCollision(GameConstants.GameConstants.Instance.EntityConstants.FloorLayer, v3Direction, c_fSphereCastDistance, out RaycastHit raycastHit))
	        {
		        // Combined with the increment below, this sets the timer exactly to the limit, so
		        // the manager's check in the same frame ends the leg.
		        m_fTimeFalling = m_trajectoryObjectManager.fFallingTimeUntilDestroy - _fDeltaTime;
			}
	        
	        m_visualInstance.transform.SetPositionAndRotation(v3NewVisualPosition, Quaternion.LookRotation(v3NewVisualPosition - m_visualInstance.transform.position));

	        m_fTimeFalling += _fDeltaTime;
        }

        /// <summary>
        /// Sends the projectile back toward the owner of the handler that fired it; the target is
        /// read before the handler is replaced, and m_tIgnoreCollider is swapped so the reflecting
        /// collider is not hit again at once.
        /// </summary>
        public void Reflect(IAbilityHandler _abilityHandler, Transform _tNewIgnoreCollider, Vector3 _v3HitPoint, IAbilityGetter _strOriginalAbility)
        {
	        bHasBeenReflected = true;
	        
			// Update Bounce amount
			m_iBounceCount = m_trajectoryData.iBounceAmount;
			
			// Update Target position
			m_trajectorySpawnData.m_v3TargetPosition = m_trajectorySpawnData.m_abilityHandler.GetOwnerEntity().transform.position;
			
			// Update Ignore collider
			m_trajectorySpawnData.m_tIgnoreCollider = _tNewIgnoreCollider;

			// Update Ability Handler
			m_trajectorySpawnData.m_abilityHandler = _abilityHandler;

			// The original ability is recorded only when usage data is present.
			if (m_trajectorySpawnData.m_abilityUsageData != null)
			{
				m_trajectorySpawnData.m_abilityUsageData.IOriginalAbility = _strOriginalAbility;
			}
			
			// Reset travel time
			m_fTimeTraveled = 0;

			// Update start position
			m_trajectorySpawnData.m_v3StartPosition = _v3HitPoint;
			
			// Recomputes velocity for the new leg from the hit point to the new target over the
			// full travel time.
			CalculateTravelVectors();
			
			// Update rotation
			var rot = Quaternion.LookRotation(new Vector3(m_v3StartToEnd.x, 0, m_v3StartToEnd.z), Vector3.up);
			
			// Update Visual
			m_visualInstance.transform.SetPositionAndRotation(m_trajectorySpawnData.m_v3StartPosition, rot);
			
			// Update Area Preview Position (if any)
			UpdateVFxAreaPreviewPosition(m_trajectorySpawnData.m_v3TargetPosition);
			
			// Listeners such as the callback given to SpawnTrajectory learn that ownership
			// changed.
			OnTrajectoryOwnerChanged?.Invoke(this);
        }
        
        /// <summary>
        /// Gets the position on a parabolic curve defined by a start point, end point and a height value which represents the height of the parabola centre.
        /// </summary>
        /// <param name="_v3StartPosition">Point one of the curve</param>
        /// <param name="_v3EndPosition">Point two of the curve</param>
        /// <param name="_fTrajectoryHeight">The height value representing the height of the trajectory</param>
        /// <param name="_fRelativeTime">The relative position on the parabolic trajectory, measured from 0 to 1</param>
        /// <returns>The position on the parabolic trajectory</returns>
        public static Vector3 v3GetTrajectoryPosition(Vector3 _v3StartPosition, Vector3 _v3EndPosition, float _fTrajectoryHeight, float _fRelativeTime)
        {
            // Parabola with zeros at t 0 and 1 and peak h at t 0.5: with h 3, t 0.5 gives -3 + 6 =
            // 3, and t 0.25 gives -0.75 + 3 = 2.25.
            float fGetMidYOffset(float _fTime)
            {
                // Y(x) = -4hx^2+4hx
                // := TrajectoryHeight(-4 * RelativeTime^2 + 4 * RelativeTime)
                
                return -4 * _fTrajectoryHeight * _fTime * _fTime + 4 * _fTrajectoryHeight * _fTime;
            }
            
            // Linear interpolation between start and end position according to the relative time dimension.
            Vector3 v3LerpRelativePointBetweenStartAndEnd = Vector3.Lerp(_v3StartPosition, _v3EndPosition, _fRelativeTime);
            
            // Adding offset to the calculated position on the Y-Axis.
            return new Vector3(v3LerpRelativePointBetweenStartAndEnd.x, v3LerpRelativePointBetweenStartAndEnd.y + fGetMidYOffset(_fRelativeTime), v3LerpRelativePointBetweenStartAndEnd.z);
        }

        /// <summary>
        /// Sine-shaped alternative whose height rides only on the start y, so the end position's y
        /// has no effect on the result.
        /// </summary>
        public static Vector3 v3GetTrajectoryPosition(float _fRelativeTime, float _fTrajectoryHeight, Vector3 _v3StartPosition, Vector3 _v3EndPosition)
        {
	        Vector3 direction = _v3EndPosition - _v3StartPosition;
	        
	        float x = _v3StartPosition.x + direction.x * _fRelativeTime;
	        float z = _v3StartPosition.z + direction.z * _fRelativeTime;
	        // At t 0.5, sin of pi/2 is 1, so y is start y plus the full height.
	        float y = _v3StartPosition.y + _fTrajectoryHeight * Mathf.Sin(_fRelativeTime * Mathf.PI);

	        return new Vector3(x, y, z);
        }
        
        public void DestroyTrajectory()
        {
	        PlayOneShotSFX(m_trajectoryData.SfxOnDestroy);
	        
	        Dispose();
        }

        /// <summary>
        /// Releases everything in an order that reads m_trajectorySpawnData before it is disposed
        /// and nulled.
        /// </summary>
        private void Dispose()
        {
	        bHasBeenReflected = false;
	        
	        // Stops emitting but lets existing particles finish, then drops this object's
	        // reference.
	        if (m_vfxAreaPreviewInstance != null)
	        {
		        // Stop emitting, true == Stop Children Particle System as well.
		        m_vfxAreaPreviewInstance.Stop(true, ParticleSystemStopBehavior.StopEmitting, true);

		        m_vfxAreaPreviewInstance = null;
	        }

	        m_fBounceHeightMultiplier = 1;
	        m_bSpawnedAbilityArea = false;

	        // Removes the dependency that SpawnTrajectory added on the same original owner, which
	        // Reflect never changes.
	        m_trajectorySpawnData.m_originalOwnerEntity.RemoveDestroyDependency(this);
	        
	        m_trajectorySpawnData.m_abilityUsageData.TryStopAreaPreview();
	        
	        // The visual returns to the pool under its prefab key before the reference is cleared.
	        m_visualInstance.RecycleOnClear(m_trajectoryData.Visual);
	        
	        m_trajectorySpawnData.m_abilityUsageData.RemoveDependency(this);
	        
	        m_visualInstance = null;

	        m_trajectorySpawnData.Dispose();
	        m_trajectorySpawnData = null;
	     
	        m_trajectoryData = null;
	        
	        // Dropping all subscribers stops reflection callbacks from keeping listeners tied to
	        // this object.
	        OnTrajectoryOwnerChanged = null;
        }
    }
}
