/*
 * Spawns, swaps and recycles an entity's pooled visual instance from its visual data, and keeps
 * the state that must outlive any single instance. SetMainComponent and InitializeSubComponent
 * subscribe to damage and ability events, and OnEntityInitialized spawns the first visual from the
 * data sheet. Data-sheet changes and overrides go through ReplaceVisualData, which spawns the new
 * visual before recycling the old one. The look-at target, look-at flags, override material and
 * tracked ability FX are held in fields and reapplied to each newly spawned instance.
 * OnEntityVisualsChanged fires whenever the instance is set or cleared, with null when cleared.
 */
using LB_ObjectPooling.Unity;
using LB_ObjectPooling.Unity.AutoRecycleComponents;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Entities.Visuals;
using System.Collections.Generic;
using UnityEngine;
using static ELLEDEX.Entities.SubComponents.EntityVisualComponent;

namespace ELLEDEX.Entities.SubComponents
{
    public class EntityVisualComponent : EntitySubComponent
    {
        /// <summary>
        /// Pool that spawned m_visualInstance; kept so the instance is recycled into the same pool
        /// and culling can be blocked on it.
        /// </summary>
        UnityObjectPool m_visualObjectPool;
        [DebugWatch]
        EntityVisualData m_visualDataSO;
        [DebugWatch]
        EntityVisuals m_visualInstance;
        [DebugWatch]
        Material m_overrideMaterial;
        [DebugWatch]
        Transform m_tLookAtTarget;
        [DebugWatch]
        bool m_bDisableLookAt;
        [DebugWatch]
        bool m_bDisableLookAtByAbility;

        [DebugWatch]
        List<AutoRecycleParticleSystem> m_liActiveUseAbilityFX = new List<AutoRecycleParticleSystem>(4);

        public EntityVisuals Visuals
        {
            get
            {
                return m_visualInstance;
            }
        }




        [DebugWatch]
        private bool? bWandActive
        {
            get
            {
                if (m_entity.EntityController is PossessionSystem.PlayerEntityController playerEntityController)
                    return playerEntityController.SpellHandler.bWandActive;

                return null;
            }
        }

        [DebugWatch]
        private bool? bWandActiveVisualOnly
        {
            get
            {
                if (m_entity.EntityController is PossessionSystem.PlayerEntityController playerEntityController)
                    return playerEntityController.SpellHandler.bWandVisualOnly;

                return null;
            }
        }

        /// <summary>
        /// Only written by SetRenderVisibilityBlocked and reset to false in OnBeforeRecycle.
        /// </summary>
        public bool bRenderVisibilityBlocked { get; private set; }

        /// <summary>
        /// The two flags are set separately, so disabling by ability does not undo a general
        /// disable, and the reverse also holds.
        /// </summary>
        private bool bDisableLookAt
        {
            get
            {
                return m_bDisableLookAt || m_bDisableLookAtByAbility;
            }
        }

        public Transform tUseAbilityVfxAnchor
        {
            get
            {
                // Null when no visual instance exists.
                return m_visualInstance?.tUseAbilityVfxAnchor;
            }
        }


        internal delegate void EntityVisualsEvent(EntityVisuals _entityVisuals);
        internal event EntityVisualsEvent OnEntityVisualsChanged;


        /// <summary>
        /// Drops all subscribers so the destroyed component keeps no references to them.
        /// </summary>
        private void OnDestroy()
        {
            OnEntityVisualsChanged = null;
        }

        public override void SetMainComponent(Entity _mainComponent)
        {
            base.SetMainComponent(_mainComponent);

            // The health sub-component is optional; without it there is no damage flash.
            if (_mainComponent.bTryGetSubComponent(out EntityHealth entityHealth))
                entityHealth.OnBeforeTakeDamage += OnBeforeTakeDamage;
        }

        public override void InitializeSubComponent()
        {
            base.InitializeSubComponent();

            if (m_entity.bTryGetSubComponent(out EntityAbilityHandler _entityAbilityHandler))
                _entityAbilityHandler.OnStartedAbility += OnStartedAbility;
        }

