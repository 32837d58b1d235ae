/*
 * Turns on an audio mixer snapshot while player 0 is inside this trigger and turns it off when the
 * player leaves. A static count per snapshot is shared across all instances, so overlapping
 * triggers with the same snapshot add it once and remove it only when the last is left. A
 * per-instance collider count handles a player entity with several colliders, and OnDisable
 * releases the instance's share if disabled while occupied.
 */
namespace ELLEDEX.Entities
{
    using WelroRix.Singletons;
    using ELLEDEX.Audio;
    using ELLEDEX.Entities.SubComponents;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Audio;

    public class PlayerAudioSnapshotTrigger : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance and keyed by snapshot; entries are never removed, their count
        /// just returns to 0.
        /// </summary>
        private static Dictionary<AudioMixerSnapshot, int> s_dictPlayerInTriggersPerSnapshot = new Dictionary<AudioMixerSnapshot, int>();

        [SerializeField] private AudioMixerSnapshot m_snapshot;

        private bool m_bPlayerInTrigger = false;

        private int m_iPlayerCollidersInTrigger = 0;

        private void OnDisable()
        {
            if (m_bPlayerInTrigger)
            {
                OnPlayerExitedTrigger();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only colliders carrying an EntityCollisionHandler are considered, and a missing
            // snapshot disables the trigger entirely.
            if (m_snapshot == null || other.gameObject.TryGetComponent(out EntityCollisionHandler collisionHandler) == false)
            {
                return;
            }

            if (collisionHandler.Entity.bIsPlayerEntity && collisionHandler.Entity.iPlayerId == 0)
            {
                // Each of the player's colliders is counted, but only the first adds to the
                // snapshot's count.
                m_iPlayerCollidersInTrigger++;
                if (m_bPlayerInTrigger == false)
                {
                    OnPlayerEnteredTrigger();
                }
            }
        }

        private void OnPlayerEnteredTrigger()
        {
            m_bPlayerInTrigger = true;

            // TryGetValue leaves 0 for an unseen snapshot. Example: two triggers share a snapshot;
            // entering the first gives 1 and adds it, the second gives 2, leaving one gives 1,
            // leaving both gives 0 and removes it.
            s_dictPlayerInTriggersPerSnapshot.TryGetValue(m_snapshot, out int iPlayersInTrigger);
            iPlayersInTrigger++;
            s_dictPlayerInTriggersPerSnapshot[m_snapshot] = iPlayersInTrigger;

            if (iPlayersInTrigger == 1)
            {
                MonoBehaviourSingleton<AudioManager>.Instance.AddActiveAudioSnapshot(m_snapshot);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // The m_bPlayerInTrigger check stops exits that arrive after OnDisable already
            // released the share from decrementing twice.
            if (m_snapshot == null || m_bPlayerInTrigger == false || other.gameObject.TryGetComponent(out EntityCollisionHandler collisionHandler) == false)
            {
                return;
            }

            if (collisionHandler.Entity.bIsPlayerEntity && collisionHandler.Entity.iPlayerId == 0)
            {
                m_iPlayerCollidersInTrigger--;
                if (m_iPlayerCollidersInTrigger == 0)
                {
                    OnPlayerExitedTrigger();
                }
            }
        }

        private void OnPlayerExitedTrigger()
        {
            m_bPlayerInTrigger = false;
            // Reset because OnDisable can call this while colliders are still counted inside.
            m_iPlayerCollidersInTrigger = 0;

            s_dictPlayerInTriggersPerSnapshot.TryGetValue(m_snapshot, out int iPlayersInTrigger);
            iPlayersInTrigger--;
            s_dictPlayerInTriggersPerSnapshot[m_snapshot] = iPlayersInTrigger;

            if (iPlayersInTrigger == 0)
            {
                MonoBehaviourSingleton<AudioManager>.Instance.RemoveActiveAudioSnapshot(m_snapshot);
            }
        }
    }
}
