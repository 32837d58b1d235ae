/*
 * Plays an audio playlist on an AudioZoneGroup while a player is inside this trigger. With
 * m_bEnableDuringEncounter set, a player entering only arms the zone, and playback waits for an
 * encounter of the configured type and ends when that encounter completes. All zones share two
 * static maps keyed by group: the zone currently playing, and the list of zones claiming that
 * group in entry order. When the playing zone leaves, the most recently added remaining zone
 * replays, and if none remain the group stops. Returning to the main menu and destroying the zone
 * both disable or release it through the same exit path.
 */
using WelroRix.Extensions;
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX.Encounter;
using ELLEDEX.Entities.PossessionSystem;
using WelroRix.Maths;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;
using WelroRix.Unity.Extensions;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Audio;
using ELLEDEX.Entities.SubComponents;
using UnityEngine.Serialization;

namespace ELLEDEX.Entities
{
    [SelectionBase]
    public class POF_AudioZone : MonoBehaviour
    {
        /// <summary>
        /// Per group, the zone whose playlist was last started; removed once no zone of that group
        /// claims it.
        /// </summary>
        private static Dictionary<AudioZoneGroup, POF_AudioZone> s_dictActiveAudioZones = new Dictionary<AudioZoneGroup, POF_AudioZone>();
        /// <summary>
        /// Per group, the zones claiming it in entry order. A zone is added once per entering
        /// player, so with two players inside it appears twice and stays listed until both exits
        /// are processed.
        /// </summary>
        private static Dictionary<AudioZoneGroup, List<POF_AudioZone>> s_dictActiveAudioZoneTriggers = new Dictionary<AudioZoneGroup, List<POF_AudioZone>>();

        [SerializeField, VCSInlineEditor] private AudioZoneGroup m_audioZoneGroup;
        [SerializeField, VCSInlineEditor] private AudioPlaylist m_playlist;
        [SerializeField, Tooltip("Randomly select a clip from the playlist.")] private bool m_bShuffle;
        [SerializeField, Tooltip("Loop the played clip.")] private bool m_bLoop;
        [SerializeField, Tooltip("If true, pauses the Audio Source after fading out instead of stopping it.")] private bool m_bPauseAfterFadeOut;
        [SerializeField, Tooltip("Starts as soon as the next combat encounter starts and stops when the encounter is finished.")] [FormerlySerializedAs("m_bFadeOutAfterEncounter")] private bool m_bEnableDuringEncounter;
        [SerializeField] private Encounter.Encounter.EncounterType m_eEnableForEncounterType = Encounter.Encounter.EncounterType.Combat;
        [SerializeField] private Color m_gizmoColor = Color.yellow;

        /// <summary>
        /// Players currently inside; HashSet membership stops a second collider of the same entity
        /// from counting twice. ForcePlayerExitTrigger sets it to null.
        /// </summary>
        private HashSet<Entity> m_hashPlayersInTrigger;
        /// <summary>
        /// Set in OnDestroy so that Play and Stop no longer call into the audio manager.
        /// </summary>
        private bool m_bDestroyed;
        /// <summary>
        /// The encounter currently enabling this zone, or null when none is being tracked.
        /// </summary>
        private Encounter.Encounter m_encounter;

        private bool bHasGroup => m_audioZoneGroup != null;
        
        private bool bHasPlaylist => m_playlist != null;

        private void Awake()
        {
            m_hashPlayersInTrigger = new HashSet<Entity>();

            // A zone without a playlist is deactivated before it registers any listener.
            if (m_playlist == null)
            {
                Debug.LogError($"AudioZone {name} does not have a playlist assigned!", this);
                gameObject.SetActive(false);
                return;
            }

            // The back-to-menu listener is only added once the core scene initializer reports
            // completion.
            OrderedInitializer<CoreSceneInitializer>.AddInitializedListener(OnCoreSceneInitialized);
        }

        private void OnCoreSceneInitialized()
        {
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.AddListener<BackToMainMenuEvent>(OnBackToMenu);
        }

