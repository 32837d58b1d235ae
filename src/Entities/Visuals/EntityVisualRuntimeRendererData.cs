/*
 * Wraps one Renderer with flags for whether it joins the highlight effect and the drop shadow. It
 * can swap all of its shared materials for one override material and restore the originals.
 */
using System;
using UnityEngine;

namespace ELLEDEX.Entities.Visuals
{
    [Serializable]
    public class EntityVisualRuntimeRendererData : IDisposable
    {
        [ SerializeField]
        Renderer m_renderer;
        [ SerializeField, Tooltip("Should this Renderer be included for the Highlight Effect (Outline, See Through, Highlight Flash)?")]
        bool m_bHighlightEffect = true;
        [ SerializeField, Tooltip("Should this Renderer be included when drawing the Drop Shadow for this Entity?")]
        bool m_bDropShadow = true;

        Material[] m_arDefaultMaterials;

        public Renderer Renderer { get => m_renderer; }
        public bool bHighlightEffect { get => m_bHighlightEffect;  }
        public bool bDropShadow { get => m_bDropShadow; }

        public EntityVisualRuntimeRendererData() { }

        public EntityVisualRuntimeRendererData(Renderer _renderer)
        {
            m_renderer = _renderer;
        }

        internal void SetOverrideMaterial(Material _overrideMaterial)
        {
            // Only the first override caches the originals, so repeated overrides still restore
            // the true defaults rather than an earlier override.
            CacheDefaultMaterials();
            
            // One slot per original material; for example, three materials become three copies of
            // the override.
            Material[] arMats = new Material[m_arDefaultMaterials.Length];

            for(int iMatIdx = 0; iMatIdx < arMats.Length; iMatIdx++)
            {
                arMats[iMatIdx] = _overrideMaterial;
            }
            m_renderer.sharedMaterials = arMats;
        }
        internal void ClearOverrideMaterial()
        {
            // Restores the array cached by the first override call.
            m_renderer.sharedMaterials = m_arDefaultMaterials;
        }

        void CacheDefaultMaterials()
        {
            if (m_arDefaultMaterials != null) return;
            m_arDefaultMaterials = m_renderer.sharedMaterials;
        }

        public void Dispose()
        {
            // Releases the references so the renderer and its materials are no longer held by this
            // data.
            m_renderer = null;
            m_arDefaultMaterials = null;
        }
    }
}