        internal override void OnUpdate(float _fDeltaTime)
        {
            if (m_visualInstance != null)
                m_visualInstance.OnUpdate(_fDeltaTime);
        }

        public override void OnEntityInitialized()
        {
            SetVisualData(Entity.DataSheetInstance.VisualDataSO);
        }

        internal override void OnEntitySeedDataSet()
        {
            // Without a visual there is nothing to pass the seed data to.
            if (m_visualInstance != null)
                m_visualInstance.OnEntitySeedDataSet(Entity.SeedData);
        }

        public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
        {
            // Must run before RecycleVisualInstance, because it does nothing once m_visualInstance
            // is null.
            UnparentActiveUseAbilityFXOnDestroy();
            m_liActiveUseAbilityFX.Clear();

            ClearOverrideMaterial();
            RecycleVisualInstance();
        }

        private void OnStartedAbility(ELLEDEX.EntityAbilities.AbilityUsageData _abilityUsageData)
        {
            // The hostile attack flash is only shown for entities not controlled by the player.
            if(!m_entity.bIsPlayerEntityOrControlledByPlayer && m_visualInstance != null)
                m_entity.SubComponent<EntityVisualComponent>().Visuals.StartHostileAttackFlash();
        }

        /// <summary>
        /// With null data or data lacking a visual reference, nothing is spawned and
        /// m_visualInstance keeps its previous value; ReplaceVisualData relies on that to detect no
        /// replacement.
        /// </summary>
        private void SetVisualData(EntityVisualData _visualDataSO, bool _bRevertedTransform = false)
        {
            m_visualDataSO = _visualDataSO;

            if(m_visualDataSO != null && m_visualDataSO.bHasVisualRef())
            {
                SpawnAndInitializeVisualByRef(_bRevertedTransform);
                if (m_visualInstance != null)
                    m_visualInstance.OnEntityAffiliationChanged(m_entity.DataSheetInstance.eAffiliation);
            }
        }

        public override void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, EntityDataSheetInstance _newDataSheetInstance, EntityDataSheetInstance _cachedDataSheetInstance, bool _bRevertToOriginal)
        {
            // The revert-to-original flag is passed on as the reverted-transform flag.
            ReplaceVisualData(_newDataSheetInstance.VisualDataSO, _bRevertToOriginal);
        }

        public void OverrideVisual(EntityVisualData _visualData, bool _bRevertedVisualOverride)
        {
            ReplaceVisualData(_visualData, _bRevertedVisualOverride);
        }

        /// <summary>
        /// The old instance and pool are cached before SetVisualData overwrites the fields. The new
        /// visual is spawned first, then the old one is recycled into its own pool. If nothing new
        /// was spawned, m_visualInstance still equals the cached instance, so the fields are
        /// cleared and listeners are told the visual is gone.
        /// </summary>
        private void ReplaceVisualData(EntityVisualData _visualData, bool _bRevertedTransform)
        {
            //Save cached visual elements
            EntityVisuals cachedInstance = m_visualInstance;
            UnityObjectPool cachedObjectPool = m_visualObjectPool;

            if (m_visualInstance != null)
                m_visualInstance.OnEntityTransform();

            SetVisualData(_visualData, _bRevertedTransform);

            //recycle old visual if necessary
            if (cachedObjectPool != null && cachedInstance != null)
            {
                // Uses the cached pool, since m_visualObjectPool may now point at the new visual's
                // pool.
                cachedObjectPool.Recycle(cachedInstance);

                if (m_visualInstance == cachedInstance)
                {
                    m_visualInstance = null;
                    m_visualObjectPool = null;
                    OnEntityVisualsChanged?.Invoke(m_visualInstance);
                }
            }
        }

        private void RecycleVisualInstance()
        {
            // After the first call clears the field, a second call does nothing.
            if (m_visualInstance == null)
                return;

            m_visualInstance.DisableLookAt(true);
            m_visualObjectPool.Recycle(m_visualInstance);
            m_visualObjectPool = null;
            m_visualInstance = null;

            // Invoked with null to signal that no visual is present.
            OnEntityVisualsChanged?.Invoke(m_visualInstance);
        }

