/*
 * Spawns one entity when the effect activates: either a fixed data sheet or one picked at random
 * from a list. The spawn goes through the EntityManager singleton. It is parented to the target
 * entity's transform, or to the ability area's transform when there is no target, with an optional
 * offset. Afterwards the spawned entity's tier can be set to the owner's default tier, shifted by
 * the owner's tier difference, or both. When both are used, the base tier is set first and the
 * shift comes after.
 */
using System.Collections.Generic;
using WelroRix.Singletons;
using ELLEDEX.Entities.Visuals;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace ELLEDEX.Entities.Effects.SpecialEffects
{
    public class SpawnEntityEffectData : EntitySpecialEffectData
    {
        [SerializeField]
        private EntityDataSheet m_entityToSpawn;
        [SerializeField]
        private List<EntityDataSheet> m_liRandomEntities;
        [SerializeField]
        private bool m_bRandomFromList;
        [SerializeField]
        private Vector3 m_v3SpawnOffset;
        [SerializeField][Tooltip("If true, the spawn offset will be local to the entity target or ability area.")]
        private bool m_bLocalSpawnOffset;
        [SerializeField][Tooltip("If true, the spawned entities tier will be set to the effect group owner's tier. Example: Large Toxic Blobber (Tier2) spawns his small blobbers (Tier1). Their tier will then be set to Tier2.")]
        private bool m_bInheritEntityOwnerBaseTier;
        [SerializeField][Tooltip("If true, modifies the spawned entity tier by the tier offset the effect group owner has. Example: Large Toxic Blobber (Tier2) is in Classrooms (+1 Tier Offset) = Tier3." +
                                 "The small blobbers (Tier 1) that will be spawned by his defeat ability will therefore inherit the offset +1 Tier and will be Tier 2.")]
        [FormerlySerializedAs("m_bInheritEntityOwnerTierDifference")]
        private bool m_bInheritEntityOwnerTierOffset;

        public EntityDataSheet EntityToSpawn => m_entityToSpawn;
        public List<EntityDataSheet> liRandomEntities => m_liRandomEntities;
        public bool bRandomFromList => m_bRandomFromList;
        public Vector3 v3SpawnOffset => m_v3SpawnOffset;
        public bool bLocalSpawnOffset => m_bLocalSpawnOffset;

        public bool bInheritEntityOwnerBaseTier => m_bInheritEntityOwnerBaseTier;
        public bool bInheritEntityOwnerTierOffset => m_bInheritEntityOwnerTierOffset;

        public override EntityEffectImplementationBase CreateInstance( EntityEffectImplementationData _effectImplementationData )
        {
            return new SpawnEntityEffectImplementation( this, _effectImplementationData );
        }

        /// <summary>
        /// Clears whichever source the toggle no longer uses. Switching random on drops the fixed
        /// data sheet and starts an empty list; switching it off drops the list.
        /// </summary>
        private void OnRandomFromListChanged()
        {
            if (m_bRandomFromList)
            {
                m_entityToSpawn = null;
                m_liRandomEntities = new List<EntityDataSheet>();
            }
            else
            {
                m_liRandomEntities = null;
            }
        }
    }
    
    public class SpawnEntityEffectImplementation : EntitySpecialEffectImplementation
    {
        private SpawnEntityEffectData m_spawnEntityEffectData;
        private EntityEffectImplementationData m_entityEffectImplementationData;

        public SpawnEntityEffectImplementation( SpawnEntityEffectData 
            _effectData, EntityEffectImplementationData _effectImplementationData ) : 
            base( _effectData, _effectImplementationData )
        {
            m_spawnEntityEffectData = _effectData;
            m_entityEffectImplementationData = _effectImplementationData;
        }

        protected override void Activate(float _fTickRate = 0)
        {
            EntityDataSheet GetRandomDataSheet()
            {
                // Integer Random.Range excludes the upper bound, so a list of 3 yields index 0, 1
                // or 2. The list must not be empty: with Count 0 the index is 0 and the indexer
                // throws.
                int index = Random.Range(0, m_spawnEntityEffectData.liRandomEntities.Count);
                return m_spawnEntityEffectData.liRandomEntities[index];
            }

            EntityDataSheet dataSheetToSpawn = m_spawnEntityEffectData.bRandomFromList ? GetRandomDataSheet() : m_spawnEntityEffectData.EntityToSpawn;
            
            // A null sheet, such as an unassigned fixed entity, spawns nothing.
            if( dataSheetToSpawn != null )
            {
                // Uses the ability area's transform when the effect has no target entity.
                Transform parent = EntityTarget != null ? EntityTarget.transform : AbilityArea.transform;
                Vector3 spawnOffset = m_spawnEntityEffectData.v3SpawnOffset;
                
                if( m_spawnEntityEffectData.bLocalSpawnOffset )
                {
                    // Treats the configured vector as world-space and converts it to the parent's
                    // local axes, using rotation only and ignoring scale. With the parent yawed
                    // 90°, (0,0,1) becomes (-1,0,0).
                    spawnOffset = parent.InverseTransformDirection(m_spawnEntityEffectData.v3SpawnOffset);
                }
                
                // The entity is spawned into the parent's scene, with cause Effect and no visual
                // override.
                Entity spawnedEntity = MonoBehaviourSingleton<EntityManager>.Instance.SpawnEntity(dataSheetToSpawn, parent, spawnOffset, parent.gameObject.scene, _visualOverride: null, _eSpawnCause: EntityManager.EntitySpawnCause.Effect);

                if (m_spawnEntityEffectData.bInheritEntityOwnerBaseTier)
                {
                    // Replaces whatever tier the spawned sheet had with the owner's default tier;
                    // this needs EntityOwner to be non-null.
                    spawnedEntity.DataSheetInstance.SetEntityTier(EntityOwner.DataSheetInstance.eEntityDefaultTier);
                }

                if (m_spawnEntityEffectData.bInheritEntityOwnerTierOffset)
                {
                    // Runs after the base-tier step, so with both flags set the owner's tier
                    // difference is applied on top of the owner's default tier.
                    spawnedEntity.DataSheetInstance.ModifyEntityTier(EntityOwner.DataSheetInstance.iGetTierDifference());
                }
            }
        }
    }
}
