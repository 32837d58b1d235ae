/*
 * Tracks which keywords an entity currently has. Keywords come from effects, from innate sources,
 * and can be suppressed by blockers for as long as those last. Every keyword add or removal
 * adjusts a per-type count. The first add of a type applies and registers one implementation
 * unless the keyword is blocked; later adds only merge parameters. The implementation is removed
 * and disposed only once the count falls back to zero. Blockers are counted per keyword object:
 * the first one moves the active implementation (or null) into the blocked table, and lifting the
 * last one reapplies it if its type is still counted.
 */
using ELLEDEX.Audio;
using ELLEDEX.Entities.Effects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WelroRix.Unity.EventManager;
using ELLEDEX.Keywords;
using EffectGroup = ELLEDEX.Entities.Effects.EffectGroup;

namespace ELLEDEX.Entities.SubComponents
{
	public class EntityKeywordHandler : EntitySubComponent
	{
		public delegate void ActiveKeywordsChangedEvent(KeywordImplementationBase _keywordChanged, bool _bApplied);
		/// <summary>
		/// Raised with true when an implementation becomes active and with false when it is removed
		/// from the entity, including removal by a blocker; implementations that are only stored as
		/// blocked never raise it.
		/// </summary>
		public event ActiveKeywordsChangedEvent OnActiveKeywordsChanged;

		[SerializeField]
		private Transform m_tKeywordListAnchor;
		public Transform tKeywordListAnchor => m_tKeywordListAnchor;
		
		/// <summary>
		/// Net count of adds minus removes per keyword type, including adds made while the keyword
		/// is blocked; an implementation is torn down only when this reaches zero. Example: two
		/// effects apply the same type, count 2; removing one leaves 1 and only strips that
		/// effect's parameters.
		/// </summary>
		private Dictionary<Type, int> m_dictActiveKeywordTypeAmounts = new Dictionary<Type, int>();
		
		/// <summary>
		/// At most one implementation per keyword type, keyed by runtime type rather than by
		/// keyword object.
		/// </summary>
		private Dictionary<Type, KeywordImplementationBase> m_dictActiveKeywordImplementations = new Dictionary<Type, KeywordImplementationBase>();
		/// <summary>
		/// Keyed by keyword object; a present key means the keyword is blocked. The value is null
		/// when nothing was active at block time, and is set to null when a blocked keyword is
		/// fully removed, so the key can outlive its implementation.
		/// </summary>
		private Dictionary<KeywordBase, KeywordImplementationBase> m_dictBlockedKeywords = new Dictionary<KeywordBase, KeywordImplementationBase>();
		
		// Keyword Blockers
		private Dictionary<KeywordBase, int> m_dictKeywordBlockers = new Dictionary<KeywordBase, int>();
		

		private void OnDestroy()
		{
			OnActiveKeywordsChanged = null;
		}

		internal override bool bValidateRecyclingState()
		{
			// Recycling is valid only once no active implementation and no blocked entry remain,
			// counting blocked entries whose value is null.
			return m_dictActiveKeywordImplementations.Count == 0 && m_dictBlockedKeywords.Count == 0;
		}

		public override void OnBeforeDestroyEntity(EntityDestroyData _entityDestroyData)
		{
			// Only innate keywords are stripped here; keywords added by effects stay counted.
			RemoveInnateKeywords();
		}

		public override void OnRuntimeEntityDataSheetChanged(EntityDataSheet _newDataSheet, EntityDataSheetInstance _newDataSheetInstance, EntityDataSheetInstance _cachedDataSheetInstance,
		                                                     bool _bRevertToOriginal)
		{
			// Only innate keywords are dropped on a data sheet change; effect-applied keywords
			// keep their counts and implementations.
			RemoveInnateKeywords();
		}

		public void OnKeywordEffectRemoved(EntityKeywordEffectImplementation _keywordEffectImplementation, EffectGroup.EntityEffectRemovalData _effectGroupRemovalData)
		{
			// Walks the same list as OnKeywordEffectApplied, so each keyword's count is
			// decremented once per effect removal; null keywords are skipped just as
			// AddAndApplyKeyword ignores them, which keeps adds and removes paired.
			for(int i = 0; i < _keywordEffectImplementation.EffectData.liApplyKeywords.Count; i++)
			{
				KeywordParameterPair keywordParameterPair = _keywordEffectImplementation.EffectData.liApplyKeywords[i];;
				if(keywordParameterPair.m_keyword == null)
				{
					continue;
				}
				
				var keywordRemovalData = new KeywordRemovalData(_effectGroupRemovalData);
				RemoveKeyword(_keywordEffectImplementation.EffectData.liApplyKeywords[i], keywordRemovalData);
			}
		}

