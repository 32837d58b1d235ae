/*
 * Scales the entity's visuals and colliders between size categories. m_eSize holds the current
 * size, and m_fScaleFactor holds the accumulated factor relative to the original visual scale,
 * which is captured each time the visuals change. ScaleToSizeFromCurrent multiplies the current
 * scale by one step. ScaleAfterDataSheetChanged recomputes the scale from the original against the
 * new sheet's size. ResetScaling restores the original scale.
 */
using ELLEDEX.Entities.Visuals;
using ELLEDEX.Keywords;
using UnityEngine;

namespace ELLEDEX.Entities.SubComponents
{
  public class EntitySizeComponent : EntitySubComponent
  {
    public delegate void EntitySizeChangedEvent(
      Entity _entity,
      EntityDataEnums.Size _eNewSize);

    private float m_fScaleFactor = 1f;
    private Transform m_tVisual;
    private EntityCollisionHandler m_collisionHandler;
    private EntityDataEnums.Size m_eSize;
    private Vector3 m_v3OriginalVisualScale;

    public bool bIsScaled => m_fScaleFactor != 1f;

    public event EntitySizeChangedEvent OnEntitySizeChanged;

    /// <summary>
    /// Recycling is valid only when the factor is back at exactly 1.
    /// </summary>
    internal override bool bValidateRecyclingState() => !bIsScaled;

    public void SetOriginalVisualScale(Vector3 _v3OriginalScale)
    {
      m_v3OriginalVisualScale = _v3OriginalScale;
    }

    public override void InitializeSubComponent()
    {
      m_collisionHandler = m_entity.SubComponent<EntityCollisionHandler>();
      var visualComponent = m_entity.SubComponent<EntityVisualComponent>();
      visualComponent.OnEntityVisualsChanged += OnEntityVisualsChanged;
    }

    private void OnEntityVisualsChanged(EntityVisuals _entityVisuals)
    {
      // The outgoing visual gets its stored original scale back before the switch. The incoming
      // visual's current scale then becomes the new original.
      if (m_tVisual != null)
        m_tVisual.localScale = m_v3OriginalVisualScale;
      m_tVisual = _entityVisuals?.transform;
      if (_entityVisuals != null)
        SetOriginalVisualScale(_entityVisuals.transform.localScale);
    }

    public override void OnEntityInitialized() => m_eSize = Entity.DataSheet.eSize;

    public override void OnRuntimeEntityDataSheetChanged(
      EntityDataSheet _newDataSheet,
      EntityDataSheetInstance _newDataSheetInstance,
      EntityDataSheetInstance _oldDataSheetInstance,
      bool _bRevertToOriginal)
    {
      // While a shrink or enlarge keyword is present, the current size is kept instead of taking
      // the new sheet's size.
      if (m_entity.bHasKeyword<ShrunkKeyword>() || m_entity.bHasKeyword<EnlargedKeyword>())
        return;
      m_eSize = _newDataSheet.eSize;
    }

    public void ResetScaling()
    {
      m_eSize = m_entity.DataSheet.eSize;
      m_fScaleFactor = 1f;
      if (m_tVisual != null)
        m_tVisual.localScale = m_v3OriginalVisualScale;
      m_collisionHandler.ResetColliderScale();
    }

    public void ScaleAfterDataSheetChanged(
      EntityDataSheet _newDataSheet,
      EntityDataEnums.Size _eNewSize)
    {
      m_eSize = _eNewSize;
      ScaleAfterDataSheetChanged(_newDataSheet);
    }

    public void ScaleAfterDataSheetChanged(EntityDataSheet _newDataSheet)
    {
      // The factor is applied to the original visual scale, and the colliders are reset before
      // scaling. Because of this, earlier factors do not compound.
      m_fScaleFactor = m_entity.fGetSizeFactor(m_eSize, _newDataSheet.eSize);
      if (m_tVisual != null)
        m_tVisual.localScale = m_v3OriginalVisualScale * m_fScaleFactor;
      m_collisionHandler.ResetColliderScale();
      m_collisionHandler.ScaleCollider(m_fScaleFactor);
      OnEntitySizeChanged?.Invoke(m_entity, m_eSize);
    }

    public void ScaleToSizeFromCurrent(EntityDataEnums.Size _eNewSize)
    {
      if (_eNewSize == m_eSize)
        return;
      // This is a relative step. For example, a factor of 2 on top of an existing 1.5 makes
      // m_fScaleFactor 3 and doubles the visual from its current scale.
      ScaleObjects(m_entity.fGetSizeFactor(_eNewSize, m_eSize));
      m_eSize = _eNewSize;
      OnEntitySizeChanged?.Invoke(m_entity, m_eSize);
    }

    private void ScaleObjects(float _fScaleFactor)
    {
      m_fScaleFactor *= _fScaleFactor;
      if (m_tVisual != null)
        m_tVisual.localScale *= _fScaleFactor;
      m_collisionHandler.ScaleCollider(_fScaleFactor);
    }
  }
}
