/*
 * Pairs a keyword asset with its parameters; the list is serialized by reference, and both
 * serialization callbacks do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.Keywords
{
    [Serializable]
    public class KeywordParameterPair : ISerializationCallbackReceiver
    {
        public KeywordBase m_keyword;

        [SerializeReference]
        public List<KeywordParameter> m_liParameters;

        public void OnAfterDeserialize() {}

        public void OnBeforeSerialize() {}
    }
}
