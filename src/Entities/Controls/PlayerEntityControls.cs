/*
 * ScriptableObject asset, created from the Player Entity Controls menu, that groups the Rewired
 * input bindings a player uses. These cover movement and click-to-move, look direction, primary
 * and extra spell casting and selection, the ability modifier, consumables, hard lock and
 * interaction.
 */
using ELLEDEX.InputUtils;
using UnityEngine;

namespace ELLEDEX.Entities.Controls
{
    [CreateAssetMenu(fileName = "PlayerEntityControls", menuName = "Player Entity Controls")]
    public class PlayerEntityControls : ScriptableObject
    {
        public RewiredInputDelegateData m_moveHorizontal;
        public RewiredInputDelegateData m_moveVertical;
        public RewiredInputDelegateData m_clickToMove;
        public RewiredInputDelegateData m_lookDirectionHorizontal;
        public RewiredInputDelegateData m_lookDirectionVertical;
        public RewiredInputDelegateData m_spell1;
        public RewiredInputDelegateData m_spell2;
        public RewiredInputDelegateData m_castExtraSpell;
        public RewiredInputDelegateData m_abilityModifier;
        public RewiredInputDelegateData m_useConsumable;
        public RewiredInputDelegateData m_previousExtraSpell;
        public RewiredInputDelegateData m_nextExtraSpell;
        public RewiredInputDelegateData m_selectFirstExtraSpell;
        /// <summary>
        /// Hard lock has separate press and hold bindings, so each gesture can be mapped on its
        /// own.
        /// </summary>
        public RewiredInputDelegateData m_hardLockPress;
        public RewiredInputDelegateData m_hardLockHold;
        public RewiredInputDelegateData m_interact;
    }
}
