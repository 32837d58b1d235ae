/*
 * Records why a keyword was removed: its parent effect was removed, an innate keyword was dropped,
 * or a keyword effect blocked it. Each constructor sets the reason and the one field that goes
 * with it, leaving the other fields at their defaults.
 */
using System;
using ELLEDEX.AbilityEffects;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects;
using ELLEDEX.Entities.Effects.EffectGroup;
using UnityEngine;
using EntityEffectRemovalData = ELLEDEX.Entities.Effects.EffectGroup.EntityEffectRemovalData;

namespace ELLEDEX.Keywords
{
    public class KeywordRemovalData : IDisposable {
        public enum RemovalReason
        {
            ParentKeywordEffectRemoved,
            InnateKeywordRemoved,
            BlockedByKeywordEffect,
        }
        
        public RemovalReason m_eRemovalReason;
        public EntityEffectRemovalData m_parentEffectGroupRemovalData;
        public KeywordEffect m_blockedBy;
        public EntityKeywordEffectData m_blockedByKeyword;
    
        public KeywordRemovalData(KeywordEffect _blockedByKeywordEffect)
        {
            m_eRemovalReason = RemovalReason.BlockedByKeywordEffect;
            m_blockedBy = _blockedByKeywordEffect;
        }
        
        public KeywordRemovalData(EntityKeywordEffectData _blockedByKeywordEffect)
        {
            m_eRemovalReason = RemovalReason.BlockedByKeywordEffect;
            m_blockedByKeyword = _blockedByKeywordEffect;
        }
        
        public KeywordRemovalData(EntityEffectRemovalData _parentEffectGroupRemovalData)
        {
            m_eRemovalReason = RemovalReason.ParentKeywordEffectRemoved;
            m_parentEffectGroupRemovalData = _parentEffectGroupRemovalData;
        }
        
        /// <summary>
        /// The parameterless form stands for the removal of an innate keyword.
        /// </summary>
        public KeywordRemovalData()
        {
            m_eRemovalReason = RemovalReason.InnateKeywordRemoved;
        }
    
        /// <summary>
        /// Releases the references to the parent removal data and the blocking KeywordEffect.
        /// </summary>
        public void Dispose()
        {
            m_parentEffectGroupRemovalData = null;
            m_blockedBy = null;
        }
    }
}
