/*
 * A shop item that a player buys by entering its trigger and interacting. It registers with the
 * player's interaction component, checks and deducts a price in health, experience or currency,
 * and then grants an ability, artifact or consumable. Purchase stays locked and dimmed until
 * player 0's possessed entity meets the product's unlock conditions, which are rechecked on
 * possession and spell-unlock events. After a purchase it either replenishes after a delay or
 * destroys itself. It also registers with the LineOfSightManager and shows its visuals only while
 * it is in the player's line of sight.
 */
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Artifacts;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Chains;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Interactables;
using ELLEDEX.LineOfSight;
using static ELLEDEX.PlayerProgression.PlayerResources;
using Rewired;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX.GameConstants;
using ELLEDEX.DropFramework;
using ELLEDEX.Consumables;

namespace ELLEDEX.Shop
{
    [SelectionBase]
    public class ShopObject : SerializedMonoBehaviour, ILineOfSightObject, IInteractable
    {
        /// <summary>
        /// Exposes the current visuals object, which ReplaceVisual can swap out.
        /// </summary>
        public GameObject goVisuals => m_goVisuals;   
        public ProductType eProductType => m_eProductType;
        [SerializeField] private GameObject m_goVisuals;
        [HideInInspector] public System.Action<ShopObject> OnSuccessfulPurchase;
        [SerializeField] private ProductType m_eProductType;
        [SerializeField] private ArtifactData m_artifact;
        [SerializeField] private AbilityChainArtifactData m_chainArtifact;
        [SerializeField] private AbilityBase m_ability;
        [SerializeField] private AbilityChain m_abilityChain;
        [SerializeField] private AbilityContainer m_abilityContainer;
        [SerializeField] private Consumable m_consumable;
        /// <summary>
        /// Seconds to wait before the item can be bought again; used only when m_bReplenish is set.
        /// </summary>
        [SerializeField] private float m_fReplenishDelay = 1f;
        [SerializeField] private bool m_bReplenish;
        [SerializeField] private ResourceType m_eResourceType;
        /// <summary>
        /// The price, in units of m_eResourceType; 0 hides the price text and the resource icon.
        /// </summary>
        [SerializeField] private int m_iResourceAmount;
        [SerializeField] private SpriteRenderer m_shopObjectIcon;
        [SerializeField] private SpriteRenderer m_resourceIcon;
        [SerializeField] private TMPro.TextMeshPro m_txtName;
        [SerializeField] private TMPro.TextMeshPro m_txtPrice;
        [SerializeField] private DropConstants m_dropConstants;
        /// <summary>
        /// Abilities the player must already have unlocked before an Ability product becomes
        /// purchasable; an empty list means no requirement.
        /// </summary>
        [SerializeField] private List<AbilityBase> m_liAbilityDependencies = new List<AbilityBase>();

        /// <summary>
        /// Set when a purchase succeeds and cleared after replenishing; while set, entering the
        /// trigger does not register the interactable.
        /// </summary>
        private bool m_bPickedUp;
        /// <summary>
        /// Starts as true, so a player can register with the item before Initialize has run the
        /// unlock check.
        /// </summary>
        private bool m_bPurchaseUnlocked = true;
        /// <summary>
        /// Guards the red-price feedback coroutine so that repeated failed attempts do not stack
        /// copies of it.
        /// </summary>
        private bool m_bNotEnoguhCurrencyCoroRunning = false;

        public enum ProductType
        {
            Ability,
            Artifact,
            Consumable,
        }

        private bool bIsArtifact => m_eProductType == ProductType.Artifact;
        /// <summary>
        /// Each show flag is true for its slot only while the competing slots are null; for
        /// example, assigning m_abilityChain makes bShowSingleAbility and bShowAbilityContainer
        /// false.
        /// </summary>
        private bool bShowSingleArtifact => bIsArtifact && m_chainArtifact == null;
        private bool bShowChainArtifact => bIsArtifact && m_artifact == null;
        /// <summary>
        /// Prefers the single artifact over the chain artifact; the cast gives both branches of the
        /// conditional the common interface type.
        /// </summary>
        private IAbilityArtifact IActiveArtifact => m_artifact != null ? (IAbilityArtifact)m_artifact : m_chainArtifact;

        private bool bIsAbility => m_eProductType == ProductType.Ability;
        private bool bShowSingleAbility => bIsAbility && m_abilityChain == null && m_abilityContainer == null;
        private bool bShowAbilityChain => bIsAbility && m_ability == null && m_abilityContainer == null;
        private bool bShowAbilityContainer => bIsAbility && m_ability == null && m_abilityChain == null;

