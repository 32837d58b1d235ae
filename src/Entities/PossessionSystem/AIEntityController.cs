/*
 * Lets a non-player agent possess entities: it keeps the agent and points the entity cursor it got
 * from the base constructor at the possessed entity, or at null once that entity is released.
 */
using WelroRix.Unity.OdinInspector;
using ELLEDEX.EntityStatSystem;
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Entities.PossessionSystem
{
	public class AIEntityController : EntityController
	{
		#region Properties
		public EntityAIAgent AIAgent => m_aiAgent;
		#endregion Properties

		#region Fields
		private EntityAIAgent m_aiAgent;
		#endregion Fields

		#region Methods
		public AIEntityController(EntityAIAgent _aIAgent)
		{
			m_aiAgent = _aIAgent;
			
			// m_entityCursor is already set here because the base constructor runs before this
			// body and fetches it from EntityManager.
			m_entityCursor.Initialize(false);
		}

		protected override void DoPossessEntity(Entity _entity)
		{
			_entity.Possess(this);
			m_entityCursor.SetEntityOwner(_entity);
		}

		protected override void OnUnpossessedEntity(EntityUnpossessReason _eReason)
		{
			m_entityCursor.SetEntityOwner(null);
		}
		#endregion Methods
	}
}
