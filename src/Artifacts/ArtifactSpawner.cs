/*
 * Picks a random artifact from a container, choosing only among artifacts whose ability is
 * unlocked and that are not already in a static spawned list. A pick is usually added to that
 * list, so later draws skip it until RemoveSpawnedArtifacts or ClearSpawnedArtifacts releases it.
 * The draw uses the seed data's Random when given, which makes it repeatable for a seed, and
 * UnityEngine.Random otherwise. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using ELLEDEX.Database;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.GameConstants;
using UnityEngine;

namespace ELLEDEX.Artifacts
{
    public class ArtifactSpawner : MonoBehaviour
    {
        public enum ArtifactSpawnerType { Synergy, Wildcard, Default }

        /// <summary>
        /// Serves as the block list: any artifact here is excluded from every later draw, whether
        /// it was picked or added through AddBlockedArtifact.
        /// </summary>
        public static List<IAbilityArtifact> s_liSpawnedArtifacts = new List<IAbilityArtifact>();
        
        /// <summary>
        /// Scratch buffer of container positions for valid artifacts, rewritten on each draw and
        /// holding up to 128 entries.
        /// </summary>
        private static int[] s_iArtifactIndices = new int[128];

        public static void AddBlockedArtifact(IAbilityArtifact _IArtifact)
        {
            s_liSpawnedArtifacts.Add(_IArtifact);
        }

        public static void AddBlockedArtifacts(List<IAbilityArtifact> _liArtifacts)
        {
            for (int i = 0; i < _liArtifacts.Count; i++)
                AddBlockedArtifact(_liArtifacts[i]);
        }

        public static void RemoveSpawnedArtifacts(List<IAbilityArtifact> _liArtifacts)
        {
            for (int i = 0; i < _liArtifacts.Count; i++)
                s_liSpawnedArtifacts.Remove(_liArtifacts[i]);
        }

        public static void ClearSpawnedArtifacts()
        {
            s_liSpawnedArtifacts.Clear();
        }

        /// <summary>
        /// With _bAddToSpawnedArtifacts false, the result is returned but stays available to later
        /// draws.
        /// </summary>
        public static IAbilityArtifact GetArtifactDataFromArtifactContainer(ArtifactContainer _container, RandomSeedData _randomSeedData = null, bool _bAddToSpawnedArtifacts = true)
        {
            WelroRix.Unity.DebugWriter.AddDebugLine($"SEED-ARTIFACT-SPAWNER: Finding artifact with seed {_randomSeedData?.iSeed}/{_randomSeedData?.strSeedVisual}");
            IAbilityArtifact _IArtifact = GetArtifactBySpawnType(_container, _randomSeedData);
            if(_IArtifact != null && _bAddToSpawnedArtifacts) s_liSpawnedArtifacts.Add(_IArtifact);
            WelroRix.Unity.DebugWriter.AddDebugLine($"SEED-ARTIFACT-SPAWNER: Found artifact {_IArtifact} with seed  {_randomSeedData?.iSeed}/{_randomSeedData?.strSeedVisual}");
            return _IArtifact;
        }

        private static IAbilityArtifact GetArtifactBySpawnType(ArtifactContainer _container, RandomSeedData _randomSeedData = null)
        {
            // Holds the last filled buffer index, one less than the count, so -1 means no valid
            // artifact.
            int _iValidIndicesSize = iGetValidIndicesBySpawnType(_container);
            if (_iValidIndicesSize == -1)
                return null;

            // Both calls use an exclusive upper bound, so three valid artifacts (returned value 2)
            // give an index from 0 to 2.
            int _iRandomValidIndexIndex = _randomSeedData != null ? _randomSeedData.RandomInstance.Next(0, _iValidIndicesSize + 1) : UnityEngine.Random.Range(0, _iValidIndicesSize + 1);
            return _container.arArtifacts[s_iArtifactIndices[_iRandomValidIndexIndex]];
        }

        private static int iGetValidIndicesBySpawnType(ArtifactContainer _container)
        {
            int _iValidIndicesIndex = -1;
            // Valid positions are stored in container order, for example {0, 2, 5} when only those
            // artifacts qualify.
            for (int i = 0; i < _container.arArtifacts.Length; i++)
            {
                if (bSpawnerTypeConditionsMet(_container.arArtifacts[i].IModifyAbility, _container.arArtifacts[i]))
                {
                    _iValidIndicesIndex++;
                    s_iArtifactIndices[_iValidIndicesIndex] = i;
                }
            }
            return _iValidIndicesIndex;
        }

        private static bool bSpawnerTypeConditionsMet(IAbilityGetter _IAbility, IAbilityArtifact _IArtifact)
        => PlayerEntityController.bIsAbilityUnlocked(_IAbility) && !bIsArtifactBlocked(_IArtifact);
        private static bool bIsArtifactBlocked(IAbilityArtifact _IArtifact) => s_liSpawnedArtifacts.Contains(_IArtifact);
    }
}
