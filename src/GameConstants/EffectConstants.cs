/*
 * An editor-created asset holding effect tuning values: the continuous-effect tick rate, the
 * dequeue time for effect groups, whether effect groups are applied uniquely, and references to
 * the barrier and companion effect groups. Every value is exposed read-only.
 */
using ELLEDEX.Entities.Effects.EffectGroup;

using UnityEngine;

namespace ELLEDEX.GameConstants
{
    [CreateAssetMenu(fileName = "EffectConstants", menuName = "GameConstants/Effects")]
    public class EffectConstants : ScriptableObject
    {
        /// <summary>
        /// Has no serialized default, so an asset that never sets it has a tick rate of zero.
        /// </summary>
        [SerializeField] private float m_fContinuousEffectTickRate;
        public float fContinuousEffectTickRate => m_fContinuousEffectTickRate;

        [SerializeField] private float m_fEffectGroupDeQueueTime = 1.0f;
        public float fEffectGroupDeQueueTime => m_fEffectGroupDeQueueTime;

        [SerializeField, Tooltip("If true, any effect group can only be applied once on a single entity, regardless of its owner. This means that an effect group will no longer be applied once per owner, but once per unique effect group. If the same temporary effect group is applied while it is already on an entity, its duration will be refreshed. A temporary effect groups duration will only be refreshed if the duration of the newly applied instance is longer than the remaining duration of the already applied instance.")]
        private bool m_bUniqueEffectGroupApplication;

        /// <summary>
        /// The property name differs from its backing field; both refer to the same flag.
        /// </summary>
        public bool bUniqueEffectGroups => m_bUniqueEffectGroupApplication;
        
        /// <summary>
        /// Asset references, left null until assigned in the inspector.
        /// </summary>
        [SerializeField] private EntityEffectGroup m_barrierEffectGroup;
        public EntityEffectGroup BarrierEffectGroup => m_barrierEffectGroup;

        [SerializeField] private EntityEffectGroup m_companionEffectGroup;
        public EntityEffectGroup CompanionEffectGroup => m_companionEffectGroup;
    }
}
