/*
 * Turns drop tables into runtime drop data with seeded random rolls and can queue that data per
 * seed to be spawned later. Spawning instantiates the drop objects and throws them outward at
 * evenly spaced angles around the drop point. The working drop data list is then sent out in a
 * DropDataCreatedEvent and cleared. Drop and pickup sounds reuse one AudioClipData created in
 * OrderedStart, so audio calls depend on that step having run. Pickup pitch climbs with each loot
 * sound, and Update puts it back to 1 after a set time.
 */
using WelroRix.Unity.OdinInspector;
using WelroRix.Unity;
using ELLEDEX.Audio;
using ELLEDEX.GameConstants;
using ELLEDEX.GameState;
using WelroRix.Singletons;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using WelroRix.Extensions;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities;
using WelroRix.Unity.EventManager;

namespace ELLEDEX.DropFramework
{
    public class DropManager : MonoBehaviourSingleton<DropManager>, IOrderedInitializable
    {
        #region Variables

        /// <summary>
        /// Working list read by SpawnDropsWithDropData. SpawnDrops swaps in the collection's own
        /// list and SpawnSingleDrop appends to it; both clear it once the event is raised.
        /// </summary>
        private List<RuntimeDropData> m_liDropData = new List<RuntimeDropData>();

        [SerializeField] private DropConstants m_dropConstants;
        /// <summary>
        /// Set by each pickup sound. While it is true, Update adds up time and restores the pickup
        /// pitch to 1 once fLootPitchResetTimer is exceeded.
        /// </summary>
        private bool m_bRecentlyRaisedLootPitch = false;
        private float m_fResetPickUpPitchTimer;
        private float m_fPickUpPitch = 1;
        /// <summary>
        /// Angle step and start angle of the spawn circle. SpawnDrops copies them from the
        /// collection, and SpawnDropsWithDropData reads them for each object.
        /// </summary>
        private float m_fDegreePerPickUp;
        private float m_fDegreeOffset;

        /// <summary>
        /// Single reusable clip description whose fields SetAudioClipData overwrites before each
        /// sound.
        /// </summary>
        AudioClipData m_audioClipData;
        /// <summary>
        /// Fallback seed, requested from RandomSeedManager on the first DetermineDrops call.
        /// </summary>
        RandomSeedData m_seedData;

        /// <summary>
        /// Static, so DespawnAllDropObjects reaches every subscriber without an instance.
        /// </summary>
        internal static event System.Action OnDespawnDropObjects;

        /// <summary>
        /// Queue of collections per seed. AddPredeterminedDrops fills it and
        /// bTryGetPreterminedDrops takes from it first-in first-out.
        /// </summary>
        [DebugWatch]
        private Dictionary<RandomSeedData, List<RuntimeDropDataCollection>> m_dictPredeterminedDrops = new Dictionary<RandomSeedData, List<RuntimeDropDataCollection>>();

        #endregion

        #region Properties

        public DropConstants DropConstants => m_dropConstants;

        #endregion

        #region Unity Callbacks 

        /// <summary>
        /// Nothing to prepare at this stage; it only signals completion so the initializer can
        /// continue.
        /// </summary>
        public void OrderedAwake(OrderedInitializer.InitializationCallback _finishedCallback)
        {
            _finishedCallback?.Invoke();
        }

        /// <summary>
        /// Creates the shared clip description that every audio method writes into.
        /// </summary>
        public void OrderedStart(OrderedInitializer.InitializationCallback _finishedCallback)
        {
            m_audioClipData = new AudioClipData();

            _finishedCallback?.Invoke();
        }

        /// <summary>
        /// The visual reference returns a list of drop tables plus a callback. Each non-null table
        /// is determined and queued under _seedData, and the callback runs afterwards on both the
        /// empty and the filled path.
        /// </summary>
        public void TryPredetermineDrops(EntityDataSheet _entityDataSheet, RandomSeedData _seedData)
        {
            var tupleResult = _entityDataSheet.VisualDataSO.VisualRef.liTryGetInteractableDropGameEventDropTable();

            if (tupleResult.Item1 == null)
            {
                DebugWriter.AddDebugLine($"SEED-SPAWN-SECTION: There were no drop tables to predetermine the drops for {_entityDataSheet.strDebugName} with seed {_seedData.iSeed}/{_seedData.strSeedVisual}");
                tupleResult.Item2?.Invoke();
                return;
            }

            for (int i = 0; i < tupleResult.Item1.Count; i++)
            {
                if (tupleResult.Item1[i] == null)
                {
                    continue;
                }
                DebugWriter.AddDebugLine($"SEED-SPAWN-SECTION: Predetermining the drops of {_entityDataSheet.strDebugName} for seed {_seedData.iSeed}/{_seedData.strSeedVisual}");
                PredetermineDrops(tupleResult.Item1[i], _seedData);
            }

            tupleResult.Item2?.Invoke();
        }

