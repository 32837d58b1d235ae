/*
 * Collects collision reports between pairs of receivers, filters them, and delivers them together
 * on each physics step. RegisterCollision drops a report when either receiver sits on an ignored
 * layer, when the same pair is already queued in either order, or when the velocities pass neither
 * the low nor the high threshold. Accepted reports carry the strongest threshold settings they
 * met. FixedUpdate calls ResolveCollision, which hands each queued record to receiver A and then
 * receiver B and empties the queue, and only then raises the static OnFixedUpdate event.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.Extensions;

using ELLEDEX.Entities;
using ELLEDEX.GameConstants;

using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using static EntityCollisionManager;

public class EntityCollisionManager : MonoBehaviourSingleton<EntityCollisionManager>
{
    /// <summary>
    /// Static, so handlers outlive this instance; OnDestroy clears the event, dropping every
    /// subscriber.
    /// </summary>
    public static event System.Action OnFixedUpdate;

    /// <summary>
    /// Reports wait here until the next FixedUpdate; the duplicate check keeps at most one record
    /// per unordered receiver pair.
    /// </summary>
    List<EntityCollisionData> m_liCollisionsToHandle = new List<EntityCollisionData>();

    [SerializeField] PhysicsConstants m_physicsConstants;
    [SerializeField] EntityConstants m_entityConstants;

    protected override void OnDestroy()
    {
        base.OnDestroy();

        OnFixedUpdate = null;
    }

    private void FixedUpdate()
    {
        ResolveCollision();
        // Raised after every queued receiver has had ResolveCollision called for this step.
        OnFixedUpdate?.Invoke();
    }

    /// <summary>
    /// Rejects the pair when both squared speeds fall below the squared threshold scaled by each
    /// receiver's time scale, otherwise compares the relative velocity. A null receiver B counts as
    /// time scale 1. Example: threshold 4, both time scales 1, A (3,0,0), B (-1,0,0): squared
    /// speeds 9 and 1, A is not below, difference (4,0,0) gives 16 ≥ 4, so true.
    /// </summary>
    bool bHasSufficientMagnitude(EntityCollisionSettings _settings,
        ICollisionReceiver _receiverA, Vector3 _v3VelocityReceiverA,
        ICollisionReceiver _receiverB, Vector3 _v3VelocityReceiverB)
    {
        float fSlowTimeScaleB = 1;

        if (_receiverB != null)
        {
            fSlowTimeScaleB = _receiverB.fTimeScale;
        }

        if (_v3VelocityReceiverA.sqrMagnitude < _settings.fSqrCollisionForceThreshold * _receiverA.fTimeScale &&
            _v3VelocityReceiverB.sqrMagnitude < _settings.fSqrCollisionForceThreshold * fSlowTimeScaleB)
        {
            return false;
        }

        // Component-wise A minus B; the relative speed is compared unscaled by time scale.
        Vector3 difference = new Vector3(_v3VelocityReceiverA.x - _v3VelocityReceiverB.x,
            _v3VelocityReceiverA.y - _v3VelocityReceiverB.y,
            _v3VelocityReceiverA.z - _v3VelocityReceiverB.z);

        bool bSufficientMagnitude = difference.sqrMagnitude >= _settings.fSqrCollisionForceThreshold;

        return bSufficientMagnitude;
    }

    public void RegisterCollision(EntityCollisionData _collisionData)
    {
        bool bIsRecieverAInIgnoreLayer = m_physicsConstants.DefaultIgnoreCollisionEffectsLayerMask.bHasLayer(_collisionData.m_receiverA.iLayer);

        // A null receiver B is never treated as ignored.
        bool bIsRecieverBInIgnoreLayer = _collisionData.m_receiverB != null ?
            m_physicsConstants.DefaultIgnoreCollisionEffectsLayerMask.bHasLayer(_collisionData.m_receiverB.iLayer) : false;

        if (bIsRecieverAInIgnoreLayer || bIsRecieverBInIgnoreLayer)
        {
            return;
        }

        // Linear scan; the first report for a pair wins and later ones, even with other
        // velocities, are dropped until the queue is cleared.
        bool bAlreadyExists = m_liCollisionsToHandle.Any(x => x.bIsSameCollision(_collisionData));

        if (bAlreadyExists)
        {
            return;
        }

        // Both thresholds are evaluated; when both pass, High takes priority below, and when
        // neither passes, settings stay null and the report is discarded.
        bool bSufficientMagnitudeHighThreshold = bHasSufficientMagnitude(m_entityConstants.HighCollisionData,
            _collisionData.m_receiverA, _collisionData.m_v3VelocityReceiverA,
            _collisionData.m_receiverB, _collisionData.m_v3VelocityReceiverB);

        bool bSufficientMagnitudeLowThreshold = bHasSufficientMagnitude(m_entityConstants.LowCollisionData,
            _collisionData.m_receiverA, _collisionData.m_v3VelocityReceiverA,
            _collisionData.m_receiverB, _collisionData.m_v3VelocityReceiverB);

        if (bSufficientMagnitudeHighThreshold)
        {
            _collisionData.SetSettings(m_entityConstants.HighCollisionData);
        }
        else if (bSufficientMagnitudeLowThreshold)
        {
            _collisionData.SetSettings(m_entityConstants.LowCollisionData);
        }

        bool bSufficientMagnitude = bSufficientMagnitudeHighThreshold || bSufficientMagnitudeLowThreshold;

        if (!bSufficientMagnitude)
        {
            return;
        }

        m_liCollisionsToHandle.Add(_collisionData);
    }

    void ResolveCollision()
    {
        if (m_liCollisionsToHandle.Count == 0)
            return;

        // Count is reread each pass, so a report registered by a receiver during resolution is
        // also handled in this step before Clear.
        for (int i = 0; i < m_liCollisionsToHandle.Count; i++)
        {
            EntityCollisionData collisionData = m_liCollisionsToHandle[i];

            if (collisionData.m_receiverA != null)
            {
                collisionData.m_receiverA.ResolveCollision(collisionData);
            }

            if (collisionData.m_receiverB != null)
            {
                collisionData.m_receiverB.ResolveCollision(collisionData);
            }
        }

        m_liCollisionsToHandle.Clear();
    }

    /// <summary>
    /// Value type: RegisterCollision calls SetSettings on its own copy before adding it, so the
    /// queued copy carries the chosen settings.
    /// </summary>
    public struct EntityCollisionData
    {
        public ICollisionReceiver m_receiverA;
        public ICollisionReceiver m_receiverB;

        public Vector3 m_v3VelocityReceiverA;
        public Vector3 m_v3VelocityReceiverB;

        public float m_fCollisionTime;

        public ELLEDEX.Entities.EntityCollisionSettings m_settings;

        public EntityCollisionData(ICollisionReceiver _receiverA, ICollisionReceiver _receiverB, Vector3 _v3VelocityEntityA, Vector3 _v3VelocityEntityB, float _fCollisionTime)
        {
            m_receiverA = _receiverA;
            m_receiverB = _receiverB;
            m_v3VelocityReceiverA = _v3VelocityEntityA;
            m_v3VelocityReceiverB = _v3VelocityEntityB;
            m_fCollisionTime = _fCollisionTime;
            // Settings stay null until RegisterCollision selects high or low thresholds.
            m_settings = null;
        }

        /// <summary>
        /// Used by RegisterCollision to keep a single queued record per receiver pair.
        /// </summary>
        public bool bIsSameCollision(EntityCollisionData _collisionData)
        {
            // A collision counts as the same if the receivers match directly or with A and B
            // swapped. Velocities are not compared.
            return (_collisionData.m_receiverA == m_receiverA && _collisionData.m_receiverB == m_receiverB)
                || (_collisionData.m_receiverB == m_receiverA && _collisionData.m_receiverA == m_receiverB);
        }

        public void SetSettings(EntityCollisionSettings _settings)
        {
            m_settings = _settings;
        }
    }
}
