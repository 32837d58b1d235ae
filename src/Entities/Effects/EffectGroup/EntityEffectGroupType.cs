/*
 * Defines reusable preset assets, one per effect kind, each wrapping a single effect data object
 * created with the asset. Effect group entries reference these presets. When the slot matching an
 * entry's effect type is filled, the preset's data replaces the entry's inline data when instances
 * are created. Since one asset can back many entries, editing a preset changes every entry that
 * points at it.
 */
#region Using Directives

using ELLEDEX.Entities.Effects.SpecialEffects;
using Sirenix.OdinInspector;
using UnityEngine;

#endregion

namespace ELLEDEX.Entities.Effects.EffectGroup
{
    /// <summary>
    /// The order values sort the asset menu as Keyword 0, Physics 1, Movement 3, Hitpoint 4, Damage
    /// 5.
    /// </summary>
    [CreateAssetMenu(fileName = "DamageEffectPresets_", menuName = "Effects/Presets/Damage", order = 5)]
    public class EntityDamageEffectPreset : SerializedScriptableObject
    {
        #region Variables

        [SerializeField]
        private EntityDamageEffectData m_damageEffectData = new EntityDamageEffectData();

        #endregion

        public EntityDamageEffectData DamageEffectData => m_damageEffectData;
    }

    [CreateAssetMenu(fileName = "HitpointEffectPreset_", menuName = "Effects/Presets/Hitpoint", order = 4)]
    public class EntityHitpointEffectPreset : SerializedScriptableObject
    {
        #region Variables

        [SerializeField]
        private EntityHitpointEffectData m_hitpointEffectData = new EntityHitpointEffectData();

        #endregion

        /// <summary>
        /// Read by EntityEffectGroupEntry only for entries whose effect type is Hitpoint.
        /// </summary>
        public EntityHitpointEffectData HitpointEffectData => m_hitpointEffectData;
    }

    [CreateAssetMenu(fileName = "KeywordEffectPreset_", menuName = "Effects/Presets/Keyword", order = 0)]
    public class EntityKeywordEffectPreset : SerializedScriptableObject
    {
        #region Variables

        [SerializeField]
        private EntityKeywordEffectData m_keywordEffectData = new EntityKeywordEffectData();

        #endregion

        public EntityKeywordEffectData KeywordEffectData => m_keywordEffectData;
    }

    [CreateAssetMenu(fileName = "MovementEffectPreset_", menuName = "Effects/Presets/Movement", order = 3)]
    public class EntityMovementEffectPreset : SerializedScriptableObject
    {
        #region Variables

        [SerializeField]
        private EntityMovementEffectData m_movementEffectData = new EntityMovementEffectData();

        #endregion

        public EntityMovementEffectData MovementEffectData => m_movementEffectData;
    }

    [CreateAssetMenu(fileName = "PhysicsEffectPreset_", menuName = "Effects/Presets/Physics", order = 1)]
    public class EntityPhysicsEffectPreset : SerializedScriptableObject
    {
        #region Variables

        [SerializeField]
        private EntityPhysicsEffectData m_physicsEffectData = new EntityPhysicsEffectData();

        #endregion

        public EntityPhysicsEffectData PhysicsEffectData => m_physicsEffectData;
    }
}
