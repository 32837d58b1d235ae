/*
 * Base asset for keywords, holding a name, an icon, a uniqueness flag and a collision sound, plus
 * a factory that each subclass implements to build its runtime implementation. ApplyKeyword builds
 * the implementation data, creates the implementation and applies it to the target in one call. It
 * returns the implementation so it can be removed later, while GetImplementation only creates one.
 * Exact type checks go through a handle cache shared by all keyword assets.
 */
using System;
using System.Collections.Generic;
using WelroRix.Unity.OdinInspector;
using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using UnityEngine;
using FormerlySerializedAsAttribute = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ELLEDEX.Keywords
{
    public abstract class KeywordBase : ScriptableObject
    {
        [SerializeField]
        private string m_strName;
        [SerializeField]
        [IconPreviewField]
        private Sprite m_icon;
        [SerializeField]
        [Tooltip("If true, applying an effect with this keyword will remove all effects that apply the same keyword")]
        private bool m_bIsUnique;
        [SerializeField] 
        [FormerlySerializedAs("m_sfxOnApplyOneShot")]
        private AudioClipData m_sfxOnCollisionOneShot = new AudioClipData();

        /// <summary>
        /// Shared by every keyword asset, keyed by asset instance and filled lazily by
        /// GetKeywordType.
        /// </summary>
        private static Dictionary<KeywordBase, RuntimeTypeHandle> s_dictKeywordTypes;

        public string strName
        {
            get { return m_strName; }
        }

        public Sprite Icon
        {
            get { return m_icon; }
        }

        public bool bIsUnique
        {
            get { return m_bIsUnique; }
        }

        public AudioClipData SfxOnCollisionOneShot
        {
            get { return m_sfxOnCollisionOneShot; }
        }

        public KeywordImplementationBase ApplyKeyword(Entity _entityTarget, List<KeywordParameter> _liKeywordParameters, bool _bInnateKeyword, EntityKeywordEffectImplementation _keywordEffectImplementation = null)
        {
            // The data copies each parameter, so later changes to the caller's list or its
            // parameters do not reach this implementation.
            KeywordImplementationBase keywordImplementation = GetKeywordImplementation(new KeywordImplementationData(_entityTarget, _liKeywordParameters, _bInnateKeyword, _keywordEffectImplementation));
            keywordImplementation.ApplyToEntity(_entityTarget);
            return keywordImplementation;
        }

        public KeywordImplementationBase GetImplementation(KeywordImplementationData _implementationData)
        {
            return GetKeywordImplementation(_implementationData);
        }

        public virtual KeywordParameter.ParameterType eGetKeywordParameterType()
        {
            return KeywordParameter.ParameterType.None;
        }

        /// <summary>
        /// Creates the cache on first use and adds this asset's handle only once.
        /// </summary>
        public RuntimeTypeHandle GetKeywordType()
        {
            if (s_dictKeywordTypes == null)
                s_dictKeywordTypes = new Dictionary<KeywordBase, RuntimeTypeHandle>();

            if (!s_dictKeywordTypes.ContainsKey(this))
                s_dictKeywordTypes.Add(this, GetType().TypeHandle);

            return s_dictKeywordTypes[this];
        }

        /// <summary>
        /// Matches only the exact runtime type. An UntargetableKeyword asset gives true for
        /// bIsOfType&lt;UntargetableKeyword&gt;() but false for bIsOfType&lt;KeywordBase&gt;().
        /// </summary>
        public bool bIsOfType<T>() where T : KeywordBase
        {
            return GetKeywordType().Equals(typeof(T).TypeHandle);
        }

        protected abstract KeywordImplementationBase GetKeywordImplementation(KeywordImplementationData _implementationData);
    }
}
