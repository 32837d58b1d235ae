/*
 * Entity visuals for customizable characters, whose renderers are usable only after a character
 * configuration loads. Initialize creates the animator override controller once. It then loads a
 * configuration from the visual data, or from a static per-entity cache that OnEntityTransform
 * fills when a transform is reverted. The character's loaded event stores the configuration and
 * feeds the animator to EntityAnimation. A frame later it re-caches renderers and raises
 * OnRenderersInitialized. Customization start and finish toggle the highlight effect and re-cache
 * renderers.
 */
using ELLEDEX.CharacterCreation;
using ELLEDEX.CharacterCreation.Character;
using ELLEDEX.Entities.SubComponents;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities.Visuals
{
    public class CharacterEntityVisuals : EntityVisuals
    {
        [ SerializeField]
        CustomizableCharacter m_customizableCharacter;
        /// <summary>
        /// If set to true, this character will use a copy of AnimatorOverrideController, See <see cref="CopyParamsAnimatorOverrideController"/> for more information.
        /// </summary>
        [ SerializeField]
        bool m_bUseCopyParamsAnimatorControllerInCharacter;

        /// <summary>
        /// Last configuration reported by the character; this is what OnEntityTransform stores in
        /// the cache.
        /// </summary>
        CharacterCustomizationSaveData m_characterConfig;

        /// <summary>
        /// Triggers when the Entities Visual renderers have initialized. Entity visuals of customizable characters don't get initialized immediately.
        /// </summary>
        public event Action OnRenderersInitialized;

        public CustomizableCharacter CustomizableCharacter { get => m_customizableCharacter; }
        public CharacterCustomizationSaveData CharacterConfiguration { get => m_characterConfig; }

        /// <summary>
        /// Static so a configuration outlives this visuals instance across a transform. It is
        /// created lazily and keyed by entity, one entry each.
        /// </summary>
        static Dictionary<Entity, CharacterCustomizationSaveData> s_dictTransformCharacterConfigCache;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Drops all subscribers so they are not kept alive by this instance.
            OnRenderersInitialized = null;

            if (m_customizableCharacter)
            {
                m_customizableCharacter.OnConfigurationLoaded -= OnCharacterConfigurationLoaded;
                m_customizableCharacter.OnBodyScaleChanged -= OnBodyScaleChanged;
                m_customizableCharacter.OnCustomizationStarted -= OnCharacterCustomizationStarted;
                m_customizableCharacter.OnCustomizationFinished -= OnCharacterCustomizationFinished;
            }
        }
        /// <summary>
        /// These subscriptions are mirrored by the removals in OnDestroy.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            if(m_customizableCharacter)
            {
                m_customizableCharacter.OnConfigurationLoaded += OnCharacterConfigurationLoaded;
                m_customizableCharacter.OnBodyScaleChanged += OnBodyScaleChanged;
                m_customizableCharacter.OnCustomizationStarted += OnCharacterCustomizationStarted;
                m_customizableCharacter.OnCustomizationFinished += OnCharacterCustomizationFinished;
            }
        }

        internal override void Initialize(Entity _entity, EntityVisualData _visualDataSO, bool _bRevertedTransform)
        {
            OwnerEntity = _entity;
            m_entityFX = _entity.SubComponent<EntityFXComponent>();
            // The controller is created and handed to the character only on the first Initialize.
            // Later calls just update the owner and reload the configuration.
            if (!m_bInitialized)
            {
                CreateAnimatorOverrideController(_visualDataSO);
                m_customizableCharacter.SetAnimatorOverrideControllerInstance(m_bUseCopyParamsAnimatorControllerInCharacter ? CopyParamsAnimatorOverrideControllerInstance : AnimatorOverrideControllerInstance);
            }

            TryLoadCharacterConfiguration(_entity, _visualDataSO, _bRevertedTransform);
            m_bInitialized = true;
        }

        void TryLoadCharacterConfiguration(Entity _entity, EntityVisualData _visualDataSO, bool _bRevertedTransform)
        {
            // Without a customizable character no configuration loads, so
            // OnCharacterConfigurationLoaded and OnRenderersInitialized never fire.
            if (m_customizableCharacter == null) return;
            if(_bRevertedTransform) // If we're reverting a transform, we should reload the cached configuration
            {
                // TryGetValue writes straight into m_characterConfig, and on a miss it sets it to
                // null and nothing is loaded.
                if (s_dictTransformCharacterConfigCache != null && s_dictTransformCharacterConfigCache.TryGetValue(_entity, out m_characterConfig))
                {
                    // Reload the configuration quietly, this means the builder in CustomizableCharacter will not immediately delete changed attachments, because we have to display them as scrap effectively.
                    m_customizableCharacter.LoadConfiguration(m_characterConfig, true);
                }
            }
            else if (_visualDataSO.CharacterConfiguration != null) m_customizableCharacter.LoadConfiguration(_visualDataSO.CharacterConfiguration, true);
        }

        internal override void OnEntityTransform()
        {
            if (s_dictTransformCharacterConfigCache == null) s_dictTransformCharacterConfigCache = new Dictionary<Entity, CharacterCustomizationSaveData>();
            // The indexer overwrites any earlier entry for the same entity.
            s_dictTransformCharacterConfigCache[OwnerEntity] = m_characterConfig;
            base.OnEntityTransform();
        }


        private void OnCharacterConfigurationLoaded(CharacterCustomizationSaveData _configuration)
        {
            m_characterConfig = _configuration;
            // Animator data is handed over on every load, including the copy-params controller and
            // animator pair.
            OwnerEntity.SubComponent<EntityAnimation>().InitializeAnimatorData(AnimatorOverrideControllerInstance, m_animator, CopyParamsAnimatorOverrideControllerInstance, m_copyParamsAnimator);

            StartCoroutine(coroInitializeRenderersNextFrame());
            // Renderers are flagged dirty immediately, while this component's own renderer cache
            // is rebuilt one frame later by the coroutine.
            EntityManager.Instance.SetEntityRenderersDirty();
        }
        IEnumerator coroInitializeRenderersNextFrame()
        {
            yield return null;

            TryCacheRenderers(true);
            SetHighlightEffectTargets();
            // The override is reapplied because re-caching replaces the runtime renderer data that
            // held it.
            if(m_overrideMaterial != null) SetOverrideMaterial(m_overrideMaterial); // Because CacheRenderers will create new runtimerendererdata, materialonly reapply it if it's necessary.

            OnRenderersInitialized?.Invoke();

        }
        void OnBodyScaleChanged(Vector3 _v3Scale)
        {
            // The body scale becomes the entity's original visual scale, reached through the FX
            // component's entity.
            m_entityFX.Entity.SubComponent<EntitySizeComponent>().SetOriginalVisualScale(_v3Scale);
        }
        internal override void SetWandActiveState(bool _bActive)
        {
            if(m_customizableCharacter)
            {
                // CustomizableCharacter handles this seperately to prevent issues with customizing while the wand is enabled.
                m_customizableCharacter.EnableWand(_bActive);
            }
        }

        void OnCharacterCustomizationStarted()
        {
            // Highlighting is off during customization because renderers may change; on finish
            // they are re-cached and targets reset before it is turned back on.
            m_highlightEffect.enabled = false;
        }
        void OnCharacterCustomizationFinished(FinishCustomizationMode _eFinishMode)
        {
            TryCacheRenderers(true);
            SetHighlightEffectTargets();
            m_highlightEffect.enabled = true;
        }

        public override void OnBeforeRecycle()
        {
            base.OnBeforeRecycle();
        }
    }
}
