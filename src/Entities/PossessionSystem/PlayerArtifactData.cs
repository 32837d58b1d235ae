/*
 * Tracks the ability artifacts a player holds, keeping a runtime list, a per-ability lookup and a
 * list of artifact GUID keys, which is the part that gets saved. Adding and removing artifacts
 * updates all three together, calls the artifact's own add or remove hook, and raises a player
 * event through the singleton Unity event manager. One imprinted artifact is held apart from the
 * active list and has its own saved key. After deserialization, the runtime state is rebuilt by
 * loading each saved key synchronously through Addressables and replaying it through AddArtifact
 * and ImprintArtifact. Hub saving takes a copy of the keys and may clear them, and a later call
 * can put a key list back.
 */
using WelroRix.Singletons;
using WelroRix.Unity.EventManager;
using ELLEDEX.Artifacts;
using ELLEDEX.EntityAbilities;
using ELLEDEX.SaveLoad;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ELLEDEX.Entities.PossessionSystem
{
    [Serializable]
    public class PlayerArtifactData : ICustomSerializationCallbackReceiver
    {
        /// <summary>
        /// Runtime list of held artifacts, not saved. It can hold the same artifact more than once,
        /// artifacts of any type, and null entries from a failed load cast.
        /// </summary>
        [ES3NonSerializable]
        public List<IAbilityArtifact> m_liActiveArtifacts;


        /// <summary>
        /// Groups Unique artifacts by the ability they modify. Lists emptied by removals stay in
        /// the dictionary, so having an entry does not mean an artifact is held.
        /// </summary>
        [ES3NonSerializable]
        public Dictionary<IAbilityGetter, List<IAbilityArtifact>> m_dictAbilityArtifactLookup;


        /// <summary>
        /// Returns the stored list itself, not a copy, so changes made through it change what is
        /// saved.
        /// </summary>
        public List<string> liArtifactDataKeys => m_liArtifactDataKeys;

        /// <summary>
        /// Only Unique artifacts with an ability and a non-empty GUID get a key here, so other
        /// artifacts are not restored after loading.
        /// </summary>
        [SerializeField] private List<string> m_liArtifactDataKeys= new List<string>();

        /// <summary>
        /// Empty means no imprinted artifact is restored on load.
        /// </summary>
        [SerializeField] private string m_strImprintedArtifactKey;


        [ES3NonSerializable]
        private IAbilityArtifact m_imprintedArtifact;
        public IAbilityArtifact ImprintedArtifact => m_imprintedArtifact;

        /// <summary>
        /// The serializer skips these containers, so they are created here and again in
        /// OnAfterCustomDeserialize.
        /// </summary>
        public PlayerArtifactData()
        {
            m_liActiveArtifacts = new List<IAbilityArtifact>();
            m_dictAbilityArtifactLookup = new Dictionary<IAbilityGetter, List<IAbilityArtifact>>();
        }

        /// <summary>
        /// Only the key list is copied; the imprinted key and the runtime containers stay as they
        /// are.
        /// </summary>
        public void CopySerializedData(PlayerArtifactData _copyFrom)
        {
            m_liArtifactDataKeys = new List<string>(_copyFrom.m_liArtifactDataKeys);
        }

        public void AddArtifact(IAbilityArtifact _artifact, int _iPlayerId, ArtifactChangeSource _eSource)
        {
            // The artifact joins the active list before any check, so a null or non-Unique
            // artifact is still counted and still raises the event.
            m_liActiveArtifacts.Add(_artifact);

            // only abilities are supported at the moment
            if (_artifact != null && _artifact.eType == ArtifactData.ArtifactType.Unique && _artifact.IModifyAbility != null)
            {
                List<IAbilityArtifact> liAbilityArtifacts;
                if (!m_dictAbilityArtifactLookup.TryGetValue(_artifact.IModifyAbility, out liAbilityArtifacts))
                {
                    liAbilityArtifacts = new List<IAbilityArtifact>();
                    m_dictAbilityArtifactLookup[_artifact.IModifyAbility] = liAbilityArtifacts;
                }

                liAbilityArtifacts.Add(_artifact);

                // A missing GUID is logged and the artifact stays active but unsaved. SaveLoad
                // skips the key because during deserialization the key comes from
                // m_liArtifactDataKeys itself, and adding it again would grow the list being
                // looped over.
                if (string.IsNullOrEmpty(_artifact.strGuid))
                {
                    Debug.LogError($"Trying to save Artifact {_artifact} that does not have a GUID assigned!");
                }
                else if (_eSource != ArtifactChangeSource.SaveLoad)
                {
                    m_liArtifactDataKeys.Add(_artifact.strGuid);
                }

                _artifact.OnArtifactAdded(this);
            }

            // The amount is counted after adding, so adding A while A is already held once reports
            // 2.
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.TriggerEvent(new PlayerArtifactsChangedEvent(_iPlayerId, this, _artifact, iGetActiveArtifactAmount(_artifact), _eSource));
        }

        /// <summary>
        /// Reapply the imprinted artifact when e.g. the player has returned from a different realm
        /// and there are new entity abilities to inhibit.
        /// This won't invoke the <see cref="PlayerArtifactsChangedEvent"/> on
        /// the Unity event manager.
        /// </summary>
        public void ReapplyImprintedArtifact()
        {
            if (m_imprintedArtifact != null)
            {
                m_imprintedArtifact.OnArtifactAdded(this);
            }
        }
        /// <summary>
        /// The artifact is stored and hooked and the imprint event fires; then the Reclaim removal
        /// takes it out of the active list, lookup and keys and fires a changed event. If it was
        /// not active, RemoveArtifact returns early with no changed event.
        /// </summary>
        public void ImprintArtifact(IAbilityArtifact _artifact, int _iPlayerID)
        {
            m_imprintedArtifact = _artifact;
            m_strImprintedArtifactKey = m_imprintedArtifact.strGuid;
            _artifact.OnArtifactAdded(this);
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.TriggerEvent(new PlayerImprintedArtifactChangedEvent(m_imprintedArtifact, _iPlayerID));
            // remove it as normal artifact to get it out of the dictionary
            RemoveArtifact(_artifact, _iPlayerID, ArtifactChangeSource.Reclaim, true);
        }

        public void ClearImprintedArtifact(int _iPlayerID)
        {
            if (m_imprintedArtifact != null)
            {
                m_imprintedArtifact.OnArtifactRemoved(this);
                m_imprintedArtifact = null;
                m_strImprintedArtifactKey = string.Empty;
            }

            // This fires even when nothing was imprinted, and then carries null.
            MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.TriggerEvent(new PlayerImprintedArtifactChangedEvent(m_imprintedArtifact, _iPlayerID));
        }

        public void RemoveArtifacts(List<IAbilityArtifact> _liRemoveArtifacts, int _iPlayerId, ArtifactChangeSource _eSource)
        {
            for (int i = 0; i < _liRemoveArtifacts.Count; i++)
            {
                // Only the last removal raises the changed event, so a batch of three gives one
                // event and an empty list gives none.
                RemoveArtifact(_liRemoveArtifacts[i], _iPlayerId, _eSource, i == _liRemoveArtifacts.Count - 1);
            }
        }

        public void RemoveArtifact(IAbilityArtifact _artifact, int _iPlayerId, ArtifactChangeSource _eSource, bool _bInvokeChangedEvent = true)
        {
            // Artifacts not held are ignored, with no hook and no event.
            if (!m_liActiveArtifacts.Contains(_artifact))
            {
                return;
            }

            // List.Remove drops only the first match, so an artifact held twice is then held once;
            // the GUID removal likewise drops one matching key.
            m_liActiveArtifacts.Remove(_artifact);
            m_liArtifactDataKeys.Remove(_artifact.strGuid);

            List<IAbilityArtifact> liAbilityArtifacts;
            if (_artifact.eType == ArtifactData.ArtifactType.Unique && _artifact.IModifyAbility != null && m_dictAbilityArtifactLookup.TryGetValue(_artifact.IModifyAbility, out liAbilityArtifacts))
            {
                liAbilityArtifacts.Remove(_artifact);
            }

            // This hook runs for every removed artifact, while AddArtifact hooks only artifacts
            // that enter the lookup.
            _artifact.OnArtifactRemoved(this);

            if (_bInvokeChangedEvent)
            {
                MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.TriggerEvent(new PlayerArtifactsChangedEvent(_iPlayerId, this, _artifact, iGetActiveArtifactAmount(_artifact), _eSource));
            }
        }

        public void ClearArtifacts(int _iPlayerId)
        {
            // The event fires only when something was active. No OnArtifactRemoved hooks run, and
            // the imprinted artifact is left in place.
            if (m_liActiveArtifacts.Count > 0)
            {
                m_liActiveArtifacts.Clear();
                m_dictAbilityArtifactLookup.Clear();
                m_liArtifactDataKeys.Clear();
                MonoBehaviourSingleton<UnityEventManager<PlayerEvent>>.Instance.TriggerEvent(new PlayerArtifactsClearedEvent(_iPlayerId));
            }
        }

        public bool bHasArtifact(IAbilityArtifact _artifact)
        {
            return m_liActiveArtifacts.Contains(_artifact);
        }

        public int iGetActiveArtifactAmount(IAbilityArtifact _artifact)
        {
            // == on an interface type compares references, so only the same instance is counted.
            return m_liActiveArtifacts.Count(x => x == _artifact);
        }

        public int iGetArtifactAmountForAbility(IAbilityGetter _ability, bool _bIncludeImprintedArtifact)
        {
            if (_ability == null)
            {
                return 0;
            }

            // The list returned may be the stored lookup list itself; with the imprinted artifact
            // included, it is a copy, so the stored list is left unchanged.
            bTryGetArtifactsForAbility(_ability, out List<IAbilityArtifact> _artifacts, _bIncludeImprintedArtifact);
            if (_artifacts == null)
            {
                return 0;
            }

            return _artifacts.Count;
        }


        public bool bTryGetArtifactsForAbility(IAbilityGetter _ability, out List<IAbilityArtifact> _liArtifacts, bool _bIncludeImprintedArtifact)
        {
            if (_ability == null)
            {
                _liArtifacts = null;
                return false;
            }

            // This leaves null when there is no entry. When an entry exists, it is the stored list
            // itself, so a caller's changes alter the lookup.
            m_dictAbilityArtifactLookup.TryGetValue(_ability, out _liArtifacts);

            // Example: lookup [A] plus imprinted B for the same ability gives a new list [A, B]
            // and returns true; an emptied lookup list gives [B].
            if (_bIncludeImprintedArtifact && m_imprintedArtifact != null && m_imprintedArtifact.IModifyAbility == _ability)
            {
                if (_liArtifacts == null)
                {
                    _liArtifacts = new List<IAbilityArtifact>();
                    _liArtifacts.Add(m_imprintedArtifact);
                }
                else if (!_liArtifacts.Contains(m_imprintedArtifact))
                {
                    // A copy, so the imprinted artifact is not stored in the lookup either.
                    _liArtifacts = new List<IAbilityArtifact>(_liArtifacts) { m_imprintedArtifact };
                }
            }

            // An entry that exists but is empty returns false while still handing out a non-null
            // empty list.
            return _liArtifacts != null && _liArtifacts.Count > 0;
        }

        public void OnAfterCustomDeserialize()
        {
            m_liActiveArtifacts = new List<IAbilityArtifact>();
            m_dictAbilityArtifactLookup = new Dictionary<IAbilityGetter, List<IAbilityArtifact>>();

            try
            {
                // remove any null entries due to un-assigned guids
                for (int i = m_liArtifactDataKeys.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(m_liArtifactDataKeys[i]))
                    {
                        m_liArtifactDataKeys.RemoveAt(i);
                    }
                }

                for (int i = 0; i < m_liArtifactDataKeys.Count; i++)
                {
                    // WaitForCompletion blocks until the asset is loaded, so the whole restore
                    // finishes within this call.
                    AsyncOperationHandle<ScriptableObject> _handle = Addressables.LoadAssetAsync<ScriptableObject>(m_liArtifactDataKeys[i]);
                    _handle.WaitForCompletion();
                    // A non-artifact asset casts to null, which AddArtifact puts in the active
                    // list only.
                    IAbilityArtifact _artifact = _handle.Result as IAbilityArtifact;
                    // Events raised during restore carry player id 0.
                    AddArtifact(_artifact, 0, ArtifactChangeSource.SaveLoad);
                    Addressables.Release(_handle);
                }

                m_imprintedArtifact = null;
                if (!string.IsNullOrEmpty(m_strImprintedArtifactKey))
                {
                    AsyncOperationHandle<ScriptableObject> _handle = Addressables.LoadAssetAsync<ScriptableObject>(m_strImprintedArtifactKey);
                    _handle.WaitForCompletion();
                    IAbilityArtifact _artifact = _handle.Result as IAbilityArtifact;

                    // The removal inside ImprintArtifact does nothing unless the same artifact was
                    // restored from the key list. A null cast result throws at strGuid, which the
                    // catch below logs.
                    ImprintArtifact(_artifact, 0);

                    Addressables.Release(_handle);
                }
            } 
            catch (Exception _ex)
            {
                // An exception stops the rest of the restore; artifacts restored before it remain.
                Debug.LogException(_ex);
            }
        }

        /// <summary>
        /// Nothing needs preparing, since AddArtifact and RemoveArtifact keep the key list current.
        /// </summary>
        public void OnBeforeCustomSerialize()
        {
        }

        public List<string> OnBeforeArtifactsSavedInHub(bool _bSaveAndKeepArtifactsInHub)
        {
            // The copy is taken before any clearing, so the caller keeps the keys.
            List<string> _litkArtifacts = new List<string>(m_liArtifactDataKeys);

            if (!_bSaveAndKeepArtifactsInHub)
            {
                // Only the keys are cleared; the active artifacts and the lookup remain.
                m_liArtifactDataKeys.Clear();
            }


            return _litkArtifacts;
        }

        public void OnAfterArtifactsSavedInHub(List<string> _liArtifactDataKeys)
        {
            // An empty list leaves the current keys unchanged, so this call cannot clear them.
            if (_liArtifactDataKeys.Count > 0)
            {
                m_liArtifactDataKeys = new List<string>(_liArtifactDataKeys);
            }
        }
    }
}
