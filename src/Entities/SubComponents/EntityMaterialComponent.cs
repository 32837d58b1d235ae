using System.Collections.Generic;
using WelroRix.Unity.OdinInspector;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
	public class EntityMaterialComponent : EntitySubComponent
	{
		[SerializeField]
		private SphereCollider m_sphereCollider;

		[SerializeField]
		private EntityMaterialData m_materialData;

		private HashSet<object> m_hashMagneticSources = new HashSet<object>();
		
		[Watch]
		public bool bCanBeAffectedByMagnetic =>	m_hashMagneticSources.Count > 0;


		public event System.Action<Entity> OnMaterialChanged;
		public event System.Action<Entity> OnMagneticStateChanged;
		
		
		public override void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, EntityDataSheetInstance _newDataSheetInstance, EntityDataSheetInstance _cachedDataSheetInstance,
		                                                     bool _bRevertToOriginal)
		{
			SetMaterialData(_newDataSheet.MaterialData);
		}

		public override void OnEntityInitialized()
		{
			SetMaterialData(Entity.DataSheet.MaterialData);
		}

		public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
		{
			m_hashMagneticSources.Clear();
		}

		private void OnDestroy()
		{
			OnMaterialChanged = null;
			OnMagneticStateChanged = null;
		}

		public void SetMaterialData(EntityMaterialData _entityMaterialData)
		{
			m_materialData = _entityMaterialData;
			
			TryRemoveMagneticSource(_entityMaterialData);
			
			m_entity.DataSheetInstance.SetEntityMaterialData(_entityMaterialData);
			
			if(m_materialData != null)
			{
				if(m_materialData.bUseMaterialTrigger)
				{
					SetMaterialTriggerState(true);
				}
				else if(m_sphereCollider.enabled && m_hashMagneticSources.Count == 0)
				{
					SetMaterialTriggerState(false);
				} 
			}

			OnMaterialChanged?.Invoke(m_entity);
		}

		public void AddMagneticSource(object _magneticSource)
		{
			if(m_hashMagneticSources.Add(_magneticSource) && m_hashMagneticSources.Count == 1)	// only set true once when first magnetic source is added
			{
				SetMaterialTriggerState(true);
				OnMagneticStateChanged?.Invoke(m_entity);
			}
		}
		
		public void TryRemoveMagneticSource(object _magneticSource)
		{
			m_hashMagneticSources.Remove(_magneticSource);
			
			if(m_hashMagneticSources.Count == 0)
			{
				if(m_materialData == null || !m_materialData.bUseMaterialTrigger)
				{
					SetMaterialTriggerState(false);
				}
				OnMagneticStateChanged?.Invoke(m_entity);
			}
		}

		public void SetMaterialTriggerState(bool _bEnable)
		{
			m_sphereCollider.enabled = _bEnable;
		}

		#if UNITY_EDITOR
		private void OnValidate()
		{
			if(Application.isPlaying && m_materialData != null && m_materialData.bUseMaterialTrigger)
			{
				SetMaterialTriggerState(true);
			}	
		}
		#endif
	}

}