        /// <summary>
        /// Rolls the table now with the given seed and queues the result. A roll with a zero total
        /// amount yields null and queues nothing.
        /// </summary>
        public void PredetermineDrops(DropTable _dropTable, RandomSeedData _seedData)
        {
            var dropCollection = DetermineDrops(_dropTable, _seedData);
            if(dropCollection == null)
            {
                return;
            }

            foreach (var drop in dropCollection.m_liDropData)
            {
                DebugWriter.AddDebugLine($"SEED-DROP-MANAGER: Predetermined the drop of type {drop.Drop.eDropType} and amount {drop.m_iDropAmount} for seed {_seedData.iSeed}/{_seedData.strSeedVisual} to drop {drop.Drop.DropBase}");
            }

            AddPredeterminedDrops(_seedData, dropCollection);
        }

        /// <summary>
        /// Appends, so several tables predetermined under one seed are kept in call order.
        /// </summary>
        public void AddPredeterminedDrops(RandomSeedData _seedData, RuntimeDropDataCollection _dropCollection)
        {
            if(!m_dictPredeterminedDrops.TryGetValue(_seedData, out var list))
            {
                list = new List<RuntimeDropDataCollection>();
                m_dictPredeterminedDrops.Add(_seedData, list);
            }

            list.Add(_dropCollection);
        }

        public bool bTryGetPreterminedDrops(RandomSeedData _seedData, out RuntimeDropDataCollection _dropDataCollection)
        {
            DebugWriter.AddDebugLine($"SEED-DROP-MANAGER: Trying to cache predetermined drop with seed {_seedData.iSeed}/{_seedData.strSeedVisual}");
            if(m_dictPredeterminedDrops.TryGetValue(_seedData, out var list))
            {
                // A seed's key is removed as soon as its list empties, so a list found here holds
                // at least one entry.
                _dropDataCollection = list[0];
                list.RemoveAt(0);
                DebugWriter.AddDebugLine($"SEED-DROP-MANAGER: Found predetermined drop for seed {_seedData.iSeed}/{_seedData.strSeedVisual}.");

                if (list.Count == 0)
                {
                    m_dictPredeterminedDrops.Remove(_seedData);
                }

                return true;
            }

            _dropDataCollection = null;
            return false;
        }

        /// <summary>
        /// Empties every seed's queue; any collection not yet taken is discarded.
        /// </summary>
        public void ResetPredeterminedDrops()
        {
            m_dictPredeterminedDrops.Clear();
        }

        public static void DespawnAllDropObjects()
        {
            OnDespawnDropObjects?.Invoke();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the static event stops handlers registered with this manager from running
            // on a later DespawnAllDropObjects.
            OnDespawnDropObjects = null;
            m_audioClipData = null;
        }

        private void Update()
        {
            TryResetRaisedLootPitch();
        }

        /// <summary>
        /// Later pickups do not restart the timer. The reset therefore comes fLootPitchResetTimer
        /// seconds after the first raised pitch since the previous reset.
        /// </summary>
        private void TryResetRaisedLootPitch()
        {
            if (!m_bRecentlyRaisedLootPitch)
                return;

            m_fResetPickUpPitchTimer += Time.deltaTime;
            if (m_fResetPickUpPitchTimer > m_dropConstants.fLootPitchResetTimer)
            {
                m_bRecentlyRaisedLootPitch = false;
                m_fResetPickUpPitchTimer = 0;
                m_fPickUpPitch = 1;
            }
        }

        #endregion

        #region New drop methods

