/*
 * A ScriptableObject asset holding two serialized lists of named entries, one of EntityVisuals and
 * one of AnimatorOverrideController, exposed through getters. Each entry pairs a Unity object with
 * an optional display name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Entities.Visuals
{
    public class PlayerVisualsContainer : ScriptableObject
    {
        [Serializable]
        public class GenericVisualData<T> where T : UnityEngine.Object
        {
            [SerializeField]
            private string m_strNameOverride;
            public T m_data;

            public string strName
            {
                get
                {
                    // A non-empty override wins, then the assigned object's name, then the
                    // placeholder; e.g. an empty override with data named "Knight" yields
                    // "Knight".
                    if (string.IsNullOrEmpty(m_strNameOverride) == true)
                    {
                        // UnityEngine.Object overloads this comparison, so a destroyed object also
                        // counts as null here.
                        if (m_data != null)
                        {
                            return m_data.name;
                        }
                        else
                        {
                            return "NO DATA";
                        }
                    }

                    return m_strNameOverride;
                }
            }
        }

        [SerializeField]
        private List<GenericVisualData<EntityVisuals>> m_liPlayerVisuals;

        [SerializeField]
        private List<GenericVisualData<AnimatorOverrideController>> m_liOverrideControllers;

        /// <summary>
        /// Returns the field's list reference itself, so changes made by callers alter this asset's
        /// list.
        /// </summary>
        public List<GenericVisualData<EntityVisuals>> liPlayerVisuals
        {
            get
            {
                return m_liPlayerVisuals;
            }
        }

        public List<GenericVisualData<AnimatorOverrideController>> liOverrideControllers
        {
            get
            {
                return m_liOverrideControllers;
            }
        }
    }
}
