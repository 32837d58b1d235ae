using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using Sirenix.Utilities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.EntityAbilities.GlobalAbilities
{
    /// <summary>
    /// Handles GlobalAbility usage that is not mapped towards a specific Entity, mainly for Objective side usage.
    /// </summary>
    /// <remarks>
    /// Registration is done by simply supplied a <see cref="GlobalAbilityRegistrationData"/>.
    /// 
    /// The GlobalAbilityManager itself is only responsible for <see cref="GlobalAbilityHandler"/>'s availability and registration of new registration data.
    /// <see cref="GlobalAbilityHandler"/> is reponsible for casting the desired ability and returning itself when it is done.
    /// </remarks>
    public class GlobalAbilityManager : MonoBehaviourSingleton<GlobalAbilityManager>
    {
        [SerializeField]
        private AbilityConstants m_abilityConstants = null;

        /// <summary>
        /// Counts every handler this manager still holds, so a new handler gets the current total
        /// as its index. Handlers disposed on a hub/dungeon transition drop out of both
        /// collections, so indices can repeat after a transition.
        /// </summary>
        private int iCreatedGlobalAbilityHandler 
        { 
            // Example: 2 idle handlers plus 3 active ones gives 5, which becomes the index of the
            // next handler created.
            get { return m_availableAbilityHandlers.Count + m_liActiveGlobalAbilityHandler.Count; }
        }

        /// <summary>
        /// If a global ability has the 'SingleCast'-setting enabled and it was already casted this frame, we don't allow casting again.
        /// </summary>
        private static HashSet<IAbilityGetter> s_hashSingleCastAbilitiesThisFrame = null;

        /// <summary>
        /// Only ever set from outside; nothing in this class reads it.
        /// </summary>
        public bool bInCastSequence { get; set; } = false;

        // The currently active handler that are casting a global ability.
        private List<GlobalAbilityHandler> m_liActiveGlobalAbilityHandler = new List<GlobalAbilityHandler>();
        // All Handler available to assign a registration data to and cast it.
        // Stack so we never reallocate memory
        private Stack<GlobalAbilityHandler> m_availableAbilityHandlers = new Stack<GlobalAbilityHandler>();

        protected override void Awake()
        {
            base.Awake();

            // Initialize helper for singlecast abilities
            s_hashSingleCastAbilitiesThisFrame = new HashSet<IAbilityGetter>();

            // Subscribe to handle global ability handler disposing
            GameStateManager.OnGameStateChanged += OnGameStateChanged;
        }

        /// <summary>
        /// If game state is hub to dungeon or dungeon to hub, available global ability handlers will be disposed.
        /// </summary>
        [Tooltip("If game state is hub to dungeon or dungeon to hub, available global ability handlers will be disposed.")]
        private void OnGameStateChanged(GameStateManager.GameState _eGameState)
        {
            // Only handlers that are idle are disposed here. Active handlers keep running and are
            // pushed back onto the stack when they finish.
            if (_eGameState == GameStateManager.GameState.StartHubToDungeonTransition || _eGameState == GameStateManager.GameState.StartDungeonToHubTransition)
            {
                // All available handlers must be disposed
                m_availableAbilityHandlers.ForEach(x => x.Dispose());

                // Clear all available handlers, because they are now all Disposed
                m_availableAbilityHandlers.Clear();
            }
        }

        /// <summary>
        /// The set is nulled, so any RegisterGlobalAbility call with a single-cast registration
        /// after this point would throw.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Clear helper for singlecast abilities
            s_hashSingleCastAbilitiesThisFrame = null;

            // Unsubscribing matters because the event is static and would otherwise keep this
            // destroyed object reachable.
            GameStateManager.OnGameStateChanged -= OnGameStateChanged;
        }

        /// <summary>
        /// Can be called to enqueue a global ability for casting.
        /// </summary>
        public void RegisterGlobalAbility(GlobalAbilityRegistrationData _regData)
        {
            // Registrations that are null or have no ability are dropped with an error, so callers
            // get no handler and no cast.
            if (_regData == null || _regData.Ability == null)
            {
                Debug.LogError("Either a registration data or the referenced ability in a registration data is null!");
                return;
            }

            // The set is cleared at the end of this manager's Update. A registration made after
            // that in the same frame can therefore pass again, depending on script execution
            // order.
            if (_regData.bSingleCast)
            {
                // We want to single cast this global ability, check whether it was casted by another GlobalAbilityRegistrationData this frame
                // If so, discard it.
                if (!s_hashSingleCastAbilitiesThisFrame.Add(_regData.Ability))
                {
                    // A duplicate single-cast registration is silently dropped without being
                    // logged.
                    return;
                }
            }

            AssignHandler(_regData);
        }

        /// <summary>
        /// Assigns handler data and let him start doing its job, managed over time.
        /// </summary>
        private void AssignHandler(GlobalAbilityRegistrationData _regData)
        {
            // Pooled handlers are reused before new ones are made. A new handler counts the pool
            // and active list before it is added, so with 0 held it receives index 0.
            GlobalAbilityHandler handler = m_availableAbilityHandlers.Count > 0 ? m_availableAbilityHandlers.Pop() : new GlobalAbilityHandler(m_abilityConstants, iCreatedGlobalAbilityHandler);

            // If bSetData rejects the data, the handler is neither put back on the stack nor added
            // to the active list. Only a newly created handler would then be left unreferenced; a
            // popped one would drop out of the pool.
            if (handler.bSetData(_regData))
            {
                // The handler is added to the active list before casting. A cast that finishes at
                // once can then remove it again through SetAbilityHandlerAvailable.
                m_liActiveGlobalAbilityHandler.Add(handler);
                // Position and rotation are updated before the state machine is built and the cast
                // starts, so the cast begins from the current target pose.
                handler.TryUpdateAbilityPositionAndRotation();
                handler.InitStateMachine();
                handler.CastGlobalAbility();
            }
        }

        private void Update()
        {
            // Handlers are updated before the single-cast set is cleared, so registrations made
            // during handler updates are still limited by this frame's set.
            UpdateGlobalAbilityHandler(Time.deltaTime);

            // Clean up for next frame
            s_hashSingleCastAbilitiesThisFrame.Clear();
        }

        /// <summary>
        /// Managing <see cref="m_liActiveGlobalAbilityHandler"/> state machines.
        /// </summary>
        private void UpdateGlobalAbilityHandler(float _fDeltaTime)
        {
            // Count is read on every pass, and a handler that finishes can remove itself during
            // OnUpdate. When that happens, the next handler shifts into the freed slot and is
            // skipped for this frame.
            for (int i = 0; i < m_liActiveGlobalAbilityHandler.Count; i++)
            {
                m_liActiveGlobalAbilityHandler[i].OnUpdate(_fDeltaTime);
            }
        }

        /// <summary>
        /// Unregisters a global ability with specific data.
        /// </summary>
        /// <remarks>
        /// Unregistering a global ability can only happen with the <see cref="FinishUsingAbilityMode"/>.<see cref="FinishUsingAbilityMode.SafeInterrupt"/> and <see cref="FinishUsingAbilityMode.InstantInterrupt"/> right now,
        /// because global abilities activation is done by timings, not by external call (e.g. an EntityAbility can also be activated by fixed timings, but you can let go of the trigger at anytime).
        /// </remarks>
        public void UnregisterGlobalAbility(GlobalAbilityRegistrationData _regData, EntityAbilityHandler.FinishUsingAbilityMode _finishUsingAbilityMode)
        {
            // Matching is done by reference, so a copy made with the copy constructor will not
            // find the handler of its original.
            GlobalAbilityHandler globalAbilityHandler = m_liActiveGlobalAbilityHandler.FirstOrDefault(x => x.AbilityRegistrationData == _regData);

            // Unknown registrations and handlers that are already disposing themselves are
            // ignored.
            if (globalAbilityHandler == null || globalAbilityHandler.bIsSelfDisposing)
            {
                return;
            }

            // A handler that is not in a cast sequence is left running and is not interrupted.
            if (globalAbilityHandler.bInCastSequence)
            {
                globalAbilityHandler.IInterruptAbility(_finishUsingAbilityMode);
            }
        }

        /// <summary>
        /// Moves a <see cref="GlobalAbilityHandler"/> state to the available global ability handlers.
        /// </summary>
        internal void SetAbilityHandlerAvailable(GlobalAbilityHandler _handler)
        {
            // The handler leaves the active list before it joins the pool, so it is never in both
            // collections.
            RemoveActiveAbilityHandler(_handler);
            AddAvailableAbilityHandler(_handler);
        }

        private void AddAvailableAbilityHandler(GlobalAbilityHandler _handler)
        {
            // Contains is a linear scan. It keeps a handler from being pushed twice when it
            // reports availability more than once.
            if (m_availableAbilityHandlers.Contains(_handler) == false)
            {
                m_availableAbilityHandlers.Push(_handler);
            }
        }
        private void RemoveActiveAbilityHandler(GlobalAbilityHandler _handler)
        {
            // Contains followed by Remove scans the list twice. List.Remove alone already does
            // nothing when the handler is absent.
            if (m_liActiveGlobalAbilityHandler.Contains(_handler))
            {
                m_liActiveGlobalAbilityHandler.Remove(_handler);
            }
        }
    }
}