		private void RemoveInnateKeywords()
		{
			// Values are copied to lists first because the removal below edits both dictionaries
			// while the loop runs.
			var liActiveKeywordImplementations = m_dictActiveKeywordImplementations.Values.ToList();				
			RemoveInnateKeywords(liActiveKeywordImplementations);
			
			var liBlockedKeywordImplementations = m_dictBlockedKeywords.Values.ToList();				
			RemoveInnateKeywords(liBlockedKeywordImplementations);
		}

		private void RemoveInnateKeywords(List<KeywordImplementationBase> _liKeywordImplementations)
		{
			// One default removal data is shared by every innate keyword removed in this pass.
			var keywordRemovalData = new KeywordRemovalData();
			
			for(int i = _liKeywordImplementations.Count - 1; i >= 0; i--)
		    {
				var keywordImplementation = _liKeywordImplementations[i];
				// Blocked entries may hold null implementations.
				if(keywordImplementation == null)
		    	{
					continue;
		    	}
				
				if(keywordImplementation.bInnateKeyword)
				{
					var keywordBase = keywordImplementation.KeywordBase;
					
					// Innate status takes one count away from the type. If other sources still
					// hold it, the implementation stays and only loses its innate flag. Example:
					// innate plus one effect gives count 2; this drops it to 1, the try below
					// returns false, and UpdateInnateStatus(false) runs.
					DecreaseKeywordTypeAmount(keywordBase);
					
					if(!bTryRemoveKeywordImplementation(keywordBase, keywordRemovalData))
					{
						keywordImplementation.UpdateInnateStatus(false);
					}
				}
		    }
		}

		/// <summary>
		/// Decrements the type count and tears the keyword down once it hits zero. Otherwise it
		/// only takes this pair's parameters back out of the existing implementation, whether that
		/// implementation is blocked or active.
		/// </summary>
		private void RemoveKeyword(KeywordParameterPair _keywordParameterPair, KeywordRemovalData _keywordRemovalData)
		{
			DecreaseKeywordTypeAmount(_keywordParameterPair.m_keyword);
			if(!bTryRemoveKeywordImplementation(_keywordParameterPair.m_keyword, _keywordRemovalData))
			{
				if(_keywordParameterPair.m_liParameters != null && _keywordParameterPair.m_liParameters.Count > 0)
				{
					var keywordImplementation = GetKeywordImplementation(_keywordParameterPair.m_keyword, out bool bIsBlocked);
					if(keywordImplementation != null)
					{
						keywordImplementation.RemoveKeywordParameters(m_entity, _keywordParameterPair.m_liParameters, _keywordRemovalData); 
					}
				}
			}
		}

		/// <summary>
		/// When the type count is zero, removes and disposes the keyword's implementation and
		/// returns true; while other sources still count the type, it returns false. A blocked
		/// keyword keeps its key with a null value, so it stays blocked even though its stored
		/// implementation is disposed. A type never counted makes the indexer throw
		/// KeyNotFoundException, which is logged and reported as false.
		/// </summary>
		private bool bTryRemoveKeywordImplementation<T>(T _keyword, KeywordRemovalData _keywordRemovalData) where T : KeywordBase
		{
			var keywordType = _keyword.GetType();
			try
			{
				if(m_dictActiveKeywordTypeAmounts[keywordType] == 0)
				{
					var keywordImplementation = GetKeywordImplementation(_keyword, out bool bIsBlocked);
					if(bIsBlocked)
					{
						keywordImplementation = m_dictBlockedKeywords[_keyword];
						m_dictBlockedKeywords[_keyword] = null;
						
						Debug.Log($"Removed blocked Keyword {_keyword.strName} on {m_entity.name} due to {_keywordRemovalData.m_eRemovalReason}", this);
					}
					else if(keywordImplementation != null)
					{
						DoRemoveActiveKeywordImplementation(keywordImplementation, keywordType, _keywordRemovalData);
					}

					if(keywordImplementation != null)
					{
						keywordImplementation.Dispose();
					}
					
					return true;
				}
			}
			catch(Exception _exc)
			{
				Debug.LogException(_exc);
			}
			
			return false;
		}

