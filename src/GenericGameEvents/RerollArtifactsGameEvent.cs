/*
 * Swaps every artifact a player holds for the same number of random artifact drops. The serialized
 * containers are merged into one temporary ArtifactContainer that serves as the pool. For each
 * player, the held artifacts are despawned and removed, their count is recorded, and that many
 * artifact drop entries are spawned at the player's visual center using the seed stored by
 * Initialize. Player 0 is always processed; player 1 is processed only when co-op is active.
 */
using WelroRix.Unity;
using ELLEDEX.Artifacts;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants;
using static ELLEDEX.PlayerProgression.PlayerResources;
using ELLEDEX.Shop;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.GenericGameEvents
{
    public class RerollArtifactsGameEvent : GenericGameEventBase
    {
        #region Variables

        [SerializeField] private ArtifactContainer[] m_artifactsContainer = null;

        /// <summary>
        /// Seed handed over by Initialize and passed directly to the DropManager for the
        /// replacement drops; it stays null if Initialize was never called.
        /// </summary>
        private RandomSeedData m_seedData = null;
        #endregion Variables

        #region Methods
        public override void Initialize(GameObject _goEventOwner, RandomSeedData _seedData)
        {
            m_seedData = _seedData;
        }

        public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
        {
            ArtifactContainer artifactContainer = ConcatArtifactContainer();

            // Remove all active player artifacts and spawn their dropped counterparts
            DebugHelper.Log("The player has rerolled his artifacts.", LogPrefix.Gameplay, null);

            // Player 0
            Entity p0Entity = EntityManager.Instance.liActivePlayerEntities[0];
            int p0_iCount = RemovePlayerHeldArtifacts(0);
            AddPlayerArtifacts(p0Entity.tVisualCenterAnchor.position, p0_iCount, artifactContainer);
            
            // In single-player, activation ends here after player 0 has been processed.
            if (!GameState.GameStateManager.bPlayingCoop)
            {
                return;
            }

            // Player 1
            Entity p1Entity = EntityManager.Instance.liActivePlayerEntities[1];
            int p1_iCount = RemovePlayerHeldArtifacts(1);
            AddPlayerArtifacts(p1Entity.tVisualCenterAnchor.position, p1_iCount, artifactContainer);

            // Destroys the runtime ScriptableObject that ConcatArtifactContainer created for this
            // reroll.
            GameObject.Destroy(artifactContainer);
        }

        /// <summary>
        /// Flattens all serialized containers into one new runtime instance without removing
        /// duplicates. For example, containers holding 3 and 2 artifacts give a pool of 5.
        /// </summary>
        private ArtifactContainer ConcatArtifactContainer()
        {
            ArtifactContainer artifactContainer = ScriptableObject.CreateInstance<ArtifactContainer>();

            List<IAbilityArtifact> liArtifactList = new List<IAbilityArtifact>();
            foreach (ArtifactContainer container in m_artifactsContainer)
            {
                foreach(IAbilityArtifact artifact in container.arArtifacts)
                {
                    liArtifactList.Add(artifact);
                }
            }

            artifactContainer.SetAvailableArtifacts(liArtifactList.ToArray());

            return artifactContainer;
        }

        /// <summary>
        /// Returns how many artifacts the player held so the replacement count matches. A player
        /// holding none returns 0, and no drop entries are built for them.
        /// </summary>
        private int RemovePlayerHeldArtifacts(int _iPlayerID)
        {
            PlayerArtifactData pd = EntityManager.Instance.liActivePlayerEntities[_iPlayerID].PlayerEntityController.PlayerArtifactData;
            int iCount = pd.m_liActiveArtifacts.Count; // store list count here, because it will be cleared in a few steps.

            // save list, it will be cleared in the next step.
            List<IAbilityArtifact> liCopiedList = new List<IAbilityArtifact>(pd.m_liActiveArtifacts);

            // Despawn artifacts in the real world.
            ArtifactSpawner.RemoveSpawnedArtifacts(pd.m_liActiveArtifacts);

            // Remove artifacts from the player's list(s)
            pd.RemoveArtifacts(liCopiedList, _iPlayerID, ArtifactChangeSource.Reroll);

            return iCount;
        }

        /// <summary>
        /// Builds one artifact DropEntry per removed artifact, each drawing from the merged pool,
        /// and hands them all to the DropManager in one call with the stored seed. For example, a
        /// count of 4 produces four entries for the given position.
        /// </summary>
        private void AddPlayerArtifacts(Vector3 _v3DropPosition, int _iCount, ArtifactContainer _artifactContainer)
        {
            List<DropEntry> liCurrencyArtifactDropEntries = new List<DropEntry>();

            for (int i = 0; i < _iCount; i++)
            {
                DropEntry currencyArtifactDropEntry = new DropEntry(
                        new ArtifactDrop(_artifactContainer),
                        DropEntry.DropType.Artifact);
                liCurrencyArtifactDropEntries.Add(currencyArtifactDropEntry);
            }

            DropManager.Instance.DetermineAndSpawnDrops(liCurrencyArtifactDropEntries, _v3DropPosition, _randomSeedData: m_seedData);
        }
        #endregion Methods
    }
}