        /// <summary>
        /// Rolls each entry of a flat list independently, where the DropTable overload picks one
        /// entry per pool. No pool condition applies, so every kept entry may spawn.
        /// </summary>
        public RuntimeDropDataCollection DetermineDrops(List<DropEntry> _liDropTable, RandomSeedData _randomSeedData, List<int> _liExcludedDrops = null)
        {
            DebugWriter.AddDebugLine($"SEED-DROP-MANAGER: Started determining drops for droptable.");
            if (m_seedData == null)
            {
                m_seedData = RandomSeedManager.Instance.RequestRandomInstance("Drops");
            }

            // A passed seed takes priority. Otherwise the shared "Drops" instance is used, so
            // calls without a seed continue one common random sequence.
            RandomSeedData seed = _randomSeedData != null ? _randomSeedData : m_seedData;

            List<RuntimeDropData> dropData = new List<RuntimeDropData>();
            int dropAmount = 0;

            for (int i = 0; i < _liDropTable.Count; i++)
            {
                // Exclusions are positions in _liDropTable, not drop types.
                if (_liExcludedDrops != null && _liExcludedDrops.Contains(i))
                {
                    continue;
                }
                // Entries without a chance always drop; entries with one take one value from the
                // seed's random instance.
                if (!_liDropTable[i].DropBase.bHasDropChance || bCanDrop(_liDropTable[i].DropBase.fDropChancePercentage, seed))
                {
                    RuntimeDropData newDrop = new RuntimeDropData(_liDropTable[i], true);
                    newDrop.m_iDropAmount = _liDropTable[i].DropBase.iGetDropAmountAndDropObjects(newDrop.m_liDropBases, newDrop.m_liDropObjects, seed);
                    dropAmount += newDrop.m_iDropAmount;
                    dropData.Add(newDrop);
                    DebugWriter.AddDebugLine($"SEED-DROP-MANAGER: Added a drop of type {newDrop.Drop.eDropType} and amount {newDrop.m_iDropAmount} to drop data. Seed used: {seed.iSeed}-{seed.strSeedVisual}");
                }
            }

            // Also null when every kept entry reports an amount of 0, so callers check for null
            // before spawning.
            if (dropAmount == 0)
                return null;

            // A total amount of 4 with an offset of 30 sends the objects out at 30, 120, 210 and
            // 300 degrees. The offset comes from UnityEngine.Random, not from the seed.
            m_fDegreePerPickUp = 360f / dropAmount;
            m_fDegreeOffset = UnityEngine.Random.Range(0, 360);

            DebugWriter.AddDebugLine($"SEED-DROP-MANAGER: Stopped determining drops for droptable.");
            return new RuntimeDropDataCollection(m_fDegreePerPickUp, m_fDegreeOffset, dropData);
        }

        /// <summary>
        /// Picks at most one entry per pool, passing _liExcludedDrops to the picker, then rolls
        /// that entry's chance.
        /// </summary>
        public RuntimeDropDataCollection DetermineDrops(DropTable _dropTable, RandomSeedData _randomSeedData, List<int> _liExcludedDrops = null)
        {
            if(m_seedData == null)
            {
                m_seedData = RandomSeedManager.Instance.RequestRandomInstance("Drops");
            }

            RandomSeedData seed = _randomSeedData != null ? _randomSeedData : m_seedData;

            DebugWriter.AddDebugLine($"SEED-DROP-MANAGER: Started determining drops for droptable. Method parameter seed will be used: {_randomSeedData != null}");

            List<RuntimeDropData> dropData = new List<RuntimeDropData>();
            int dropAmount = 0;
            int randomIndex = 0;

            for (int i = 0; i < _dropTable.liDropPools.Count; i++)
            {
                // randomIndex is passed by reference and shared by all pools in this call.
                var dropEntry = _dropTable.liDropPools[i].liDropEntries.GetRandomElementWithSystemSeed(_liExcludedDrops , ref randomIndex , seed.RandomInstance);

                if(dropEntry == null)
                {
                    continue;
                }

                if (!dropEntry.DropBase.bHasDropChance || bCanDrop(dropEntry.DropBase.fDropChancePercentage, seed))
                {

                    // Checked only after the chance roll. An entry that fails it is still added
                    // with its amount and objects, so it counts toward the angle spacing, but
                    // SpawnDropsWithDropData skips it.
                    bool bCanDropFromPool = _dropTable.liDropPools[i].liDropEntryPoolCondition.bCheckProgressionConditions();

                    RuntimeDropData newDrop = new RuntimeDropData(dropEntry, bCanDropFromPool);
                    newDrop.m_iDropAmount = dropEntry.DropBase.iGetDropAmountAndDropObjects(newDrop.m_liDropBases, newDrop.m_liDropObjects, seed);
                    dropAmount += newDrop.m_iDropAmount;
                    dropData.Add(newDrop);
                    DebugWriter.AddDebugLine($"SEED-DROP-MANAGER: Added a drop of type {newDrop.Drop.eDropType} and drop object amount {newDrop.m_iDropAmount} to drop data. Seed used: {seed.iSeed}-{seed.strSeedVisual}");

                }
            }

            if (dropAmount == 0)
                return null;

            m_fDegreePerPickUp = 360f / dropAmount;
            m_fDegreeOffset = UnityEngine.Random.Range(0, 360);

            DebugWriter.AddDebugLine($"SEED-DROP-MANAGER: Stopped determining drops for droptable.");
            return new RuntimeDropDataCollection(m_fDegreePerPickUp, m_fDegreeOffset, dropData);
        }

