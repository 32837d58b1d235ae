/*
 * Abstract keyword asset that holds a serialized movement modifier kind and a custom value kept at
 * zero or above in the inspector. Both are exposed read-only for the generic implementation.
 */
using ELLEDEX.Entities.SubComponents;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    public abstract class MovementModifierKeyword_SO : KeywordBase
    {
        [SerializeField] protected EntityCharacterController.MovementModifier m_eModifier;
        [SerializeField][Min(0)] protected float m_fCustomModifier = 0f;

        public EntityCharacterController.MovementModifier eModifier => m_eModifier;
        public float fCustomModifier => m_fCustomModifier;

        protected MovementModifierKeyword_SO() : base() { }
    }
}