		/// <summary>
		/// Removes the implementation from the entity before dropping it from the table, then
		/// raises the local event and a global keywords-changed event, disposing the event object
		/// after dispatch. Disposing the implementation itself is left to the caller, so
		/// AddKeywordBlocker can keep it for reapplying.
		/// </summary>
		private void DoRemoveActiveKeywordImplementation(KeywordImplementationBase _removeImplementation, Type _keywordType, KeywordRemovalData _keywordRemovalData)
		{
			_removeImplementation.RemoveFromEntity(m_entity, _keywordRemovalData);
			
			m_dictActiveKeywordImplementations.Remove(_keywordType);
			OnActiveKeywordsChanged?.Invoke(_removeImplementation, false);

			var keywordsChangedEvent = new EntityKeywordsChangedEvent(m_entity, _keywordRemovalData);
			UnityEventManager<EntityEvent>.Instance.TriggerEvent(keywordsChangedEvent);
			keywordsChangedEvent.Dispose();
		}

		public void OnKeywordEffectApplied(EntityKeywordEffectImplementation _keywordEffectImplementation)
		{
			for(int i = 0; i < _keywordEffectImplementation.EffectData.liApplyKeywords.Count; i++)
			{
				AddAndApplyKeyword(_keywordEffectImplementation.EffectData.liApplyKeywords[i], false, _keywordEffectImplementation);
			}
		}

		/// <summary>
		/// Counts the keyword before anything else, even when it is blocked, so later removals
		/// balance. If an implementation already exists, active or blocked, only the parameters are
		/// merged. If the key is blocked with no implementation, one is built without being applied
		/// and stored for when the blocker is lifted. Otherwise the keyword is applied and
		/// registered as active.
		/// </summary>
		public void AddAndApplyKeyword(KeywordParameterPair _keywordParameterPair, bool _bInnateKeyword, EntityKeywordEffectImplementation _keywordEffectImplementation = null)
		{
			if(_keywordParameterPair.m_keyword == null)
			{
				return;
			}
			
			IncreaseKeywordTypeAmount(_keywordParameterPair.m_keyword);
			KeywordImplementationBase keywordImplementation = GetKeywordImplementation(_keywordParameterPair.m_keyword, out bool bIsBlocked);
			if(keywordImplementation != null)
			{
				// Innate status is only ever switched on here; RemoveInnateKeywords is where it is
				// cleared.
				if(_bInnateKeyword)
				{
					keywordImplementation.UpdateInnateStatus(_bInnateKeyword);
				}
				
				if(_keywordParameterPair.m_liParameters != null && _keywordParameterPair.m_liParameters.Count > 0)
				{
					keywordImplementation.AddKeywordParameters(m_entity, _keywordParameterPair.m_liParameters, bIsBlocked);
				}
			}
			else
			{
				if(bIsBlocked)
				{
					Debug.Log("Could not apply Keyword " + _keywordParameterPair.m_keyword.strName + " to " + m_entity.name + " because it was blocked!", this);
					
					keywordImplementation = _keywordParameterPair.m_keyword.GetImplementation(new KeywordImplementationData(m_entity, _keywordParameterPair.m_liParameters, _bInnateKeyword, _keywordEffectImplementation));
					m_dictBlockedKeywords[_keywordParameterPair.m_keyword] = keywordImplementation;
				}
				else
				{
					var keywordImplementationApplyResult = _keywordParameterPair.m_keyword.ApplyKeyword(m_entity, _keywordParameterPair.m_liParameters, _bInnateKeyword, _keywordEffectImplementation);
					
					AddActiveKeywordImplementation(_keywordParameterPair.m_keyword, keywordImplementationApplyResult);	
				}
			}
		}

		private void IncreaseKeywordTypeAmount<T>(T _keyword) where T : KeywordBase
		{
			Type keywordType = _keyword.GetType();
			// The first add of a type starts its count at zero before the increment.
			if(!m_dictActiveKeywordTypeAmounts.ContainsKey(keywordType))
			{
				m_dictActiveKeywordTypeAmounts.Add(keywordType, 0);
			}

			m_dictActiveKeywordTypeAmounts[keywordType]++;
		}

