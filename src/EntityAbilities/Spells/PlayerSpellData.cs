/*
 * Holds the player's spell loadout as a ScriptableObject: presets of four action slots, a list of
 * extra spells with an ignore flag, a derived list of the non-ignored ones, one equipped
 * consumable and a GUID-to-tier map. Spells and consumables are object references at runtime but
 * are saved as GUID strings. OnBeforeSerialize copies each reference's strGuid into a key field,
 * and OnAfterDeserialize loads each key back synchronously through Addressables. The active extra
 * spell index points into the non-ignored list, and SetActiveExtraSpellByIndex copies that spell
 * into slot 3 of the current preset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Consumables;
using ELLEDEX.Encounter;
using static ELLEDEX.Entities.EntityDataEnums;
using ELLEDEX.SaveLoad;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ELLEDEX.EntityAbilities.Spells
{
    [CreateAssetMenu(fileName = "PlayerSpellData_", menuName = "PlayerSpellData/Preset")]
    public class PlayerSpellData : ScriptableObject, ICustomSerializationCallbackReceiver
    {
        /// <summary>
        /// Saved only as a consumable GUID key plus a usable flag; the runtime instance is rebuilt
        /// separately.
        /// </summary>
        [SerializeField] public PlayerConsumableData m_consumableData = new PlayerConsumableData();

        /// <summary>
        /// m_iActiveSpellPreset indexes into this array.
        /// </summary>
        [SerializeField] public SpellSelectionPreset[] m_arPresets;

        /// <summary>
        /// Runtime reference to the active element of m_arPresets, re-bound after deserialization
        /// or copying and never saved itself.
        /// </summary>
        [NonSerialized] [ES3NonSerializable] public SpellSelectionPreset m_playerSpellPreset;

        [SerializeField] public int               m_iActiveSpellPreset;
        /// <summary>
        /// Cleared on every deserialization.
        /// </summary>
        [NonSerialized]  [ES3NonSerializable] public SpellSelectionPreset m_overrideSpellPreset;

        /// <summary>
        /// Every entry is saved through its own GUID key; entries whose spell fails to load are
        /// dropped on deserialization.
        /// </summary>
        public List<ExtraSpellData> m_extraSpellList;
        /// <summary>
        /// Derived view holding the entries with a non-null spell that are not ignored, in list
        /// order; it must exist before any rebuild or SetActiveExtraSpellByIndex call.
        /// </summary>
        [NonSerialized] public  List<ExtraSpellData> m_unignoredExtraSpellList;
        /// <summary>
        /// Index into m_unignoredExtraSpellList, not into m_extraSpellList; -1 means no extra spell
        /// is active.
        /// </summary>
        public                  int                  m_iActiveExtraSpell = -1;

        /// <summary>
        /// Private and without SerializeField, so Unity does not save it; entries here override the
        /// default tiers in eGetAbilityTier.
        /// </summary>
        Dictionary<string, Tier> m_dictAbilityGuidTierMap = new Dictionary<string, Tier>();

        public PlayerSpellData()
        {
            m_extraSpellList = new List<ExtraSpellData>();
        }

        /// <summary>
        /// Copies runtime references from another instance by index, so that instance must have no
        /// more extra spells than this one and at least as many presets. Any exception is logged
        /// and the remaining steps are skipped.
        /// </summary>
        public void CopyNonSerializedData(PlayerSpellData _copyFrom)
        {
            try
            {
                for (int i = 0; i < _copyFrom.m_extraSpellList.Count; ++i)
                {
                    m_extraSpellList[i].m_spell = _copyFrom.m_extraSpellList[i].m_spell;
                }

                for (int i = 0; i < m_arPresets.Length; ++i)
                {
                    m_arPresets[i].CopyNonSerializedData(_copyFrom.m_arPresets[i]);
                }

                // Built from this object's own consumable asset; the constructor instantiates a
                // fresh clone of it.
                m_consumableData = new PlayerConsumableData(m_consumableData.m_consumableSO);

                m_playerSpellPreset = m_arPresets[m_iActiveSpellPreset];
                // The rebuild below writes into this list, so it has to exist first.
                m_unignoredExtraSpellList = new List<ExtraSpellData>();
                UpdateUnignoredExtraSpellListAfterChange();
            }
            catch (Exception _e)
            {
                Debug.LogException(_e);
            }
        }

        /// <summary>
        /// Compares references with ==, so only the same spell object counts as a match.
        /// </summary>
        public bool bHasExtraSpell(IAbilityGetter _ISpell)
        {
            return m_extraSpellList.Any(x => x.m_spell == _ISpell);
        }
        
        /// <summary>
        /// Indices refer to the full extra list; out-of-range input changes nothing. Afterwards the
        /// non-ignored list is rebuilt, which also re-selects the active extra spell.
        /// </summary>
        public void SwapExtraSpells(int _iA, int _iB)
        {
            if (_iA < 0 || _iB < 0 || m_extraSpellList.Count <= _iA || m_extraSpellList.Count <= _iB)
            {
                return;
            }
        
            ExtraSpellData spell = m_extraSpellList[_iB];
            m_extraSpellList[_iB] = m_extraSpellList[_iA];
            m_extraSpellList[_iA] = spell;
            
            if (_iA == m_iActiveExtraSpell)
            {
                m_iActiveExtraSpell = _iB;
            }
            else if (_iB == m_iActiveExtraSpell)
            {
                m_iActiveExtraSpell = _iA;
            }
            
            UpdateUnignoredExtraSpellListAfterChange();
        }
        
        /// <summary>
        /// Exchanges an action slot of the active preset with an extra-list entry and clears that
        /// entry's ignore flag. With an empty list a blank entry is added first. Example: slot 0
        /// holds A and the list is empty, so slot 0 becomes null and the new entry gets A.
        /// </summary>
        public void SwapActionAndExtraSpell(int _iActionSpell, int _iExtraSpell)
        {
            SpellSelectionPreset preset = m_arPresets[m_iActiveSpellPreset];
            IAbilityGetter actionSpell = preset.GetSpell(_iActionSpell);
            ExtraSpellData extraSpell;
            if (m_extraSpellList.Count > 0)
            {
                extraSpell = m_extraSpellList[_iExtraSpell];
            }
            else
            {
                extraSpell = new ExtraSpellData();
                m_extraSpellList.Add(extraSpell);
            }

            // The entry's current spell goes into the slot before the entry is overwritten with
            // the action spell; this order is what makes it a swap.
            preset.SetSpellAtIndex(extraSpell?.m_spell, _iActionSpell);
            extraSpell.m_spell = actionSpell;
            extraSpell.m_bIsIgnored = false;
            
            UpdateUnignoredExtraSpellListAfterChange();
        }

        /// <summary>
        /// Appends every unlocked spell that is neither in the extra list nor in the active preset
        /// as a new non-ignored entry, adding it to both lists directly. If no extra spell was
        /// active, index 0 is selected, clamped to the list size.
        /// </summary>
        public void OnAfterLoadedFailSafe(List<IAbilityGetter> _liUnlockedSpells)
        {
            for (int i = 0; i < _liUnlockedSpells.Count; ++i)
            {
                IAbilityGetter spell = _liUnlockedSpells[i];
                if (!bHasExtraSpell(spell) && !m_playerSpellPreset.bContainsSpell(spell))
                {
                    var data = new ExtraSpellData(spell);
                    m_extraSpellList.Add(data);
                    m_unignoredExtraSpellList.Add(data);
                }
            }

            if (m_iActiveExtraSpell < 0)
            {
                SetActiveExtraSpellByIndex(0);
            }
        }

        /// <summary>
        /// Discarding the map also discards any tiers set through ModifySpellTier; only default
        /// tiers of the given spells remain.
        /// </summary>
        public void ResetAbilityTierMap(List<IAbilityGetter> _liUnlockedSpells)
        {
            m_dictAbilityGuidTierMap = null;
            CreateAbilityTierMap(_liUnlockedSpells);
        }

        /// <summary>
        /// Adds or overwrites entries with default tiers; GUIDs not in the list keep whatever they
        /// already had.
        /// </summary>
        public void CreateAbilityTierMap(List<IAbilityGetter> _liUnlockedSpells)
        {
            if (m_dictAbilityGuidTierMap == null)
            {
                m_dictAbilityGuidTierMap = new Dictionary<string, Tier>();
            }

            for (int i = 0; i < _liUnlockedSpells.Count; ++i)
            {
                IAbilityGetter abilityG = _liUnlockedSpells[i];
                AddAbilityTier(abilityG);
            }
        }

        public void AddAbilityTier(IAbilityGetter _IAbilityGetter)
        {
            // The indexer overwrites, so a repeated GUID keeps the last value.
            m_dictAbilityGuidTierMap[_IAbilityGetter.strGuid] = _IAbilityGetter.GetAbilityBase().eAbilityDefaultTier;
        }

        /// <summary>
        /// Clamps only the upper bound. Example: 5 with three unignored entries gives 2, and an
        /// empty list gives -1. Any negative result puts null into slot 3 (array index 2).
        /// </summary>
        public void SetActiveExtraSpellByIndex(int _iActiveExtraSpell)
        {
            m_iActiveExtraSpell = Mathf.Min(_iActiveExtraSpell, m_unignoredExtraSpellList.Count - 1);

            IAbilityGetter s = m_iActiveExtraSpell >= 0 ? m_unignoredExtraSpellList[m_iActiveExtraSpell].m_spell : null;
            m_playerSpellPreset.SetSpellAtSlot(s, SpellSelectionPreset.SpellSlot.Slot3);
        }

        /// <summary>
        /// Compacts the qualifying entries into the existing list object in place and trims the
        /// tail, then selects the first one. Example: [A, B ignored, null spell, C] gives [A, C],
        /// active index 0, and A in slot 3.
        /// </summary>
        public void UpdateUnignoredExtraSpellListAfterChange()
        {
            if (m_extraSpellList.Count > 0)
            {
                int iInsertIndex = 0;
                for (int i = 0; i < m_extraSpellList.Count; ++i)
                {
                    ExtraSpellData spellData = m_extraSpellList[i];
                    if (spellData.m_spell != null  && !spellData.m_bIsIgnored)
                    {
                        if (m_unignoredExtraSpellList.Count > iInsertIndex)
                        {
                            m_unignoredExtraSpellList[iInsertIndex] = spellData;
                        }
                        else
                        {
                            m_unignoredExtraSpellList.Add(spellData);
                        }
                        ++iInsertIndex;
                    }
                }
                for (int i = m_unignoredExtraSpellList.Count - 1; i >= iInsertIndex; --i)
                {
                    m_unignoredExtraSpellList.RemoveAt(i);
                }
            }
            else
            {
                m_unignoredExtraSpellList.Clear();
            }

            SetActiveExtraSpellByIndex(m_unignoredExtraSpellList.Count > 0 ? 0 : -1);
        }

        /// <summary>
        /// A saved tier wins when the GUID is non-empty and mapped. Otherwise the default tier of
        /// the given chain index is used, or NoTier when the getter is null. The chain index
        /// matters only for this fallback.
        /// </summary>
        internal Tier eGetAbilityTier(string _strAbilityGui, IAbilityGetter _iAbilityGetter, int _iChainIndex)
        {
            if (!string.IsNullOrEmpty(_strAbilityGui) && m_dictAbilityGuidTierMap.ContainsKey(_strAbilityGui))
            {
                return m_dictAbilityGuidTierMap[_strAbilityGui];
            }

            return _iAbilityGetter?.GetAbilityBase(_iChainIndex).eAbilityDefaultTier ?? Tier.NoTier;
        }

        /// <summary>
        /// Adds or overwrites, so it also works for GUIDs not yet in the map.
        /// </summary>
        public void ModifySpellTier(string _strAbilityGuid, Tier _eNewAbilityTier)
        {
            m_dictAbilityGuidTierMap[_strAbilityGuid] = _eNewAbilityTier;
        }

        public void OnAfterCustomDeserialize()
        {
            OnAfterDeserialize();
        }

        /// <summary>
        /// Presets must load before extra spells, because selecting the active extra spell writes
        /// into m_playerSpellPreset. An exception is logged and skips the later steps.
        /// </summary>
        public void OnAfterDeserialize()
        {
            try
            {
                m_consumableData.OnAfterDeserialize();

                DeserializePresets();
                DeserializeExtraSpells();
            }
            catch (Exception _e)
            {
                Debug.LogException(_e);
            }
        }

        /// <summary>
        /// Runs backwards so RemoveAt does not shift entries that are still to be visited. Entries
        /// whose spell could not be loaded are dropped before the non-ignored list is built, and
        /// then the saved active index is restored, clamped.
        /// </summary>
        void DeserializeExtraSpells()
        {
            if (m_extraSpellList == null)
            {
                m_extraSpellList = new List<ExtraSpellData>();
            }
            for (int i = m_extraSpellList.Count - 1; i >= 0; --i)
            {
                ExtraSpellData spellData = m_extraSpellList[i];
                spellData.OnAfterCustomDeserialization();

                if (spellData.m_spell == null)
                {
                    m_extraSpellList.RemoveAt(i);
                }
            }

            m_unignoredExtraSpellList = m_extraSpellList.Where(x => x.m_bIsIgnored == false).ToList();
            SetActiveExtraSpellByIndex(m_iActiveExtraSpell);
        }
        
        /// <summary>
        /// m_playerSpellPreset is re-bound only when the saved index is in range; otherwise it
        /// keeps its previous reference.
        /// </summary>
        void DeserializePresets()
        {
            m_overrideSpellPreset = null;
            for (int i = 0; i < m_arPresets.Length; ++i)
            {
                SpellSelectionPreset preset = m_arPresets[i];
                preset.OnAfterCustomDeserialization();
            }

            if (m_iActiveSpellPreset >= 0 && m_iActiveSpellPreset < m_arPresets.Length)
            {
                m_playerSpellPreset = m_arPresets[m_iActiveSpellPreset];
            }
        }

        public void OnBeforeCustomSerialize()
        {
            OnBeforeSerialize();
        }

        /// <summary>
        /// Writes GUID keys from the current references; nothing is loaded here.
        /// </summary>
        public void OnBeforeSerialize()
        {
            SerializePresets();
            m_consumableData.OnBeforeSerialize(this);
            SerializeExtraSpells();
        }
        
        void SerializePresets()
        {
            for (int i = 0; i < m_arPresets.Length; ++i)
            {
                SpellSelectionPreset preset = m_arPresets[i];
                preset.OnBeforeCustomSerialization();
            }
        }
        void SerializeExtraSpells()
        {
            for (int i = 0; i < m_extraSpellList.Count; ++i)
            {
                ExtraSpellData spellData = m_extraSpellList[i];
                spellData.OnBeforeCustomSerialization();
            }
        }

        /// <summary>
        /// A null item gives an empty key, which the loaders treat as "no item".
        /// </summary>
        void SerializeItemData<T>(T _itemData, ref string r_strKey) where T : Consumable
        {
            if (_itemData == null)
            {
                r_strKey = string.Empty;
                return;
            }

            r_strKey = _itemData.strGuid;
        }
    }

    [Serializable]
    public class SpellSelectionPreset
    {
        /// <summary>
        /// One-based: Slot n maps to array index n - 1, and None maps to no slot at all.
        /// </summary>
        public enum SpellSlot
        {
            None = 0,
            Slot1 = 1,
            Slot2 = 2,
            Slot3 = 3,
            Slot4 = 4
        }

        public const int c_iSpellSlots = 4;

        [SerializeField] string[] m_arSpellKeys = new string[c_iSpellSlots];

        [ES3NonSerializable] IAbilityGetter[] m_arISpells = new IAbilityGetter[c_iSpellSlots];

        /// <summary>
        /// Copies references element by element; the keys are not copied.
        /// </summary>
        internal void CopyNonSerializedData(SpellSelectionPreset _copyFrom)
        {
            for (int i = 0; i < m_arISpells.Length; ++i)
            {
                m_arISpells[i] = _copyFrom.m_arISpells[i];
            }
        }

        /// <summary>
        /// An empty slot gives a null key.
        /// </summary>
        internal void OnBeforeCustomSerialization()
        {
            for (int i = 0; i < m_arISpells.Length; ++i)
            {
                m_arSpellKeys[i] = m_arISpells[i]?.strGuid;
            }
        }

        /// <summary>
        /// A saved key array of a different length is truncated or padded with nulls to the slot
        /// count; padded slots load as empty.
        /// </summary>
        internal void OnAfterCustomDeserialization()
        {
            try
            {
                if (m_arSpellKeys.Length != m_arISpells.Length)
                {
                    Array.Resize(ref m_arSpellKeys, m_arISpells.Length);
                }

                for (int i = 0; i < m_arISpells.Length; ++i)
                {
                    m_arISpells[i] = LoadSpellFromGuid(m_arSpellKeys[i]);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Blocks until the Addressables load finishes. The result is cast to IAbilityGetter, so an
        /// asset of another type gives null, and the handle is released right away. A missing key
        /// is logged and also gives null.
        /// </summary>
        public static IAbilityGetter LoadSpellFromGuid(string _strGuid)
        {
            if (string.IsNullOrEmpty(_strGuid))
            {
                return null;
            }
            IAbilityGetter spell = null;
            try
            {
                var op = Addressables.LoadAssetAsync<ScriptableObject>(_strGuid);
                op.WaitForCompletion();
                spell = op.Result as IAbilityGetter;
                Addressables.Release(op);
            }
            catch
            {
                Debug.LogError("Could not load Spell " + _strGuid + " from Save File. The Spell might not exist anymore.");
            }

            return spell;
        }

        /// <summary>
        /// Slot1 reads index 0; None gives null.
        /// </summary>
        public IAbilityGetter GetSpell(SpellSlot _eSpellSlot)
        {
            if (_eSpellSlot == SpellSlot.None)
            {
                return null;
            }
            return m_arISpells[(int) _eSpellSlot - 1];
        }
        
        /// <summary>
        /// Zero-based; out-of-range indices give null.
        /// </summary>
        public IAbilityGetter GetSpell(int _iIndex)
        {
            if (_iIndex < 0 || _iIndex >= m_arISpells.Length)
            {
                return null;
            }

            return m_arISpells[_iIndex];
        }
        
        /// <summary>
        /// Returns keys as of the last serialization, which can lag behind the references.
        /// </summary>
        public string strGetSpellKey(int _iIndex)
        {
            if (_iIndex < 0 || _iIndex >= m_arSpellKeys.Length)
            {
                return null;
            }

            return m_arSpellKeys[_iIndex];
        }

        /// <summary>
        /// None is ignored; Slot3 writes index 2.
        /// </summary>
        public void SetSpellAtSlot(IAbilityGetter _ISpell, SpellSlot _eSlot)
        {
            if (_eSlot == SpellSlot.None)
            {
                return;
            }

            m_arISpells[(int)_eSlot - 1] = _ISpell;
        }
        
        /// <summary>
        /// Zero-based; an index past the end is silently ignored.
        /// </summary>
        public void SetSpellAtIndex(IAbilityGetter _spell, int _iIndex)
        {
            if (m_arISpells.Length > _iIndex)
            {
                m_arISpells[_iIndex] = _spell;
            }
        }

        /// <summary>
        /// A null spell is never reported as contained, even when a slot is empty.
        /// </summary>
        public bool bContainsSpell(IAbilityGetter _ISpell)
        {
            if (_ISpell == null)
            {
                return false;
            }
            
            for (int i = 0; i < m_arISpells.Length; ++i)
            {
                if (m_arISpells[i] == _ISpell)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes a zero-based index despite the name.
        /// </summary>
        public bool bHasSpellAtSlot(int _iSlot)
        {
            return m_arISpells.Length > _iSlot && m_arISpells[_iSlot] != null;
        }

        /// <summary>
        /// Swaps references only; keys catch up at the next serialization.
        /// </summary>
        public void SwapActionSpells(int _iA, int _iB)
        {
            var iSpell = m_arISpells[_iB];
            m_arISpells[_iB] = m_arISpells[_iA];
            m_arISpells[_iA] = iSpell;
        }
    }

    [Serializable]
    public class ExtraSpellData
    {
        [NonSerialized] [ES3NonSerializable] public IAbilityGetter m_spell;
        [SerializeField]                     string                m_strSpellKey;
        public                               bool                  m_bIsIgnored;

        public ExtraSpellData() { }

        public ExtraSpellData(IAbilityGetter _spell)
        {
            m_spell = _spell;
        }

        public ExtraSpellData(ExtraSpellData _copyFrom)
        {
            Copy(_copyFrom);
        }

        /// <summary>
        /// Copies all three fields, including the key.
        /// </summary>
        internal void Copy(ExtraSpellData _copyFrom)
        {
            m_spell = _copyFrom.m_spell;
            m_strSpellKey = _copyFrom.m_strSpellKey;
            m_bIsIgnored = _copyFrom.m_bIsIgnored;
        }

        internal void OnBeforeCustomSerialization()
        {
            m_strSpellKey = m_spell?.strGuid;
        }

        /// <summary>
        /// An empty or unloadable key leaves m_spell null; PlayerSpellData then removes the entry.
        /// </summary>
        internal void OnAfterCustomDeserialization()
        {
            try
            {
                m_spell = SpellSelectionPreset.LoadSpellFromGuid(m_strSpellKey);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    [Serializable]
    public class PlayerConsumableData
    {
        [ES3NonSerializable] public    Consumable m_consumableSO;
        [NonSerialized] [ES3NonSerializable] public Consumable m_consumableInstance;

        /// <summary>
        /// An empty key means no consumable is loaded after deserialization.
        /// </summary>
        [SerializeField] string m_strConsumableSOKey = string.Empty;

        [SerializeField] bool m_bUsableSave = true;

#region Accessors

        /// <summary>
        /// False whenever no instance exists.
        /// </summary>
        public bool bConsumableUsable => m_consumableInstance != null && m_consumableInstance.bUsable;

#endregion

        public PlayerConsumableData() { }

        /// <summary>
        /// Clones the asset with Object.Instantiate so that usable-state changes affect the copy,
        /// not the asset.
        /// </summary>
        public PlayerConsumableData(Consumable consumableSO)
        {
            m_consumableSO = consumableSO;
            if (m_consumableSO != null)
            {
                m_consumableInstance = UnityEngine.Object.Instantiate(m_consumableSO);
            }
        }

        /// <summary>
        /// Applies the saved usable flag to the instance; without an instance nothing happens.
        /// </summary>
        public void Initialize()
        {
            if (m_consumableInstance == null)
            {
                return;
            }

            m_consumableInstance.bUsable = m_bUsableSave;
        }

        /// <summary>
        /// Returns true only when the flag actually changed; without an instance it returns false.
        /// </summary>
        public bool bSetConsumableUsableState(bool _bUsable)
        {
            if (m_consumableInstance == null)
            {
                return false;
            }

            var bChanged = m_consumableInstance.bUsable != _bUsable;
            if (bChanged)
            {
                m_consumableInstance.bUsable = _bUsable;
            }

            return bChanged;
        }

        /// <summary>
        /// The instance is destroyed only on request, but both references are cleared either way.
        /// </summary>
        internal void RemoveConsumable(bool _bDestroyInstance)
        {
            if (_bDestroyInstance)
            {
                UnityEngine.Object.Destroy(m_consumableInstance);
            }

            m_consumableSO = null;
            m_consumableInstance = null;
        }
        
        internal void SetConsumable(Consumable _consumableSO, Consumable _consumableInstance)
        {
            m_consumableSO = _consumableSO;
            m_consumableInstance = _consumableInstance;
        }

        /// <summary>
        /// Reloads only the asset from its key, synchronously; the instance is left untouched.
        /// </summary>
        internal void OnAfterDeserialize()
        {
            m_consumableSO = null;
            if (!string.IsNullOrEmpty(m_strConsumableSOKey))
            {
                var op = Addressables.LoadAssetAsync<Consumable>(m_strConsumableSOKey);
                op.WaitForCompletion();
                m_consumableSO = op.Result;
                Addressables.Release(op);
            }
        }

        /// <summary>
        /// Saves the instance's usable flag, or true when there is no instance, then the asset's
        /// GUID, or an empty key when there is no asset.
        /// </summary>
        internal void OnBeforeSerialize(PlayerSpellData _spellData)
        {
            if (m_consumableInstance != null)
            {
                m_bUsableSave = m_consumableInstance.bUsable;
            }
            else
            {
                m_bUsableSave = true;
            }
            
            SerializeItemData(m_consumableSO, ref m_strConsumableSOKey, _spellData);
        }
        
        void SerializeItemData<T>(T _itemData, ref string r_strKey, PlayerSpellData spellData) where T : Consumable
        {
            if (_itemData == null)
            {
                r_strKey = string.Empty;
                return;
            }
            r_strKey = _itemData.strGuid;
        }

        /// <summary>
        /// True only for a Combat encounter with the refill-after-combat flag or a Secret encounter
        /// with the refill-after-secret flag; &amp;&amp; binds before ||, and other encounter types
        /// give false.
        /// </summary>
        internal bool bShouldRefillConsumable(Encounter.Encounter.EncounterType _eEncounterType)
        {
            if (m_consumableInstance == null)
            {
                return false;
            }
            
            return _eEncounterType == Encounter.Encounter.EncounterType.Combat && m_consumableInstance.bRefillsAfterCombatEncounter
                   || _eEncounterType == Encounter.Encounter.EncounterType.Secret && m_consumableInstance.bRefillsAfterSecretEncounter;
        }

    }
}