        private bool bIsConsumable => m_eProductType == ProductType.Consumable;
        private bool bHasConsumable => m_consumable != null;

        #region ILineOfSightObject
        public bool bInteractionAllowedDuringCasting => true;
        public ILineOfSightObject.LineOfSightObjectType ILineOfSightObjectType => ILineOfSightObject.LineOfSightObjectType.ShopObject;
        public System.Action<ILineOfSightObject, bool> OnLineOfSightVisibilityChanged { get; set; }

        /// <summary>
        /// Removes any pending subscription first, so the method never sits on OnInstanceCreated
        /// twice. If the manager exists, it registers now; otherwise it subscribes itself and runs
        /// again once the manager is created.
        /// </summary>
        public void IRegisterLineOfSightObject()
        {
            MonoBehaviourSingleton<LineOfSightManager>.OnInstanceCreated -= IRegisterLineOfSightObject;

            if (MonoBehaviourSingleton<LineOfSightManager>.Instance != null)
            {
                MonoBehaviourSingleton<LineOfSightManager>.Instance.RegisterLineOfSightObject(this);
            }
            else
            {
                MonoBehaviourSingleton<LineOfSightManager>.OnInstanceCreated += IRegisterLineOfSightObject;
            }
        }
        /// <summary>
        /// Nothing is done when no manager exists, since there is nothing to unregister from.
        /// </summary>
        public void IUnregisterLineOfSightObject()
        {
            if (MonoBehaviourSingleton<LineOfSightManager>.Instance != null)
            {
                MonoBehaviourSingleton<LineOfSightManager>.Instance.UnregisterLineOfSightObject(this);
            }
        }
        public Transform IGetLineOfSightReferencePoint()
        {
            return transform;
        }
        /// <summary>
        /// Shop items take no action on on-screen changes; only player line of sight affects them.
        /// </summary>
        public void IOnScreenStateChanged(bool _bIsOnScreen)
        {
            
        }
        public void IEnableVisuals(bool _bEnable)
        {
            m_goVisuals.SetActive(_bEnable);
        }
        public GameObject IGetColliderGameObject()
        {
            return gameObject;
        }
        public GameObject IGetParentGameObject()
        {
            return gameObject;
        }
        /// <summary>
        /// Ties visuals directly to player line of sight, so the item is hidden while the player
        /// cannot see it.
        /// </summary>
        public void IOnPlayerLineOfSightStateChanged(bool _bInLineOfSight)
        {
            IEnableVisuals(_bInLineOfSight);
        }
        #endregion ILineOfSightObject

        #region IInteractable
        public string strActivationPrompt => "Purchase";
        public int iInteractionPriority => 4; 

        public event System.Action<IInteractable> UpdateInteractionPrompt;

        public void IOnInteractionDown(Entity _entity, IInteractable.InteractionFinishedEvent _onFinishedCallback = null)
        {
            // Resolves the controller of the interacting entity's player, which the price check
            // reads resources from.
            PlayerEntityController playerController = MonoBehaviourSingleton < EntityPossessionManager>.Instance.GetPlayerController(_entity.iPlayerId);

            // Invoke the callback in the case that the insufficient funds coroutine takes longer than the duration of the interaction
            _onFinishedCallback?.Invoke();

            // The entity is unregistered only on success; after a failed attempt it stays
            // registered, so the player can retry without leaving the trigger.
            if(TryPurchaseShopObject(_entity, playerController))
            {
                UnregisterInteractable(_entity);
            }
        }
        /// <summary>
        /// Removes this item from the entity's interaction component, which OnTriggerEnter
        /// registered it with.
        /// </summary>
        public void UnregisterInteractable(Entity _entity)
        {
            _entity.SubComponent<Entities.SubComponents.EntityInteractionComponent>().UnregisterInteractable(this);
        }
        public void IOnInteractionUp()
        {
            
        }
        public bool bUseContinuousInteractionVFX() => false;
        public bool bUseRumble => true;
        public bool bUseHoldInteractionRumble => false;
        public float fInteractionChargeTime => 0f;
        public bool bPlayInteractionAnimation => true;
        public Vector3 v3GetInteractionHintPosition()
        {
            return transform.position;
        }
        #endregion IInteractable