        private void OnBackToMenu(BackToMainMenuEvent _event)
        {
            // The collider is switched off first, then the players inside are released.
            DisableAudioZone();
            ForcePlayerExitTrigger();
        }

        private void OnDestroy()
        {
            if (MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance != null)
            {
                MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.RemoveListener<BackToMainMenuEvent>(OnBackToMenu);
            }

            // Only encounter-mode zones subscribe to these events, so only they need to
            // unsubscribe.
            if (m_bEnableDuringEncounter)
            {
                EntityManager.OnPlayerCombatStateChanged -= OnPlayerCombatStateChanged;

                if (MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance != null)
                {
                    MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance.RemoveListener<EncounterStartedEvent>(OnEncounterStarted);
                    MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance.RemoveListener<EncounterCompletedEvent>(OnEncounterFinished);
                }
            }

            // Set before the forced exit, so the exit path updates the static maps but this zone's
            // Stop call does nothing.
            m_bDestroyed = true;
            ForcePlayerExitTrigger();
        }

        private void ForcePlayerExitTrigger()
        {
            // The whole set is dropped and one exit is processed. OnPlayerExitedZone returns early
            // if this zone isn't listed, for example in encounter mode before an encounter has
            // started.
            if (m_hashPlayersInTrigger != null && m_hashPlayersInTrigger.Count > 0)
            {
                m_hashPlayersInTrigger = null;
                OnPlayerExitedZone();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.TryGetComponent(out EntityCollisionHandler collisionHandler) && collisionHandler.Entity.CompareTag("Player") && m_hashPlayersInTrigger.Add(collisionHandler.Entity))
            {
                // In encounter mode, entering only waits for an encounter; playback starts later
                // in OnEncounterStarted.
                if (m_bEnableDuringEncounter)
                {
                    MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance.AddListener<EncounterStartedEvent>(OnEncounterStarted);
                }
                else
                {
                    OnPlayerEnteredTrigger();
                }
            }
        }

        private void OnPlayerEnteredTrigger()
        {
            // The group's list is created lazily on first use and then kept, even when it becomes
            // empty.
            if (!s_dictActiveAudioZoneTriggers.TryGetValue(m_audioZoneGroup, out List<POF_AudioZone> zoneList))
            {
                zoneList = new List<POF_AudioZone>();
                s_dictActiveAudioZoneTriggers[m_audioZoneGroup] = zoneList;
            }

            zoneList.Add(this);

            SetActiveAndPlay();
        }

        private void SetActiveAndPlay()
        {
            // The zone entered last takes over its group, replacing whichever zone was playing
            // there.
            s_dictActiveAudioZones[m_audioZoneGroup] = this;

            Play();
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent(out EntityCollisionHandler collisionHandler) && collisionHandler.Entity.CompareTag("Player") && m_hashPlayersInTrigger.Remove(collisionHandler.Entity))
            {
                if (m_bEnableDuringEncounter)
                {
                    // In encounter mode the zone stays armed until the last player has left.
                    if (m_hashPlayersInTrigger.Count == 0)
                    {
                        MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance.RemoveListener<EncounterStartedEvent>(OnEncounterStarted);
                        LeaveActiveEncounter();
                    }
                }
                else
                {
                    OnPlayerExitedZone();
                }
            }
        }

        private void OnPlayerExitedZone()
        {
            if (!s_dictActiveAudioZoneTriggers.TryGetValue(m_audioZoneGroup, out List<POF_AudioZone> zoneList))
            {
                return;
            }

            // The early returns cover zones that never started playing, such as an encounter zone
            // whose encounter hasn't begun.
            if (!zoneList.Remove(this))
            {
                return;
            }

            // A zone that isn't the active one just drops out of the list; playback continues
            // unchanged.
            if (s_dictActiveAudioZones[m_audioZoneGroup] == this)
            {
                OnRemovedFromZoneList(zoneList);
            }
        }

