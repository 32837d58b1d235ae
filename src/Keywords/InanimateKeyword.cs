/*
 * Takes an entity out of its controller while the keyword is active. It builds on
 * DamageModifierKeywordImplementation, whose apply and remove run first. Apply remembers the
 * entity's controller and asks it to unpossess the entity with the EntityInanimate reason. On
 * removal, the remembered controller possesses the entity again. If no controller was remembered,
 * the possession manager singleton has an agent possess it instead. A destroyed entity is not
 * possessed again.
 */
using ELLEDEX.Entities;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Entities.PossessionSystem;

using WelroRix.Singletons;

namespace ELLEDEX.Keywords
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "InanimateKeyword", menuName = "Entities/Keywords/Inanimate")]
    public class InanimateKeyword : DamageModifierKeywordBase
    {
        protected override KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData)
        {
            return new InanimateKeywordImplementation(this, _implementationData);
        }
    }

    public class InanimateKeywordImplementation : DamageModifierKeywordImplementation
    {
        /// <summary>
        /// Null when the entity had no controller or when a player controller was overriding
        /// possession. It is also cleared after remove.
        /// </summary>
        private EntityController m_entityControllerCache;

        //==================================================================================================================================//

        public InanimateKeywordImplementation(InanimateKeyword _keywordBase, KeywordImplementationData _implementationData) : base(_keywordBase, _implementationData) { }

        //==================================================================================================================================//

        protected override void ApplyKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter)
        {
            // The damage-modifier setup runs before the possession changes. Remove calls the base
            // first in the same way.
            base.ApplyKeywordImplementation(_entityTarget, _parameter);

            m_entityControllerCache = _entityTarget.EntityController;
            if (m_entityControllerCache != null)
            {
                // Read before TryUnpossessEntity is called. If the entity is held by a player
                // controller with bOverridePossessingEntity set, that controller is not
                // remembered.
                bool possessionOverride = m_entityControllerCache is PlayerEntityController player && player.bOverridePossessingEntity;
                m_entityControllerCache.TryUnpossessEntity(EntityUnpossessReason.EntityInanimate);

                // Dropping the cache makes removal go down the agent-possession branch instead of
                // returning the entity to that player controller.
                if (possessionOverride) { m_entityControllerCache = null; }
            }
        }

        protected override void RemoveKeywordImplementation(Entity _entityTarget, KeywordParameter _parameter, KeywordRemovalData _keywordRemovalData)
        {
            base.RemoveKeywordImplementation(_entityTarget, _parameter, _keywordRemovalData);
            // The base removal has already run at this point. For a destroyed entity, the cache is
            // cleared and no possession is tried.
            if (_entityTarget.bDestroyed) { m_entityControllerCache = null; return; }

            if (m_entityControllerCache != null)
            {
                m_entityControllerCache.PossessEntity(_entityTarget);
                m_entityControllerCache = null;
            }
            else
            {
                // Used when no controller was cached, whether none existed or a player override
                // dropped it.
                MonoBehaviourSingleton<EntityPossessionManager>.Instance.AgentPossessEntity(_entityTarget);
            }
        }
    }
}