        private void SpawnAndInitializeVisualByRef(bool _bRevertedTransform = false)
        {
            // Order: spawn, move tracked FX onto the new anchor, inform the collision handler,
            // then reapply any cached override material.
            SpawnAndInitVisualInstance(_bRevertedTransform);

            ReparentActiveUseAbilityFXToVisual();

            if (m_visualInstance != null)
                m_entity.SubComponent<EntityCollisionHandler>().OnEntityVisualsChanged(m_visualInstance);

            TryApplyOverrideMaterialToVisual();
        }

        internal void BlockVisualPoolCulling()
        {
            // Pools for data marked non-cullable were fetched with culling off, so there is
            // nothing to block or unblock.
            if (m_visualObjectPool == null || m_visualDataSO.bDontCullVisualPool)
                return;

            UnityObjectPooler.BlockCullableObjectPool(m_visualObjectPool);
        }

        internal void UnblockVisualPoolCulling()
        {
            if (m_visualObjectPool == null || m_visualDataSO.bDontCullVisualPool)
                return;

            UnityObjectPooler.UnblockCullableObjectPool(m_visualObjectPool);
        }

        private void SpawnAndInitVisualInstance(bool _bRevertedTransform)
        {
            // The second argument is true unless the visual data opts out of pool culling.
            m_visualObjectPool = UnityObjectPooler.GetAddressablePool(m_visualDataSO.VisualRef, !m_visualDataSO.bDontCullVisualPool);

            // Without a pool nothing spawns, and m_visualInstance keeps whatever it held before.
            if (m_visualObjectPool == null)
                return;

            // Spawned at the entity's current position and rotation.
            m_visualInstance = m_visualObjectPool.Spawn<EntityVisuals>(transform.position, transform.rotation);
            m_visualInstance.Initialize(m_entity, m_visualDataSO, _bRevertedTransform);

            // Listeners are notified before look-at and wand state are applied.
            OnEntityVisualsChanged?.Invoke(m_visualInstance);

            // Reapplies cached look-at flags and target so they carry over from the previous
            // visual.
            UpdateDisableLookAt();
            if (m_tLookAtTarget != null)
                m_visualInstance.SetLookAtTarget(m_tLookAtTarget);

            UpdateWandActiveState();
        }

        private void OnBeforeTakeDamage(EntityTakeDamageEvent _takeDamageEvent)
        {
            // Only a positive total across all health types triggers the flash.
            if(_takeDamageEvent.fGetTotalDamageToAllHealthTypes() > 0f && m_visualInstance != null)
                m_visualInstance.StartDamageFlash();
        }

        internal void SetRenderVisibilityBlocked(bool _bBlocked)
        {
            bRenderVisibilityBlocked = _bBlocked;
        }

        internal void SetOverrideMaterial(Material _overrideMaterial)
        {
            // A repeated or null material is ignored; removal goes through ClearOverrideMaterial
            // instead.
            if (_overrideMaterial == m_overrideMaterial || _overrideMaterial == null)
                return;

            m_overrideMaterial = _overrideMaterial;

            TryApplyOverrideMaterialToVisual();
        }

        protected void TryApplyOverrideMaterialToVisual()
        {
            // With no visual yet, the material stays cached and SpawnAndInitializeVisualByRef
            // applies it after the next spawn.
            if (m_overrideMaterial == null || m_visualInstance == null)
                return;

            m_visualInstance.SetOverrideMaterial(m_overrideMaterial);
        }

        internal void ClearOverrideMaterial()
        {
            if (m_overrideMaterial == null || m_visualInstance == null)
                return;

            m_overrideMaterial = null;
            m_visualInstance.ClearOverrideMaterial();
        }

        internal void OnSpawnUseAbilityFX(AutoRecycleParticleSystem _IObjectPoolable)
        {
            if (_IObjectPoolable == null)
                return;

            m_liActiveUseAbilityFX.Add(_IObjectPoolable);

            // Unsubscribed and removed again in OnBeforeRecycleUseAbilityFX.
            _IObjectPoolable.OnBeforeRecycleEvent += OnBeforeRecycleUseAbilityFX;
        }