		private void DecreaseKeywordTypeAmount<T>(T _keyword) where T : KeywordBase
		{
			Type keywordType = _keyword.GetType();
			// Types never added are ignored and no entry is created, so a later
			// bTryRemoveKeywordImplementation on such a type throws and returns false.
			if(m_dictActiveKeywordTypeAmounts.TryGetValue(keywordType, out int iCurrentActiveAmount))
			{
				iCurrentActiveAmount--;
				m_dictActiveKeywordTypeAmounts[keywordType] = iCurrentActiveAmount;
			}
		}

		private void AddActiveKeywordImplementation<T>(T _keyword, KeywordImplementationBase _keywordImplementation) where T : KeywordBase
		{
			AddActiveKeywordImplementation(_keyword, _keyword.GetType(), _keywordImplementation);
		}

		/// <summary>
		/// Registers the implementation only if its type has none yet; a second implementation for
		/// an already active type is not stored and raises no events.
		/// </summary>
		private void AddActiveKeywordImplementation<T>(T _keyword, Type _keywordType, KeywordImplementationBase _keywordImplementation) where T : KeywordBase
		{
			if(!bHasActiveKeyword(_keywordType)) // do not duplicate via last-minute implementation
			{
				m_dictActiveKeywordImplementations.Add(_keywordType, _keywordImplementation);
				OnActiveKeywordsChanged?.Invoke(_keywordImplementation, true);

				var keywordsChangedEvent = new EntityKeywordsChangedEvent(m_entity, new KeywordApplicationData(_keyword));
				UnityEventManager<EntityEvent>.Instance.TriggerEvent(keywordsChangedEvent);
				keywordsChangedEvent.Dispose();
			}
		}

		/// <summary>
		/// Each entry is checked by its runtime type, so any active keyword of the same type counts
		/// as a match.
		/// </summary>
		public bool bHasAnyKeywordOfList<T>(IList<T> _liKeywords) where T : KeywordBase
		{
			for(int i = 0, iCount = _liKeywords.Count; i < iCount; i++)
			{
				if(bHasActiveKeyword(_liKeywords[i]))
				{
					return true;
				}
			}

			return false;
		}

		public bool bHasActiveKeyword<T>(T _keyword) where T : KeywordBase
		{
			Type keywordType = _keyword.GetType();
			return bHasActiveKeyword(keywordType);
		}
		
		public bool bHasActiveKeyword<T>() where T : KeywordBase
		{
			Type keywordType = typeof(T);
			return bHasActiveKeyword(keywordType);
		}

		public bool bHasActiveKeyword(Type _keywordType)
		{
			return m_dictActiveKeywordImplementations.ContainsKey(_keywordType);
		}
		
		public bool bHasMoreThanOneKeywordOfTypeActive<T>() where T : KeywordBase
		{
			var keywordType = typeof(T);
			return bHasMoreThanOneKeywordOfTypeActive(keywordType);
		}

		/// <summary>
		/// Returns true when the type's net add count is one or more. The assert states that the
		/// type must have been counted before; if it has not, the indexer throws.
		/// </summary>
		private bool bHasMoreThanOneKeywordOfTypeActive(Type _keywordType)
		{
			Debug.Assert(m_dictActiveKeywordTypeAmounts.ContainsKey(_keywordType), "Our Dict did not contain the relevant Type. Should either be 0 or more. Need to think about why this didn't happen and how it should be handled now");
			return m_dictActiveKeywordTypeAmounts[_keywordType] >= 1;
		}

		// returns the implementation whether blocked or not, since we need to handle their adds and removes seperately
		private KeywordImplementationBase GetKeywordImplementation<T>(T _keyword, out bool o_bIsBlocked) where T : KeywordBase
		{
			KeywordImplementationBase keywordImplementation = null;
			// The blocked lookup comes first and is by keyword object. When the keyword is
			// blocked, the result can be null while o_bIsBlocked is true, which AddAndApplyKeyword
			// uses to store a freshly built implementation.
			if(m_dictBlockedKeywords.TryGetValue(_keyword, out keywordImplementation)) // is keyword blocked at the moment
			{
				o_bIsBlocked = true;
			}
			else
			{
				o_bIsBlocked = false;
				keywordImplementation = GetActiveKeywordImplementation(_keyword);
			}

			return keywordImplementation;
		}

