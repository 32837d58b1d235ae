/*
 * Pushes or pops a controller map rule set for all players through the RewiredControllerManager,
 * depending on the serialized mode.
 */
using ELLEDEX.InputUtils;
using UnityEngine;
using UnityEngine.Serialization;

namespace ELLEDEX.GenericGameEvents
{
    public class ControllerMapRuleSetGameEvent : GenericGameEventBase
    {
        private enum Mode
        {
            Push,
            Pop
        }

        [SerializeField] Mode m_eMode = Mode.Push;
        [SerializeField] ControllerMapRuleSet m_eRuleSet;
        /// <summary>
        /// Priority is used only on push; a pop identifies the rule set by its value alone.
        /// </summary>
        [SerializeField] int m_iPriority = 0;

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            switch (m_eMode)
            {
                case Mode.Push:
                    RewiredControllerManager.Instance.PushControllerMapRuleSetAllPlayers(m_eRuleSet, m_iPriority);
                    break;
                case Mode.Pop:
                    RewiredControllerManager.Instance.PopControllerMapRuleSetAllPlayers(m_eRuleSet);
                    break;
            }
        }
    }
}