        private void OnBeforeRecycleUseAbilityFX(AutoRecycleParticleSystem _IObjectPoolable)
        {
            _IObjectPoolable.OnBeforeRecycleEvent -= OnBeforeRecycleUseAbilityFX;
            m_liActiveUseAbilityFX.Remove(_IObjectPoolable);
        }

        private void ReparentActiveUseAbilityFXToVisual()
        {
            if (m_visualInstance == null)
                return;

            for (int i = 0; i < m_liActiveUseAbilityFX.Count; i++)
            {
                AutoRecycleParticleSystem useAbilityFXToReparent = m_liActiveUseAbilityFX[i];

                // FX without a parent are left where they are; only parented FX follow the visual
                // swap.
                if (useAbilityFXToReparent == null || useAbilityFXToReparent.transform.parent == null)
                    continue;

                // After reparenting, the local pose is zeroed so the FX sits exactly on the new
                // anchor.
                useAbilityFXToReparent.transform.SetParent(m_visualInstance.tUseAbilityVfxAnchor, true);
                useAbilityFXToReparent.transform.localPosition = Vector3.zero;
                useAbilityFXToReparent.transform.localRotation = Quaternion.identity;
            }
        }

        internal override void OnBeforeRecycle()
        {
            // Clears per-entity state so a reused entity starts without the previous target, data
            // or visibility block.
            m_tLookAtTarget = null;
            m_visualDataSO = null;
            bRenderVisibilityBlocked = false;
            // Runs before RecycleVisualInstance because ClearOverrideMaterial does nothing once
            // the visual is gone.
            ClearOverrideMaterial();
            RecycleVisualInstance();
        }

        private void UnparentActiveUseAbilityFXOnDestroy()
        {
            // Only runs while a visual exists, which is why OnBeforeDestroyEntity calls it first.
            if (m_visualInstance == null)
                return;

            for (int i = 0; i < m_liActiveUseAbilityFX.Count; i++)
            {
                AutoRecycleParticleSystem useAbilityFXToUnparent = m_liActiveUseAbilityFX[i];

                if (useAbilityFXToUnparent == null)
                    continue;

                // Detached into world space and keeps its world position.
                useAbilityFXToUnparent.transform.SetParent(null, true);
            }
        }

        internal void SetLookAtTarget(Transform _tLookAt)
        {
            // Stored even without a visual, so the next spawned instance picks it up.
            m_tLookAtTarget = _tLookAt;

            if (m_visualInstance == null)
                return;

            m_visualInstance.SetLookAtTarget(_tLookAt);
        }

        public void DisableLookAt(bool _bDisable)
        {
            m_bDisableLookAt = _bDisable;

            UpdateDisableLookAt();
        }

        internal void DisableLookAtByAbility(bool _bDisable)
        {
            m_bDisableLookAtByAbility = _bDisable;

            UpdateDisableLookAt();
        }

        private void UpdateDisableLookAt()
        {
            if (m_visualInstance == null)
                return;

            m_visualInstance.DisableLookAt(bDisableLookAt);
        }

        /// <summary>
        /// Update active state in case of player possession change.
        /// </summary>
        internal void UpdateWandActiveState()
        {
            // Hidden or missing visuals are skipped, and their wand state stays unchanged until a
            // later call.
            if (m_visualInstance == null || !m_visualInstance.gameObject.activeInHierarchy)
                return;

            // A non-player controller uses the data default. A player controller uses bWandActive;
            // if that is false, it falls back to the visual-only flag. That flag is then reset to
            // false, so it takes effect for a single update.
            bool bActive = m_visualDataSO.bDisplayWandByDefault;

            PossessionSystem.PlayerEntityController playerEntityController = m_entity.EntityController as PossessionSystem.PlayerEntityController;

            if(playerEntityController != null)
            {
                bActive = playerEntityController.SpellHandler.bWandActive;

                if(!bActive)
                {
                    bActive = playerEntityController.SpellHandler.bWandVisualOnly;
                    playerEntityController.SpellHandler.SetWandVisualOnlyValue(false);
                }
            }

            m_visualInstance.SetWandActiveState(bActive);
        }
    }

}
