/*
 * Builds and hands out one artifact drop. iGetDropAmountAndDropObjects picks the artifact: a fixed
 * artifact if one was given, otherwise a seeded roll from a container. It stores that choice and
 * appends GetShallowCopy() and a matching drop prefab to the caller's lists. When the spawned
 * object appears, OnDropSpawn puts the chosen artifact's icon on it. On pickup, the drop raises a
 * pickup event, gives the artifact to the picking player's controller and plays loot audio. The
 * icon and the unlock happen only if a selection was made first.
 */
using System.Collections.Generic;
using WelroRix.Singletons;
using ELLEDEX.Artifacts;
using ELLEDEX.Entities.PossessionSystem;
using UnityEngine;
using ELLEDEX.GameConstants;
using WelroRix.Unity;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.DropFramework
{
	[System.Serializable]
	public class ArtifactDrop : DropBase
	{
		/// <summary>
		/// Fixed artifact set by the constructor; when present it takes precedence over the
		/// container.
		/// </summary>
		private IAbilityArtifact m_artifactData;
		/// <summary>
		/// Pool to roll from when no fixed artifact was given.
		/// </summary>
		[SerializeField] private ArtifactContainer m_artifactContainer;
		/// <summary>
		/// Artifact actually chosen for this drop; null until iGetDropAmountAndDropObjects
		/// succeeds, and ToString, the icon and the unlock all read it.
		/// </summary>
		private IAbilityArtifact m_selectedArtifactData;

		public ArtifactContainer ArtifactContainer => m_artifactContainer;
		public IAbilityArtifact SelectedArtifactData => m_selectedArtifactData;

		public override string ToString()
		{
			// Null when nothing has been selected yet.
			return m_selectedArtifactData?.strGetName();
		}

		private bool bHasData => m_artifactData != null;
		private bool bHasContainer => m_artifactContainer != null;

		public ArtifactDrop()
		{
			m_eDropType = DropEntry.DropType.Artifact;
		}

		public ArtifactDrop(IAbilityArtifact _IArtifact)
		{
			m_artifactData = _IArtifact;
			m_eDropType = DropEntry.DropType.Artifact;
		}

		public ArtifactDrop(ArtifactContainer _artifactContainer)
		{
			m_artifactContainer = _artifactContainer;
			m_eDropType = DropEntry.DropType.Artifact;
		}
 
		#region Interface of Drop Base
		public override void OnDropSpawn(DropObject _dropObject) 
		{
			SetVisualIcon(_dropObject);
		}
		
		private void SetVisualIcon(DropObject _dropObject)
		{
			// Without a selection the prefab keeps its own sprite.
			if (m_selectedArtifactData == null)
			{
				return;
			}

			_dropObject.GetComponentInChildren<SpriteRenderer>().sprite = m_selectedArtifactData.Icon;
		}

		public override void OnDropPickup(Entities.Entity _entity, DropObject _dropObject) 
		{
			// The event is raised before the artifact is granted, so listeners run before the
			// controller changes.
			UnityEventManager<DropEvent>.Instance.TriggerEvent(new DropPickUpEvent(_dropObject, m_eDropType, 1, 1));
			
			UnlockArtifact(_entity);
			MonoBehaviourSingleton<DropManager>.Instance.SpawnLootAudioSource(m_eDropType, _entity.transform.position);
		}

		private void UnlockArtifact(Entities.Entity _entity)
		{
			// Grants only when an artifact was selected and the possession manager returns a
			// controller for the entity's player id.
			if (m_selectedArtifactData != null && 
			    MonoBehaviourSingleton<EntityPossessionManager>.Instance.GetPlayerController(_entity.iPlayerId) is { } playerController)
			{
				playerController.AddArtifact(m_selectedArtifactData, ArtifactChangeSource.Pickup);
			}
		}

		public override int iGetDropAmountAndDropObjects(List<DropBase> _liDropBases, List<DropObject> _liDropObjects, RandomSeedData _seed = null)
		{
			// A fixed artifact always counts as exactly one drop.
			if (m_artifactData != null)
			{
				SetSelectedArtifactData(m_artifactData, _liDropBases, _liDropObjects);
				
				return 1;
			}

			if (m_artifactContainer != null)
			{
				// A caller-supplied seed makes the roll reproducible; otherwise one is requested
				// under the "Artifacts" key.
				RandomSeedData seed = _seed != null ? _seed : RandomSeedManager.Instance.RequestRandomInstance("Artifacts", 0);
				IAbilityArtifact _IArtifact = ArtifactSpawner.GetArtifactDataFromArtifactContainer(m_artifactContainer, seed, true);

				// An empty roll yields zero drops and leaves both lists untouched.
				if (_IArtifact == null)
				{
					return 0;
				}
				
				SetSelectedArtifactData(_IArtifact, _liDropBases, _liDropObjects);
				
				return 1;
			}

			// Neither a fixed artifact nor a container: nothing drops.
			return 0;
		}
		
		private void SetSelectedArtifactData(IAbilityArtifact _IArtifact, List<DropBase> _liDropBases, List<DropObject> _liDropObjects)
		{
			// The selection is stored before GetShallowCopy is called, so it is already set on
			// this instance when that result is added.
			m_selectedArtifactData = _IArtifact;
			_liDropBases.Add(GetShallowCopy());
			_liDropObjects.Add(GetDropObject(m_selectedArtifactData));
		}
		
		private DropObject GetDropObject(IAbilityArtifact _IArtifact)
		{
			// Any type other than Generic uses the unique-artifact prefab.
			if (_IArtifact.eType != ArtifactData.ArtifactType.Generic)
			{
				return MonoBehaviourSingleton<ELLEDEX.GameConstants.GameConstants>.Instance.DropConstants.UniqueArtifact.DropObject;
			}

			return MonoBehaviourSingleton<ELLEDEX.GameConstants.GameConstants>.Instance.DropConstants.GenericArtifact.DropObject;
		}
		#endregion Interface of Drop Base
	}
}
