/*
 * Shows an ability or ability chain's icon and name on a world object and unlocks it for the
 * player on touch. Data comes from the inspector or from the SetUnlockAbility overloads, and each
 * path refreshes the sprite and text. When a player entity enters the trigger, the stored ability
 * goes to PlayerEntityController and the object destroys itself.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities.Chains;
using ELLEDEX.EntityAbilities;
using TMPro;
using UnityEngine;
using ELLEDEX.Entities.PossessionSystem;

namespace ELLEDEX.EntityAbilities
{
    public class UnlockAbilityObject : MonoBehaviour
    {
        /// <summary>
        /// When set, this takes precedence over the chain for both the visuals and the unlock.
        /// </summary>
        [SerializeField] private AbilityBase m_unlockAbility;
        [SerializeField] private AbilityChain m_unlockAbilityChain;
        [SerializeField] private SpriteRenderer m_spriteRenderer;
        [SerializeField] private TextMeshPro m_txtName;

        private bool m_bConsumable;

        private void Awake()
        {
            UpdateVisuals();
        }

        /// <summary>
        /// Assigning null clears the field but keeps the current sprite and text, since visuals
        /// refresh only for a non-null value.
        /// </summary>
        public void SetUnlockAbility(AbilityBase _abilityBase)
        {
            m_unlockAbility = _abilityBase;
            if (m_unlockAbility != null)
            {
                UpdateVisuals(_abilityBase);
            }
        }
        public void SetUnlockAbility(AbilityChain _abilityChain)
        {
            m_unlockAbilityChain = _abilityChain;
            if (m_unlockAbilityChain != null)
            {
                UpdateVisuals(_abilityChain);
            }
        }

        /// <summary>
        /// Awake calls this so inspector data shows at start; with neither field assigned, the
        /// chain overload gets null and shows no sprite and "ABILITY_NO_DATA".
        /// </summary>
        private void UpdateVisuals()
        {
            if (m_unlockAbility != null)
            {
                UpdateVisuals(m_unlockAbility);
            }
            else
            {
                UpdateVisuals(m_unlockAbilityChain);
            }
        }

        private void UpdateVisuals(AbilityBase _abilityBase)
        {
            m_spriteRenderer.sprite = _abilityBase != null ? _abilityBase.Icon : null;
            m_txtName.text = _abilityBase != null ? _abilityBase.strGetName() : "ABILITY_NO_DATA";
        }
        private void UpdateVisuals(AbilityChain _abilityChain)
        {
            m_spriteRenderer.sprite = _abilityChain != null ? _abilityChain.Icon : null;
            m_txtName.text = _abilityChain != null ? _abilityChain.strGetName() : "ABILITY_NO_DATA";
        }

        private void OnTriggerEnter(Collider other)
        {
            if (m_unlockAbility == null && !m_unlockAbilityChain)
                return;

            // Only a collider with an EntityCollisionHandler whose entity is tagged "Player"
            // starts the pickup.
            if (other.TryGetComponent(out EntityCollisionHandler collisionHandler) && collisionHandler.Entity.gameObject.CompareTag("Player"))
            {
                if (m_unlockAbility != null)
                {
                    DoUnlockAbility(collisionHandler.Entity, m_unlockAbility);
                }
                else if (m_unlockAbilityChain != null)
                {
                    DoUnlockAbility(collisionHandler.Entity, m_unlockAbilityChain);
                }
                // Destroying the object right after the unlock lets each pickup grant its ability
                // once.
                Destroy(gameObject);
            }
        }

        private void DoUnlockAbility(Entity _entity, IAbilityGetter _ability)
        {
            PlayerEntityController.UnlockAbility(_ability, false);
        }
    }
}