        private void OnRemovedFromZoneList(List<POF_AudioZone> _zoneList)
        {
            // Example: zones A and then B are entered, so B is active. When B exits, the list
            // becomes [A] and A replays. If A then exits, the list is empty, the group key is
            // removed and playback stops.
            if (_zoneList.Count > 0)
            {
                _zoneList.GetLast().SetActiveAndPlay();
            }
            else
            {
                s_dictActiveAudioZones.Remove(m_audioZoneGroup);

                Stop();
            }
        }

        private void OnEncounterStarted(EncounterStartedEvent _event)
        {
            // Encounters of other types leave the zone waiting.
            if (_event.m_encounter.eEncounterType != m_eEnableForEncounterType)
            {
                return;
            }

            // The start listener is swapped for the completion listener, so only one encounter is
            // tracked at a time.
            MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance.RemoveListener<EncounterStartedEvent>(OnEncounterStarted);
            MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance.AddListener<EncounterCompletedEvent>(OnEncounterFinished);

            m_encounter = _event.m_encounter;

            // For combat encounters, playback waits until the player is actually in combat; other
            // encounter types start at once.
            if (m_eEnableForEncounterType == Encounter.Encounter.EncounterType.Combat)
            {
                if (MonoBehaviourSingleton<EntityManager>.Instance.bPlayerInCombat)
                {
                    OnPlayerCombatStateChanged(true);
                }
                else
                {
                    // This subscription stays pending until combat begins or LeaveActiveEncounter
                    // removes it.
                    EntityManager.OnPlayerCombatStateChanged += OnPlayerCombatStateChanged;
                }
            }
            else
            {
                OnPlayerEnteredTrigger();
            }
        }

        private void OnPlayerCombatStateChanged(bool _bPlayerInCombat)
        {
            // Leaving combat is ignored. The handler unsubscribes on the first true value, so it
            // starts playback once per encounter.
            if (!_bPlayerInCombat)
            {
                return;
            }

            EntityManager.OnPlayerCombatStateChanged -= OnPlayerCombatStateChanged;

            OnPlayerEnteredTrigger();
        }

        private void OnEncounterFinished(EncounterCompletedEvent _event)
        {
            // Completions of other encounters are ignored.
            if (_event.m_encounter != m_encounter)
            {
                return;
            }

            LeaveActiveEncounter();

            // This is reached only while players are still inside, because the last player leaving
            // removes the completion listener. The zone is therefore re-armed for the next
            // encounter.
            MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance.AddListener<EncounterStartedEvent>(OnEncounterStarted);
        }

        private void LeaveActiveEncounter()
        {
            // Nothing to undo if the last player leaves before any matching encounter started.
            if (m_encounter == null)
            {
                return;
            }

            // A pending combat-state subscription only exists if the player never entered combat.
            // Once in combat, the handler has either unsubscribed itself or was never subscribed.
            if (m_eEnableForEncounterType == Encounter.Encounter.EncounterType.Combat && MonoBehaviourSingleton<EntityManager>.Instance.bPlayerInCombat == false)
            {
                EntityManager.OnPlayerCombatStateChanged -= OnPlayerCombatStateChanged;
            }

            m_encounter = null;

            MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance.RemoveListener<EncounterCompletedEvent>(OnEncounterFinished);
            // If playback never started because combat never began, this zone isn't listed and the
            // call returns without effect.
            OnPlayerExitedZone();
        }

        public void DisableAudioZone()
        {
            gameObject.CustomEnableCollider(false, false);
        }

        private void Play()
        {
            if (m_bDestroyed)
            {
                return;
            }

            // Shuffle, loop and pause-after-fade settings are passed to the group manager with
            // each play request.
            MonoBehaviourSingleton<AudioManager>.Instance.AudioGroupManager.Play(m_audioZoneGroup, m_playlist, m_bShuffle, m_bLoop, m_bPauseAfterFadeOut);
        }

        private void Stop()
        {
            if (m_bDestroyed)
            {
                return;
            }

            MonoBehaviourSingleton<AudioManager>.Instance.AudioGroupManager.Stop(m_audioZoneGroup);
        }
    }
}
