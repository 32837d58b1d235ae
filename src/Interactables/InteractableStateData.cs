/*
 * Serializable per-state data holding the visual object shown for that state.
 */
using System;
using UnityEngine;

namespace ELLEDEX.Interactables
{
    [Serializable]
    public class InteractableStateData
    {
        [SerializeField] private GameObject m_goStateVisual;
        public GameObject goStateVisual => m_goStateVisual;
    }
}