        /// <summary>
        /// Drop Manager will spawn drops relative to the predetermined drop data
        /// </summary>
        public void SpawnDrops(RuntimeDropDataCollection _dropDataCollection, Vector3 _v3DropPosition)
        {
            // Copies the stored angles so the spawn spread matches what was determined, even when
            // the data was predetermined earlier.
            m_fDegreePerPickUp = _dropDataCollection.m_fDegreePerPickUp;
            m_fDegreeOffset = _dropDataCollection.m_fDegreeOffset;
            // This is the same list object as the collection's, so the Clear below empties the
            // collection too.
            m_liDropData = _dropDataCollection.m_liDropData;

            SpawnDropsWithDropData(_v3DropPosition);

            if (m_liDropData.Count > 0)
            {
                // Drop Tracker needs to know about drop data to track resources
                UnityEventManager<DropEvent>.Instance.TriggerEvent(new DropDataCreatedEvent(m_liDropData));
                // Leaves m_liDropData empty for the next SpawnSingleDrop.
                m_liDropData.Clear();
            }
        }

        /// <summary>
        /// Determines and spawns drops.
        /// </summary>
        public void DetermineAndSpawnDrops(DropTable _dropTable, Vector3 _v3DropPosition, List<int> _liExcludedDrops = null, RandomSeedData _randomSeedData = null)
        {
            var data = DetermineDrops(_dropTable, _randomSeedData, _liExcludedDrops);

            // Null means nothing was rolled, so no objects, sounds or events follow.
            if (data != null)
            {
                SpawnDrops(data, _v3DropPosition);
            }
        }

        /// <summary>
        /// Determines and spawns drops.
        /// </summary>
        public void DetermineAndSpawnDrops(List<DropEntry> _liDropTable, Vector3 _v3DropPosition , List<int> _liExcludedDrops = null , RandomSeedData _randomSeedData = null)
        {
            var data = DetermineDrops(_liDropTable, _randomSeedData, _liExcludedDrops);

            if(data != null)
            {
                SpawnDrops(data, _v3DropPosition);
            }
        }

        /// <summary>
        /// NextDouble gives a value in [0, 1), scaled here to [0, 100). A chance of 50 drops on
        /// rolls under 50, 100 always drops and 0 never does.
        /// </summary>
        private bool bCanDrop(float _fDropChancePercentage, GameConstants.RandomSeedData _seedData)
        {
            return ((_seedData.RandomInstance.NextDouble() * 100) < _fDropChancePercentage);
        }

        /// <summary>
        /// Drop manager will spawn one drop with given drop data
        /// </summary>
        public void SpawnSingleDrop(DropEntry _drop, Vector3 _v3DropPosition, AudioClipData _overrideDropClip = null)
        {
            // This single drop skips the chance roll and any pool condition, because
            // m_bCanDropFromPool is set to true.
            RuntimeDropData dropData = new RuntimeDropData(_drop, true);

            m_liDropData.Add(dropData);
            int listIndex = m_liDropData.IndexOf(dropData);

            // No seed is passed, so the drop base receives the default null seed.
            m_liDropData[listIndex].m_iDropAmount = _drop.DropBase.iGetDropAmountAndDropObjects(m_liDropData[listIndex].m_liDropBases, m_liDropData[listIndex].m_liDropObjects);

            // Only the start angle is refreshed here; the angle step keeps the value from the last
            // determination or SpawnDrops call.
            m_fDegreeOffset = UnityEngine.Random.Range(0, 360);

            SpawnDropsWithDropData(_v3DropPosition, _overrideDropClip);

            if (m_liDropData.Count > 0)
            {
                UnityEventManager<DropEvent>.Instance.TriggerEvent(new DropDataCreatedEvent(m_liDropData));
                m_liDropData.Clear();
            }
        }

