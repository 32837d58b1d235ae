/*
 * Writes the configured flag to the static EntityAIAgent.s_bAIEnabled field, which is shared by
 * every agent, rather than changing any single agent.
 */
using UnityEngine;
using ELLEDEX.Entities.SubComponents;

namespace ELLEDEX.GenericGameEvents
{
    public class SetAiEnabledGameEvent : GenericGameEventBase
    {
        [SerializeField]
        private bool m_bEnable = true;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            EntityAIAgent.s_bAIEnabled = m_bEnable;
        }
    }
}
