/*
 * Defines payloads for player-level events. Each derives from PlayerEvent, which carries the
 * player id passed to its constructor. Subclasses add fields for resource changes, pause toggles,
 * interactable changes, interaction input progress and selection, and artifact loading, changes,
 * imprinting and clearing. Several constructors set only the id, leaving the other public fields
 * at their defaults for the sender to fill before raising the event.
 */
using ELLEDEX.Artifacts;
using ELLEDEX.Interactables;
using static ELLEDEX.PlayerProgression.PlayerResources;

namespace ELLEDEX.Entities.PossessionSystem
{
    public class PlayerEvent : WelroRix.Unity.EventManager.GameEvent
    {
        /// <summary>
        /// Set once by every subclass through the base constructor.
        /// </summary>
        public int m_iPlayerId;

        public PlayerEvent(int _iPlayerId)
        {
            m_iPlayerId = _iPlayerId;
        }
    }

    public class PlayerDefeatedEvent : PlayerEvent
    {
        public PlayerDefeatedEvent(int _iPlayerId) : base(_iPlayerId)
        {
        }
    }

    public class PlayerResourceModifiedEvent : PlayerEvent
    {
        public ResourceType m_eResourceType;
        public int m_iAmountChanged;
        public int m_iNewValue;

        /// <summary>
        /// The type, amount and new value stay at their defaults (0) unless assigned after
        /// construction.
        /// </summary>
        public PlayerResourceModifiedEvent(int _iPlayerId) : base(_iPlayerId)
        {
        }

        public PlayerResourceModifiedEvent(int _iPlayerId, ResourceType _eResourceType, int _iAmountChanged, int _iNewValue) : base(_iPlayerId)
        {
            m_eResourceType = _eResourceType;
            m_iAmountChanged = _iAmountChanged;
            m_iNewValue = _iNewValue;
        }
    }

    public class PlayerTogglePauseMenuEvent : PlayerEvent
    {
        public bool m_bPaused;

        /// <summary>
        /// m_bPaused stays false unless the sender sets it before raising.
        /// </summary>
        public PlayerTogglePauseMenuEvent(int _iPlayerId) : base(_iPlayerId)
        {
        }
    }

    public class BackToMainMenuEvent: PlayerEvent
    {
        /// <summary>
        /// Always uses player id 0, whichever player triggered it.
        /// </summary>
        public BackToMainMenuEvent() : base(0)
        {
        }
    }

    public class PlayerInteractableChangedEvent : PlayerEvent
    {

        /// <summary>
        /// interactable that is being removed from the interactables in range list
        /// </summary>
        public IInteractable m_IOldInteractable;

        /// <summary>
        /// new active interactable
        /// </summary>
        public IInteractable m_IActiveInteractable;

        /// <summary>
        /// if the player's main abilities are locked (interaction bool is false, or manual interaction is canceled)
        /// </summary>
        public bool m_bInteractionEnabled;

        /// <summary>
        /// The old and new interactables are passed separately, so listeners can clean up one and
        /// set up the other from a single event.
        /// </summary>
        public PlayerInteractableChangedEvent(int _iPlayerId,  IInteractable _IOldInteractable, IInteractable _IActiveInteractable, bool _bInteractionEnabled) : base (_iPlayerId)
        {
            m_IOldInteractable = _IOldInteractable;
            m_IActiveInteractable = _IActiveInteractable;
            m_bInteractionEnabled = _bInteractionEnabled;
        }
    }

    public class PlayerInteractionInputUpdateEvent : PlayerEvent
    {
        public float m_fInputProgress;

        /// <summary>
        /// Only the id is set here, and m_fInputProgress must be filled in afterwards.
        /// </summary>
        public PlayerInteractionInputUpdateEvent(int _iPlayerId) : base(_iPlayerId)
        {
        }
    }

    public class PlayerInteractionSelectedEvent : PlayerEvent
    {
        public int m_iInteractionSelected;

        /// <summary>
        /// m_iInteractionSelected stays 0 unless assigned after construction.
        /// </summary>
        public PlayerInteractionSelectedEvent(int _iPlayerId) : base(_iPlayerId)
        {
        }
    }


    public class PlayerArtifactsLoadedEvent : PlayerEvent
    {
        public PlayerArtifactData m_playerArtifactData;

        /// <summary>
        /// Takes the artifact data before the player id, unlike PlayerArtifactsChangedEvent, which
        /// takes the id first.
        /// </summary>
        public PlayerArtifactsLoadedEvent(PlayerArtifactData _playerArtifactData, int _iPlayerId) : base(_iPlayerId)
        {
            m_playerArtifactData = _playerArtifactData;
        }
    }

    public class PlayerArtifactsChangedEvent : PlayerEvent
    {
        public PlayerArtifactData m_playerArtifactData;
        public IAbilityArtifact m_IArtifactChanged;
        public int m_iAmount;
        public ArtifactChangeSource m_eSource;

        /// <summary>
        /// Carries both the full artifact data and the single artifact changed, with its amount and
        /// source, so listeners need not diff the data.
        /// </summary>
        public PlayerArtifactsChangedEvent(int _iPlayerId, PlayerArtifactData _playerArtifactData, IAbilityArtifact _IArtifactChanged, int _iAmount, ArtifactChangeSource _eSource) : base(_iPlayerId)
        {
            m_playerArtifactData = _playerArtifactData;
            m_IArtifactChanged = _IArtifactChanged;
            m_iAmount = _iAmount;
            m_eSource = _eSource;
        }
    }

    public class PlayerImprintedArtifactChangedEvent : PlayerEvent
    {
        public IAbilityArtifact m_iImprintedArtifact;

        /// <summary>
        /// Takes the artifact first and the player id last, like PlayerArtifactsLoadedEvent.
        /// </summary>
        public PlayerImprintedArtifactChangedEvent(IAbilityArtifact _iImprintedArtifact, int _iPlayerId) : base(_iPlayerId)
        {
            m_iImprintedArtifact = _iImprintedArtifact;
        }
    }

    public class PlayerArtifactsClearedEvent: PlayerEvent
    {
        public PlayerArtifactsClearedEvent(int _iPlayerId) : base(_iPlayerId)
        {

        }

    }
}
