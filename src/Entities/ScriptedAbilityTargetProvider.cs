/*
 * Holds a set of target transforms and, once registered as the static Instance through
 * SetTargetProviderActive, hands out one of them at random. Deactivating clears Instance only if
 * this provider still holds it.
 */
using UnityEngine;

namespace ELLEDEX.Entities
{
    public class ScriptedAbilityTargetProvider : MonoBehaviour
    {
        [SerializeField] private Transform[] m_arAbilityTargets = null;

        public static ScriptedAbilityTargetProvider Instance { get; private set; }

        public void SetTargetProviderActive()
        {
            Instance = this;
        }

        public void SetTargetProviderInactive()
        {
            if(Instance == this)
            {
                Instance = null;
            }
        }

        public Transform GetRandomAbilityTarget()
        {
            // Unity's integer Random.Range excludes the upper bound, so the index always falls
            // within the array.
            int iIndex = Random.Range(0, m_arAbilityTargets.Length);

            return m_arAbilityTargets[iIndex];
        }

    }
}