        /// <summary>
        /// Spawns the objects of each allowed entry in order. cirlceWeight counts objects across
        /// all entries, so the angles continue around one circle instead of restarting for each
        /// entry.
        /// </summary>
        private void SpawnDropsWithDropData(Vector3 _v3DropPosition, AudioClipData _overrideDropClip = null)
        {
            int cirlceWeight = 0;

            // All is also true for an empty list, so an empty working list returns here.
            if(m_liDropData.All(x => !x.m_bCanDropFromPool))
            {
                // No objects are spawned
                return;
            }

            for (int i = 0; i < m_liDropData.Count; i++)
            {
                if (m_liDropData[i] == null)
                    continue;

                if (!m_liDropData[i].m_bCanDropFromPool)
                {
                    continue;
                }
                    
                // Objects are read at the same index as the bases, so m_liDropObjects must hold at
                // least as many entries as m_liDropBases.
                for (int j = 0; j < m_liDropData[i].m_liDropBases.Count; j++)
                {
                    // Spawned one unit above the drop point, with no parent.
                    DropObject dropObject = Instantiate(m_liDropData[i].m_liDropObjects[j], _v3DropPosition + Vector3.up, Quaternion.identity, null);
                    m_liDropData[i].m_liSpawnedDropObjects.Add(dropObject);

                    // Places the object in the manager's own scene.
                    SceneManager.MoveGameObjectToScene(dropObject.gameObject, gameObject.scene);

                    // The position difference reduces to Vector3.forward, so the direction is
                    // forward rotated about the up axis by the object's angle on the circle.
                    Vector3 v3Direction = Quaternion.Euler(0, cirlceWeight * m_fDegreePerPickUp + m_fDegreeOffset, 0) *
                        (dropObject.transform.position - (dropObject.transform.position - Vector3.forward));

                    // The drop base is set before OnDropSpawn so that the hook can read it from
                    // the object.
                    dropObject.SetDropBase(m_liDropData[i].m_liDropBases[j]);

                    dropObject.DropBase.OnDropSpawn(dropObject);

                    dropObject.SetPickUpTriggerState(false, false);

                    // VelocityChange applies the random horizontal and vertical speeds directly,
                    // regardless of the rigidbody's mass.
                    dropObject.RigidBody.AddForce(v3Direction * UnityEngine.Random.Range(m_dropConstants.fMinHorizontalForce, m_dropConstants.fMaxHorizontalForce) + Vector3.up * UnityEngine.Random.Range(m_dropConstants.fMinVerticalForce, m_dropConstants.fMaxVerticalForce), ForceMode.VelocityChange);

                    cirlceWeight++;
                }

                // Plays one drop sound per entry, pitched by the number of objects that entry
                // spawned.
                SpawnDropAudioSource(m_liDropData[i].Drop.eDropType, _v3DropPosition, m_liDropData[i].m_liDropBases.Count, _overrideDropClip);
            }
        }

        #endregion

        #region Audio

        /// <summary>
        /// Plays at the current pickup pitch, then raises it by fPitchIncreasePerLoot. The raise is
        /// skipped when the type has pitching disabled or the pitch is no longer below
        /// fLootMaxPitchInPercentage.
        /// </summary>
        public void SpawnLootAudioSource(DropEntry.DropType _eDropType, Vector3 _v3DropPosition)
        {
            // Starts the reset timer in Update, or keeps it running.
            m_bRecentlyRaisedLootPitch = true;
            SetAudioClipData(m_dropConstants.GetLootAudioClip(_eDropType));

            m_audioClipData.m_settings.m_fPitch = m_fPickUpPitch;

            GameplaySFXHelper.Instance.PlayOneShot(m_audioClipData, _v3DropPosition, Quaternion.identity, null, m_dropConstants);

            if (!m_dropConstants.bIsPitchingDisabled(_eDropType) && m_fPickUpPitch < m_dropConstants.fLootMaxPitchInPercentage)
            {
                m_fPickUpPitch += m_dropConstants.fPitchIncreasePerLoot;
            }
        }

