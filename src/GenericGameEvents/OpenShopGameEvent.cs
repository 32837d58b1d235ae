/*
 * Opens a shop tied to the owning interactable. Initialize derives the shop's seed from the parent
 * seed, or requests one from the RandomSeedManager when none is given. It then registers a shop
 * instance for the owner with the ShopManager, and activation returns early until that seed
 * exists. On activation the shop opens either directly or through callbacks from a camera
 * presentation sequence. While the shop is open, this event listens to the static shop-closed
 * event to play the interactable's deactivation sound, and it unsubscribes inside that handler.
 */
using ELLEDEX.Audio;
using ELLEDEX.GameConstants;
using ELLEDEX.Interactables;
using ELLEDEX.Shop;
using ELLEDEX.SaveLoad;
using System;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class OpenShopGameEvent : GenericGameEventBase
    {
        #region Variables For Inspector Binding

        [SerializeField] private ShopAssortment m_shopAssortment = null;
        [SerializeField] private Transform m_tDropAnchor = null;

        [SerializeField] private bool m_bEnterCameraPresentationMode = false;
        [SerializeField] private GameObject m_goPresentationCameraDataObject = null;

        #endregion

        #region Variables
        public static Action<Action> s_openShopGameEvent;

        /// <summary>
        /// Set when the shop opens and cleared when it closes; provides the FX data and the
        /// transform used for the closing sound.
        /// </summary>
        private Interactable m_interactable = null;

        private RandomSeedData m_seedData = null;
        #endregion
        
        #region Properties
        /// <summary>
        /// Can be changed at runtime. The value at activation time chooses the opening path and is
        /// also passed on to ShopManager.OpenShop.
        /// </summary>
        public bool bEnterCameraPresentationMode
        {
            get { return m_bEnterCameraPresentationMode; }
            set { m_bEnterCameraPresentationMode = value; }
        }
        #endregion Properties

        #region Methods
        public override void Initialize(GameObject _goEventOwner, RandomSeedData _parentSeed)
        {
            // Generate a new seed for the shop that is based on the parent seed.
            if(_parentSeed == null)
            {
                m_seedData = RandomSeedManager.Instance.RequestRandomInstance("ShopSeed");
            }
            else
            {
                // Drawing from the parent's Random advances its sequence, so the shop's seed
                // depends on how many draws that parent has already made.
                m_seedData = new RandomSeedData(_parentSeed.RandomInstance.Next(), _parentSeed.strSeedVisual);
            }

            WelroRix.Unity.DebugWriter.AddDebugLine($"SEED-OPENSHOP-GAMEEVENT: Initialized OpenShopGameEvent of Interactable {_goEventOwner.name} with Seed {m_seedData.iSeed} / {m_seedData.strSeedVisual}");

            // Initialize the ShopInstance that is associated with the Interactable in the ShopManager.
            ShopManager.Instance.InitializeShopInstance(_goEventOwner, m_shopAssortment, m_tDropAnchor, m_seedData);
        }

        public override void OnActivation(GameObject _goInteractingEntity, GameObject _goEventOwner = null)
        {
            // Needs an interactor, an assortment, and the seed set by Initialize; without any of
            // them the shop never opens.
            if (_goInteractingEntity == null || m_shopAssortment == null || m_seedData == null)
            {
                return;
            }

            // In presentation mode the camera event is triggered first, and the shop opens from
            // the factored-in callback instead of immediately.
            if (m_bEnterCameraPresentationMode)
            {
                WelroRix.Singletons.MonoBehaviourSingleton<WelroRix.Unity.EventManager.UnityEventManager<GeneralGameEvent>>.Instance.TriggerEvent(
                    new EnterCameraPresentationModeEvent(
                        _fpOnCameraLookingFinishedCallback: () =>
                        {
                            ShopManager.Instance.OnBeforeOpenShop(_goInteractingEntity, _goEventOwner);
                        },
                        _fpOnCameraFactoredInCallback: () =>
                        {
                            OpenShop(_goInteractingEntity, _goEventOwner);
                        },
                        _goCustomPresentationCameraDataObject: m_goPresentationCameraDataObject));
            }
            else
            {
                OpenShop(_goInteractingEntity, _goEventOwner);
            }
        }

        private void OpenShop(GameObject _goInteractingEntity, GameObject _goEventOwner)
        {
            // Needed for the sound of the interactable.
            m_interactable = _goEventOwner.GetComponent<Interactable>();

            // Shop Events
            ShopManager.s_shopClosedEvent += OnShopClosed;

            // Call OnBeforeOpenShop to prepare the shop before opening it.
            ShopManager.Instance.OnBeforeOpenShop(_goInteractingEntity, _goEventOwner);

            // Open shop.
            ShopManager.Instance.OpenShop(_goInteractingEntity, _goEventOwner, m_shopAssortment, m_bEnterCameraPresentationMode, m_seedData);
        }

        /// <summary>
        /// Plays the interactable's deactivation one-shot at its position and rotation, then clears
        /// the cached interactable and unsubscribes; both event arguments are ignored.
        /// </summary>
        private void OnShopClosed(GameObject arg1, ShopAssortment arg2)
        {
            if (m_interactable.FXData?.DeactivationOneShotSfx != null)
            {
                ELLEDEX.Audio.GameplaySFXHelper.Instance.PlayOneShot(
                    m_interactable.FXData?.DeactivationOneShotSfx,
                    m_interactable.transform.position,
                    m_interactable.transform.rotation,
                    m_interactable.FXData?.Audio3DSettings,
                    m_interactable.FXData);
            }

            m_interactable = null;

            ShopManager.s_shopClosedEvent -= OnShopClosed;
        }
        #endregion
    }
}