        /// <summary>
        /// Registration follows the enabled state, so a disabled item drops out of line-of-sight
        /// tracking.
        /// </summary>
        private void OnEnable()
        {
            IRegisterLineOfSightObject();
        }
        private void OnDisable()
        {
            // Drops any deferred registration, so a disabled item is not registered later when the
            // manager appears.
            MonoBehaviourSingleton<LineOfSightManager>.OnInstanceCreated -= IRegisterLineOfSightObject;
            IUnregisterLineOfSightObject();
        }
        private void OnDestroy()
        {
            // The listeners are removed only if the event manager still exists, because it may
            // already be torn down when this object is destroyed.
            if (MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance != null)
            {
                MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.RemoveListener<PlayerUnlockedSpellEvent>(OnSpellUnlocked);
                MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.RemoveListener<PlayerPossessionEvent>(OnEntityPossessed);
            }
        }

        private void Start()
        {
            // Defers setup until the core scene initializer has finished, so the singletons that
            // Initialize uses are available.
            OrderedInitializer<CoreSceneInitializer>.AddInitializedListener(Initialize);
        }

        private void Initialize()
        {
            // Announces the item, subscribes to spell unlocks so they trigger an unlock recheck,
            // and then runs the first check; a failed check dims the item.
            MonoBehaviourSingleton<UnityEventManager<ShopEvent>>.Instance.TriggerEvent(new ShopObjectCreatedEvent(this));
            MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.AddListener<PlayerUnlockedSpellEvent>(OnSpellUnlocked);

            if(!TryUnlockPurchase())
            {
                LockPurchase();
            }
        }
        /// <summary>
        /// A null visual keeps the existing visuals. The replacement is instantiated as a child and
        /// stored in m_goVisuals, so IEnableVisuals toggles the new object.
        /// </summary>
        public void ReplaceVisual(GameObject _goVisual)
        {
            if(_goVisual != null)
            {
                Destroy(m_goVisuals);
                // Should only be called during generation process so appending as a child is acceptible
                m_goVisuals = Instantiate(_goVisual, transform);
            }
        }
        /// <summary>
        /// Turns the item into an artifact product, taking its price and resource type from the
        /// data, and then refreshes the name, icon and price display.
        /// </summary>
        public void SetArtifactData(ArtifactData _artifactData)
        {
            m_eProductType = ProductType.Artifact;
            m_iResourceAmount = _artifactData.iResourceCost;
            m_artifact = _artifactData;
            m_eResourceType = _artifactData.eResourceType;
            SetShopObjectData();
        }
        /// <summary>
        /// Consumables are priced at 0, so SetShopObjectData clears the price text and resource
        /// icon; m_eResourceType is left unchanged.
        /// </summary>
        public void SetConsumable(Consumable _consumable)
        {
            m_eProductType = ProductType.Consumable;
            m_iResourceAmount = 0;
            m_consumable = _consumable;
            SetShopObjectData();
        }
        #region Purchase Logic
        private void OnTriggerEnter(Collider other)
        {
            // Registers only a player-tagged entity, and only while the item has not been picked
            // up and is unlocked.
            if(other.TryGetComponent(out Entities.SubComponents.EntityCollisionHandler entityCollisionHandler)
                && entityCollisionHandler.Entity.CompareTag("Player")
                && !m_bPickedUp
                && m_bPurchaseUnlocked)
            {
                entityCollisionHandler.Entity.SubComponent<Entities.SubComponents.EntityInteractionComponent>().RegisterInteractable(this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // Unregisters on exit regardless of lock or pickup state, so the player never keeps a
            // stale interactable.
            if (other.TryGetComponent(out Entities.SubComponents.EntityCollisionHandler entityCollisionHandler)
                && entityCollisionHandler.Entity.CompareTag("Player"))
            {
                entityCollisionHandler.Entity.SubComponent<Entities.SubComponents.EntityInteractionComponent>().UnregisterInteractable(this);
            }
        }
        /// <summary>
        /// Order matters: the resource check runs first and shows feedback on failure, then the
        /// product check, then the item is marked as picked up before the cost is deducted and the
        /// effects are applied.
        /// </summary>
        private bool TryPurchaseShopObject(Entity entity, PlayerEntityController playerEntityController)
        {
            if (bHasEnoughResources(entity, playerEntityController) == false)
            {
                // Only one feedback coroutine runs at a time; a second copy would cache the red
                // colour and restore red instead of the original.
                if (m_bNotEnoguhCurrencyCoroRunning == false)
                {
                    m_bNotEnoguhCurrencyCoroRunning = true;
                    StartCoroutine(coroNotEnoughCurrencyFeedback());
                }
                return false;
            }
            if (bCanPurchaseProductType(entity) == false)
            {
                return false;
            }

            m_bPickedUp = true;

            switch (m_eResourceType)
            {
                case ResourceType.Health:
                    // A health price is paid by damaging the buyer by the cost.
                    entity.ModifyHealth(-m_iResourceAmount);
                    break;
                case ResourceType.Experience:
                case ResourceType.Currency:
                    // Experience and currency are deducted through the static
                    // PlayerEntityController.ModifyResource rather than the passed controller.
                    PlayerEntityController.ModifyResource(m_eResourceType, -m_iResourceAmount);
                    break;
            }

            OnPurchase(entity);
            return true;
        }
        #endregion Purchase Logic

        #region Lock/Unlock
        /// <summary>
        /// Blocks purchases and dims the icon and texts to alpha 0.2; the texts and icons are
        /// restored by UnlockPurchase.
        /// </summary>
        private void LockPurchase()
        {
            m_bPurchaseUnlocked = false;
            if(m_shopObjectIcon != null)
            {
                Color color = m_shopObjectIcon.color;
                m_shopObjectIcon.color = new Color(color.r, color.g, color.b, 0.2f);
            }
            if(m_txtName != null)
            {
                m_txtName.alpha = 0.2f;
            }
            if (m_txtPrice != null)
            {
                m_txtPrice.alpha = 0.2f;
            }
        }
        /// <summary>
        /// Hides the icon, resource icon and texts completely during the delay. Afterwards it
        /// clears m_bPickedUp and unlocks, but the player has to re-enter the trigger to register
        /// again.
        /// </summary>
        private IEnumerator ReplenishShopObject(float _fDelay)
        {
            // Do not allow purchasing
            m_bPurchaseUnlocked = false;

            // Disable visualization
            Color color = m_shopObjectIcon.color;
            m_shopObjectIcon.color = new Color(color.r, color.g, color.b, 0f);
            color = m_resourceIcon.color;
            m_resourceIcon.color = new Color(color.r, color.g, color.b, 0f);
            m_txtName.alpha = 0f;
            m_txtPrice.alpha = 0f;
            // Wait for replenish timer
            yield return new WaitForSeconds(_fDelay);

            // Enable interaction on itself
            m_bPickedUp = false;
            UnlockPurchase();
        }

        /// <summary>
        /// If player 0 has no controller yet, it listens for possession and reports failure, which
        /// makes Initialize lock the item. OnEntityPossessed then retries the check.
        /// </summary>
        private bool TryUnlockPurchase()
        {
            if (MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0) == null)
            {
                MonoBehaviourSingleton<UnityEventManager<PlayerEntityEvent>>.Instance.AddListener<PlayerPossessionEvent>(OnEntityPossessed);
                return false;
            }
            // Conditions are evaluated against player 0's currently possessed entity.
            Entity entity = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(0).CurrentPossessedEntity;

            if (bIsProductTypeConditionMet(entity) == true)
            {
                UnlockPurchase();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ability products need every dependency unlocked. Artifact products need the artifact to
        /// be generic, or the ability it modifies to be unlocked. Consumables, and any other
        /// product type, always pass.
        /// </summary>
        private bool bIsProductTypeConditionMet(Entity _entity)
        {
            switch (m_eProductType)
            {
                case ProductType.Ability:
                    if(m_liAbilityDependencies.Count == 0)
                    {
                        return true;
                    }
                    for (int i = 0; i < m_liAbilityDependencies.Count; i++)
                    {
                        if(PlayerEntityController.bIsAbilityUnlocked(m_liAbilityDependencies[i]) == false)
                        {
                            return false;
                        }
                    }
                    return true;                    
                case ProductType.Artifact:
                    // Reads IActiveArtifact without a null check, so an Artifact product needs
                    // m_artifact or m_chainArtifact set before this runs.
                    return IActiveArtifact.eType == ArtifactData.ArtifactType.Generic || PlayerEntityController.bIsAbilityUnlocked(IActiveArtifact.IModifyAbility);
            }
            return true;
        }

        private void OnEntityPossessed(PlayerPossessionEvent _event)
        {
            TryUnlockPurchase();
        }

        /// <summary>
        /// Restores full opacity on every visual element, which also reverses the alpha-0 hiding
        /// done by ReplenishShopObject.
        /// </summary>
        private void UnlockPurchase()
        {
            m_bPurchaseUnlocked = true;
            if (m_shopObjectIcon != null)
            {
                Color color = m_shopObjectIcon.color;
                m_shopObjectIcon.color = new Color(color.r, color.g, color.b, 1f);
            }
            if (m_resourceIcon != null)
            {
                Color color = m_resourceIcon.color;
                m_resourceIcon.color = new Color(color.r, color.g, color.b, 1f);
            }
            if (m_txtName != null)
            {
                m_txtName.alpha = 1f;
            }
            if (m_txtPrice != null)
            {
                m_txtPrice.alpha = 1f;
            }
        }

        /// <summary>
        /// Any spell unlock may satisfy a dependency, so the event contents are ignored and the
        /// full check runs again.
        /// </summary>
        private void OnSpellUnlocked<TEvent>(TEvent _event) where TEvent : PlayerEntityEvent
        {
            TryUnlockPurchase();
        }
        #endregion Lock/Unlock

        #region Purchase Logic: Checks
        /// <summary>
        /// Health uses a strict comparison, so the buyer must keep some health. For example, with
        /// 10 health and a cost of 10, the purchase fails. Experience and currency allow spending
        /// down to exactly zero, and an unhandled resource type always fails.
        /// </summary>
        private bool bHasEnoughResources(Entity _entity, PlayerEntityController _playerEntityController)
        {
            switch (m_eResourceType)
            {
                case ResourceType.Health:
                    return _entity.DataSheetInstance.fHealth > m_iResourceAmount;
                case ResourceType.Experience:
                    return _playerEntityController.PlayerResources.iExperience >= m_iResourceAmount;
                case ResourceType.Currency:
                    return _playerEntityController.PlayerResources.iCurrency >= m_iResourceAmount;
            }
            return false;
        }
        /// <summary>
        /// Returns true for all three product types; only a value outside the enum is refused.
        /// </summary>
        private bool bCanPurchaseProductType(Entity _entity)
        {
            switch (m_eProductType)
            {
                case ProductType.Ability:
                    return true;
                case ProductType.Artifact:
                    return true;
                case ProductType.Consumable:
                    return true;
            }
            return false;
        }
        #endregion Purchase Logic: Checks

        #region Purchase Logic: Effects
        /// <summary>
        /// Applies the product, raises ShopObjectPurchasedEvent and OnSuccessfulPurchase, and then
        /// either starts the replenish timer or unregisters and destroys the item.
        /// </summary>
        public void OnPurchase(Entity _entity)
        {
            switch (m_eProductType)
            {
                case ProductType.Ability:
                    UnlockAbility();
                    break;
                case ProductType.Artifact:
                    UnlockArtifact(_entity);
                    break;
                case ProductType.Consumable:
                    // When the player already holds a consumable, a drop pickup event is raised
                    // for it before the new one is assigned.
                    if(_entity.EntityController is PlayerEntityController playerController && playerController.SpellHandler.bHasConsumable)
                    {
                        // Trigger Event to drop consumable as new consumable is being added to entity
                        MonoBehaviourSingleton<UnityEventManager<DropEvent>>.Instance.TriggerEvent(new DropPickUpInitiatedEvent(_entity, DropEntry.DropType.Consumable, true));
                    }
                    PurchaseConsumable(_entity);
                    break;
            }

            MonoBehaviourSingleton<UnityEventManager<ShopEvent>>.Instance.TriggerEvent(new ShopObjectPurchasedEvent(this));
            
            OnSuccessfulPurchase?.Invoke(this);

            // Check if the object is to be recycled, otherwise destroy it
            if (m_bReplenish == true)
            {
                // If the object is to be recycled, disable purchase, disable visuals, and start the routine for a set amount of time
                StartCoroutine(ReplenishShopObject(m_fReplenishDelay));
            }
            else
            {
                // Enable consistent unregistering by removing all listeners
                UnregisterInteractable(_entity);

                // Destroy
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Enable Artifact by setting artifact to player and marking added by pickup
        /// </summary>
        /// <param name="_entity"></param>
        private void UnlockArtifact(Entity _entity)
        {
            if (IActiveArtifact != null)
            {
                PlayerEntityController playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(_entity.iPlayerId);
                if (playerController != null)
                {
                    playerController.AddArtifact(IActiveArtifact, ArtifactChangeSource.Pickup);
                }
            }
        }
        /// <summary>
        /// Passes the consumable asset together with a fresh instantiated copy to the player's
        /// spell handler.
        /// </summary>
        private void PurchaseConsumable(Entity _entity)
        {
            if(m_consumable != null)
            {
                PlayerEntityController playerController = MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(_entity.iPlayerId);
                if (playerController != null)
                {
                    playerController.SpellHandler.SetConsumable(m_consumable, Instantiate(m_consumable), true);
                }
            }
        }
        /// <summary>
        /// Enable Ability or Ability Chain by invoking unlock on PlayerEntityController
        /// </summary>
        private void UnlockAbility()
        {
            // Only the first non-null source is used, in the order single ability, chain,
            // container; a container unlocks each ability it lists.
            if(m_ability != null)
            {
                UnlockAbility(m_ability);
                return;
            }
            if(m_abilityChain != null)
            {
                UnlockAbility(m_abilityChain);
                return;
            }
            if(m_abilityContainer != null)
            {
                for (int i = 0; i < m_abilityContainer.liAbilities.Count; i++)
                {
                    UnlockAbility(m_abilityContainer.liAbilities[i]);
                }
            }
        }
        /// <summary>
        /// Delegates to the static unlock on PlayerEntityController, so no controller instance is
        /// needed.
        /// </summary>
        private void UnlockAbility(IAbilityGetter _IAbilityGetter)
        {
            PlayerEntityController.UnlockAbility(_IAbilityGetter);
        }
        #endregion Purchase Logic: Effects

        #region Coroutines
        private IEnumerator coroNotEnoughCurrencyFeedback()
        {
            // Caches the original price colour, shows it in red for two seconds, restores it and
            // then clears the guard flag that TryPurchaseShopObject checks.
            Color colorCache = m_txtPrice.color;
            m_txtPrice.color = Color.red;
            yield return new WaitForSeconds(2f);
            m_txtPrice.color = colorCache;
            m_bNotEnoguhCurrencyCoroRunning = false;
        }
        #endregion Coroutines

        #region
        /// <summary>
        /// Sets price UI and Icon based on Resource Type
        /// </summary>
        private void SetShopObjectData()
        {
            // The first non-null product source decides the name and icon, in the order ability,
            // chain, container, artifact, consumable.
            if(m_ability != null)
            {
                if(m_txtName != null)
                {
                    m_txtName.text = m_ability.strGetName();
                }
                if(m_shopObjectIcon != null)
                {
                    m_shopObjectIcon.sprite = m_ability.Icon;
                }
            }
            else if (m_abilityChain != null)
            {
                if (m_txtName != null)
                {
                    m_txtName.text = m_abilityChain.strGetName();
                }
                if (m_shopObjectIcon != null)
                {
                    m_shopObjectIcon.sprite = m_abilityChain.GetIcon();
                }
            }
            else if (m_abilityContainer != null)
            {
                if (m_txtName != null)
                {
                    m_txtName.text = m_abilityContainer.strDescription;
                }
                if (m_shopObjectIcon != null)
                {
                    m_shopObjectIcon.sprite = m_abilityContainer.Sprite;
                }
            }
            else if (IActiveArtifact != null)
            {
                if (m_txtName != null)
                {
                    m_txtName.text = IActiveArtifact.strGetName();
                }
                if (m_shopObjectIcon != null)
                {
                    m_shopObjectIcon.sprite = IActiveArtifact.Icon;
                }
            }
            else if(m_consumable != null)
            {
                m_txtName.text = m_consumable.strGetName();
                if(m_shopObjectIcon != null)
                {
                    m_shopObjectIcon.sprite = m_consumable.GetIcon();
                }
            }

            if (m_txtPrice != null)
            {
                // A price of 0 shows no number; for example, SetConsumable produces an empty price
                // label.
                m_txtPrice.text = m_iResourceAmount == 0 ? string.Empty : m_iResourceAmount.ToString();
            }
            if(m_resourceIcon != null)
            {
                m_resourceIcon.sprite = m_iResourceAmount == 0 ? null : GetResourceIcon();
            }
        }
        /// <summary>
        /// Uses the drop constants' health, medium experience or medium currency sprite; any other
        /// resource type gets no icon.
        /// </summary>
        private Sprite GetResourceIcon()
        {
            switch (m_eResourceType)
            {
                case ResourceType.Health:
                    return m_dropConstants.Health.Sprite;
                case ResourceType.Experience:
                    return m_dropConstants.MediumExperience.Sprite;
                case ResourceType.Currency:
                    return m_dropConstants.MediumCurrency.Sprite;
            }
            return null;
        }
        #endregion System
    }
}