		private KeywordImplementationBase GetActiveKeywordImplementation<T>(T _keyword) where T : KeywordBase
		{
			m_dictActiveKeywordImplementations.TryGetValue(_keyword.GetType(), out var keywordImplementation);
			return keywordImplementation;
		}

		public bool bIsKeywordBlocked<TKeyword>(TKeyword _keywordBase) where TKeyword : KeywordBase
		{
			// Matches the exact keyword object used as the blocker key, not its type.
			return m_dictBlockedKeywords.ContainsKey(_keywordBase);
		}

		/// <summary>
		/// Counts blockers per keyword object; a new key starts at one because the failed lookup
		/// leaves the amount at zero. Only the first blocker moves the active implementation of
		/// that type into the blocked table. It is removed from the entity with removal data naming
		/// the blocker source, and is not disposed, so it can be reapplied later.
		/// </summary>
		public void AddKeywordBlocker<TKeyword>(TKeyword _blockedKeywordBase, EntityKeywordEffectData _blockerSource) where TKeyword : KeywordBase
		{
			// Update Blocker
			if(m_dictKeywordBlockers.TryGetValue(_blockedKeywordBase, out int iBlockerAmount))
			{
				iBlockerAmount++;
				m_dictKeywordBlockers[_blockedKeywordBase] = iBlockerAmount;
			}
			else
			{
				iBlockerAmount++;
				m_dictKeywordBlockers.Add(_blockedKeywordBase, iBlockerAmount);
			}

			// Handle Active Keyword
			var activeKeywordImplementation = GetActiveKeywordImplementation(_blockedKeywordBase);
			if(!m_dictBlockedKeywords.ContainsKey(_blockedKeywordBase))
			{
				m_dictBlockedKeywords.Add(_blockedKeywordBase, activeKeywordImplementation);
				if(activeKeywordImplementation != null)
				{
					var blockerKeywordRemovalData = new KeywordRemovalData(_blockerSource);
					DoRemoveActiveKeywordImplementation(activeKeywordImplementation, activeKeywordImplementation.KeywordBase.GetType(), blockerKeywordRemovalData);
				}
			}

			
		}

		/// <summary>
		/// Undoes one AddKeywordBlocker; an unknown keyword only logs an error. The keyword is
		/// unblocked only when the count reaches zero: the blocked entry and blocker count are
		/// dropped, and a stored implementation is reapplied and made active if its type is still
		/// counted above zero. Example: with two blockers, the first removal leaves 1 and changes
		/// nothing else, and the second unblocks.
		/// </summary>
		public void RemoveKeywordBlocker<TKeyword>(TKeyword _keywordBase) where TKeyword : KeywordBase
		{
			// Update Blocker
			if(!m_dictKeywordBlockers.TryGetValue(_keywordBase, out int iBlockerAmount))
			{
				Debug.LogError($"Could not remove KeywordBlocker for {_keywordBase.strName}!");
				return;
			}

			iBlockerAmount--;
			m_dictKeywordBlockers[_keywordBase] = iBlockerAmount;
			
			if(iBlockerAmount == 0)
			{
				// Update Blocked Keywords
				if(m_dictBlockedKeywords.TryGetValue(_keywordBase, out var blockedKeywordImplementation))
				{
					m_dictBlockedKeywords.Remove(_keywordBase);
				}
				
				// Remove completely
				m_dictKeywordBlockers.Remove(_keywordBase);

				var keywordType = _keywordBase.GetType();
				if(m_dictActiveKeywordTypeAmounts.TryGetValue(keywordType, out int iTypeAmount) && iTypeAmount > 0)
				{
					if(blockedKeywordImplementation != null)
					{
						blockedKeywordImplementation.ReApplyToEntity(m_entity);
						AddActiveKeywordImplementation(_keywordBase, keywordType, blockedKeywordImplementation);
					}
				}
			}
		}

		/// <summary>
		/// Plays the collision one-shot of every active keyword that has a clip; blocked keywords
		/// are not in the active table and stay silent.
		/// </summary>
		public void TryPlayOnCollisionKeywordSFX()
		{
			foreach(var kvp in m_dictActiveKeywordImplementations)
			{
				if(kvp.Value.KeywordBase.SfxOnCollisionOneShot.m_audioClip != null)
				{
					GameplaySFXHelper.Instance.PlayOneShot(kvp.Value.KeywordBase.SfxOnCollisionOneShot, null, kvp.Value.KeywordBase);
				}
			}
		}
	}
}