        private void SpawnDropAudioSource(DropEntry.DropType _eDropType, Vector3 _v3DropPosition, int _iDropAmount, AudioClipData _overrideDropClipData = null)
        {
            // An override clip replaces the type's default clip, but whether pitching applies
            // still depends on the drop type.
            var audioClipToUse = _overrideDropClipData != null ? _overrideDropClipData : m_dropConstants.GetDropAudioClip(_eDropType);
            SetAudioClipData(audioClipToUse);

            if (!m_dropConstants.bIsPitchingDisabled(_eDropType))
            {
                // Scales from the clip's own pitch, not from the pickup pitch.
                AdjustPitchByDropAmount(audioClipToUse.m_settings.m_fPitch, _iDropAmount, m_dropConstants.fDropMaxPitchInPercentage, m_dropConstants.fDropAmountForMaxPitch);
            }

            GameplaySFXHelper.Instance.PlayOneShot(m_audioClipData, _v3DropPosition, Quaternion.identity, null, m_dropConstants);
        }

        public void SpawnDropSpecificAudioSource(AudioClipData _clipData, Vector3 _v3DropPosition)
        {
            SetAudioClipData(_clipData);
            GameplaySFXHelper.Instance.PlayOneShot(m_audioClipData, _v3DropPosition, Quaternion.identity, null, m_dropConstants);
        }

        /// <summary>
        /// Copies field by field into the shared description, so later pitch writes change only
        /// that copy and leave the passed clip data untouched.
        /// </summary>
        private void SetAudioClipData(AudioClipData _audioClipData)
        {
            m_audioClipData.m_audioClip = _audioClipData.m_audioClip;
            m_audioClipData.m_settings.m_fSpatialBlend = _audioClipData.m_settings.m_fSpatialBlend;
            m_audioClipData.m_settings.m_fPitch = _audioClipData.m_settings.m_fPitch;
            m_audioClipData.m_settings.m_audioMixerGroup = _audioClipData.m_settings.m_audioMixerGroup;
            m_audioClipData.m_settings.m_fVolume = _audioClipData.m_settings.m_fVolume;
        }

        /// <summary>
        /// Mathf.Lerp clamps its factor to [0, 1]. With base pitch 1, max percentage 1.5 and a
        /// threshold of 10, 5 objects give pitch 1.25 and 10 or more give 1.5.
        /// </summary>
        private void AdjustPitchByDropAmount(float _fBasePitch, int _iDropAmount, float _fMaxPitchInPercentage, float _fDropAmountForMaxPitch)
        {
            var maxPitch = _fBasePitch * _fMaxPitchInPercentage;
            m_audioClipData.m_settings.m_fPitch = Mathf.Lerp(_fBasePitch, maxPitch, (float)_iDropAmount / _fDropAmountForMaxPitch);
        }

        #endregion
    }

    [System.Serializable]
    public class RuntimeDropDataCollection
    {
        /// <summary>
        /// Stored with the data so that a later SpawnDrops reproduces the same angular spread.
        /// </summary>
        public float m_fDegreePerPickUp;
        public float m_fDegreeOffset;
        public List<RuntimeDropData> m_liDropData;

        public RuntimeDropDataCollection(float _fDegreePerPickUp, float _fDegreeOffset, List<RuntimeDropData> _liDropData)
        {
            m_fDegreePerPickUp = _fDegreePerPickUp;
            m_fDegreeOffset = _fDegreeOffset;
            m_liDropData = _liDropData;
        }
    }

    [System.Serializable]
    public class RuntimeDropData
    {
        [DebugWatch] private DropEntry m_drop;
        public DropEntry Drop => m_drop;

        /// <summary>
        /// Amount reported by the drop base. It counts toward the angle step even when the entry is
        /// not spawned.
        /// </summary>
        public int m_iDropAmount;
        public List<DropBase> m_liDropBases;
        public List<DropObject> m_liDropObjects;
        /// <summary>
        /// Receives each instantiated object in spawn order.
        /// </summary>
        public List<DropObject> m_liSpawnedDropObjects;

        /// <summary>
        /// False when the pool's progression conditions failed; such entries are kept in the data
        /// but not spawned.
        /// </summary>
        public bool m_bCanDropFromPool;

        public RuntimeDropData(DropEntry _drop, bool _bCanDropFromPool)
        {
            m_drop = _drop;
            m_bCanDropFromPool = _bCanDropFromPool;

            m_liDropBases = new List<DropBase>();
            m_liDropObjects = new List<DropObject>();
            m_liSpawnedDropObjects = new List<DropObject>();
        }
    }
}
