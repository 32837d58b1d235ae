/*
 * Payload types for player-related events, each a PlayerEntityEvent carrying the sending entity
 * and a player index, plus PlayerEntityEventManager, a UnityEventManager fixed to that base type.
 * Some payload fields are set through constructors; others are public fields left at defaults for
 * the sender to assign after construction.
 */
namespace ELLEDEX.Entities
{
    using WelroRix.Unity.EventManager;
    using ELLEDEX.Entities.PossessionSystem;
    using ELLEDEX.EntityAbilities;
    using ELLEDEX.EntityAbilities.Spells;
    using ELLEDEX.EntityStatSystem;
    using ELLEDEX.Consumables;
    using UnityEngine;

    /// <summary>
    /// Abstract base; every subclass passes sender and player index through its constructor.
    /// </summary>
    public abstract class PlayerEntityEvent : GameEvent
    {
        public Entity m_entitySender = null;
        /// <summary>
        /// The constructor always overwrites this, so -1 appears only when a caller passes it.
        /// </summary>
        public int m_iRePlayer = -1;

        public PlayerEntityEvent(Entity _entitySender, int _iRePlayer)
        {
            this.m_entitySender = _entitySender;
            this.m_iRePlayer = _iRePlayer;
        }
    }

    public class PlayerToggleWandEvent : PlayerEntityEvent
    {
        /// <summary>
        /// Not a constructor parameter; the sender sets it after construction.
        /// </summary>
        public bool m_bWandActive = false;

        public PlayerToggleWandEvent(Entity _entitySender, int _iRePlayer)
            : base(_entitySender, _iRePlayer)
        {
        }
    }

    public class PlayerUnlockedSpellEvent : PlayerEntityEvent
    {
        /// <summary>
        /// m_ISpell and m_iUnlockedSpells are not set by the constructor and must be assigned by
        /// the sender.
        /// </summary>
        public IAbilityGetter m_ISpell;
        public SpellSelectionPreset[] m_arSpellPresets;
        public int m_iUnlockedSpells = 0;
        public PlayerSpellData m_spellData = null;

        public PlayerUnlockedSpellEvent(Entity _entitySender, int _iRePlayer, SpellSelectionPreset[] _arSpellPresets, PlayerSpellData _spellData)
            : base(_entitySender, _iRePlayer)
        {
            this.m_arSpellPresets = _arSpellPresets;
            this.m_spellData = _spellData;
        }
    }

    public class PlayerPossessionEvent : PlayerEntityEvent
    {
        public PlayerEntityController m_entityController;

        public PlayerPossessionEvent(Entity _entitySender, int _iRePlayer, PlayerEntityController _entityController)
            : base(_entitySender, _iRePlayer)
        {
            this.m_entityController = _entityController;
        }
    }

    public class PlayerOverridePossessionEvent : PlayerEntityEvent
    {
        public PlayerEntityController m_entityController;

        public PlayerOverridePossessionEvent(Entity _entitySender, int _iRePlayer, PlayerEntityController _entityController)
            : base(_entitySender, _iRePlayer)
        {
            this.m_entityController = _entityController;
        }
    }

    public class PlayerTargetLockChangedEvent : PlayerEntityEvent
    {
        /// <summary>
        /// Left false by the constructor; the sender assigns it.
        /// </summary>
        public bool m_bLockedOnTarget;

        public PlayerTargetLockChangedEvent(Entity _entitySender, int _iRePlayer)
            : base(_entitySender, _iRePlayer)
        {
        }
    }

    public class ActiveSpellPresetChangedEvent : PlayerEntityEvent
    {
        /// <summary>
        /// All three fields stay at their defaults unless the sender assigns them after
        /// construction.
        /// </summary>
        public PlayerSpellData m_playerSpellData = null;
        public bool m_bUseOverrideSpellPreset = false;
        public bool m_bTriggeredByPlayerInput = false;

        public ActiveSpellPresetChangedEvent(Entity _entitySender, int _iRePlayer) : base(_entitySender, _iRePlayer)
        {
        }
    }

    public class PlayerTargetJiggleInputEvent : PlayerEntityEvent
    {
        /// <summary>
        /// Not set by the constructor; the sender assigns the input vector.
        /// </summary>
        public Vector2 m_v2Input;

        public PlayerTargetJiggleInputEvent(Entity _entitySender, int _iRePlayer) : base(_entitySender, _iRePlayer)
        {
        }
    }

    public class PlayerTargetingDataChangedEvent : PlayerEntityEvent
    {
        public PlayerTargetingData m_targetingData;
        public Entity m_targetBeforeChange;

        /// <summary>
        /// The only constructor here with a default player index of -1.
        /// </summary>
        public PlayerTargetingDataChangedEvent(Entity _entitySender, int _iRePlayer = -1) : base(_entitySender, _iRePlayer)
        {

        }

        /// <summary>
        /// Overrides Dispose to drop the reference to the previous target.
        /// </summary>
        public override void Dispose()
        {
            m_targetBeforeChange = null;
        }
    }

    public class PlayerHeldConsumableUsableStateChangedEvent : PlayerEntityEvent
    {
        public PlayerConsumableData m_consumableData;

        public PlayerHeldConsumableUsableStateChangedEvent(Entity _entitySender, int _iRePlayer, PlayerConsumableData _consumableData) : base(_entitySender, _iRePlayer)
        {
            m_consumableData = _consumableData;
        }
    }

    public class PlayerHeldConsumableChangedEvent : PlayerEntityEvent
    {
        public Consumable m_consumable;
        /// <summary>
        /// Both flags and the consumable come straight from the constructor arguments.
        /// </summary>
        public bool m_bOnPossession;

        public bool m_bIsInActiveSpellPreset;

        public PlayerHeldConsumableChangedEvent(Entity _entitySender, int _iRePlayer, Consumable _consumable, bool _bOnPossession, bool _bIsInActiveSpellPreset) : base(_entitySender, _iRePlayer)
        {
            m_consumable = _consumable;
            m_bOnPossession = _bOnPossession;
            m_bIsInActiveSpellPreset = _bIsInActiveSpellPreset;
        }
    }

    public class PlayerActiveWildcardSpellChangedEvent : PlayerEntityEvent
    {
        public PlayerSpellData m_spellData;

        /// <summary>
        /// m_bInstantUiUpdate and m_iScrollDirection are left to the sender; only the spell data
        /// comes through the constructor.
        /// </summary>
        public bool m_bInstantUiUpdate = false;

        public int m_iScrollDirection;

        public PlayerActiveWildcardSpellChangedEvent(Entity _entitySender, int _iRePlayer, PlayerSpellData _spellData) : base(_entitySender, _iRePlayer)
        {
            m_spellData = _spellData;
        }
    }


    public class PlayerUnlockedStatModEvent : PlayerEntityEvent
    {
        public EntityStatMod_SO m_statMod = null;

        public PlayerUnlockedStatModEvent(Entity _entitySender, int _iRePlayer, EntityStatMod_SO _statMod) : base(_entitySender, _iRePlayer)
        {
            m_statMod = _statMod;
        }
    }

    /// <summary>
    /// Empty subclass that gives UnityEventManager a concrete type for the events above.
    /// </summary>
    public class PlayerEntityEventManager : UnityEventManager<PlayerEntityEvent>
    {
    }
}
