using System;
using System.Collections.Generic;
using System.IO;
using ELLEDEX.Encounter;
using ELLEDEX.Entities;
using ELLEDEX.Entities.AchievementListener;
using ELLEDEX.Entities.Props;
using ELLEDEX.Entities.Tasks;
using ELLEDEX.EntityAbilities;
using ELLEDEX.EntityAbilities.Spells;
using ELLEDEX.EntityStatSystem;
using ELLEDEX.GameState;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.LoadingScreenSystem;
using ELLEDEX.PlayerProgression;
using ELLEDEX.SaveLoad;
using ELLEDEX.SceneManagement;
using ELLEDEX.Shop;
using ELLEDEX.Startup;
using ELLEDEX.StatTrackingSystem;
using ELLEDEX.World.Story;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using WelroRix.Unity.EventManager;
using Xunit;
using GameState = ELLEDEX.GameState.GameStateManager.GameState;

namespace Game.Tests
{
    /// <summary>
    /// Game state, saving, scenes, loading screen, story and stats as the game's own listeners,
    /// game events and initializers use them.
    /// </summary>
    public class GameStateTests : GameTestBase
    {
        [Fact]
        public void MilestoneUnlockedByAchievementListenerIsReadBackAfterRestart()
        {
            ProgressionMilestoneBase_SO milestone = Milestone("gst-apparel-master");
            // The listener unlocks the milestone only once both of these pieces are unlocked.
            ProgressionSaveData.SetNonDefaultCustomizationPieces(new[] { "gst-hat", "gst-cape" });
            AddConfigured<AchievementListenerPursuitApparelMaster>(new GameObject("Listener"), _listener => SetField(_listener, "m_pursuitApparelMasterMilestone", milestone));
            // One step lets the listener start before pieces are unlocked.
            EngineLoop.Step();

            ProgressionSaveData.UnlockCustomizationPiece("gst-hat");
            Assert.False(milestone.bIsUnlocked());
            ProgressionSaveData.UnlockCustomizationPiece("gst-cape");
            Assert.True(milestone.bIsUnlocked());

            // Restart: every object and the loaded save are dropped, the initializers read the file.
            EngineLoop.Reset();
            // Only the progression initializers are rebuilt here. They read the file saved before
            // the reset.
            PlayerSpellData defaultSpells = ScriptableObject.CreateInstance<PlayerSpellData>();
            defaultSpells.m_arPresets = new[] { Preset("gst-bolt", null, "gst-ward", null), Preset("gst-bolt", null, null, null) };
            GameObject goProgression = new GameObject("Progression");
            AddConfigured<EntityProgressionInitializer>(goProgression, _initializer => SetField(_initializer, "m_playerDefaultSpells", defaultSpells));
            goProgression.AddComponent<PlayerProgressionInitializer>();
            EngineLoop.Step();

            Assert.True(File.Exists(Path.Combine(m_strSaveFolder, SaveLoadManager.c_strSaveFileName)));
            Assert.True(milestone.bIsUnlocked());
            Assert.True(ProgressionSaveData.bHasUnlockedCustomizationPiece("gst-cape"));
            // The unlocked spells come from the default preset keys with nulls and repeats
            // dropped. "gst-bolt" appears twice but is listed once.
            Assert.Equal(new[] { "gst-bolt", "gst-ward" }, ProgressionSaveData.s_liUnlockedSpells);
            // The milestone has no unlockables, so no stat mod comes back from the save.
            Assert.Equal(0, EntityProgressionInitializer.PlayerStatMods.ActiveStatModifications.Count);
        }

        /// <summary>
        /// The loadout is loaded, checked and saved by the calls the player controller makes.
        /// </summary>
        [Fact]
        public void PlayerSpellLoadoutLoadsFromDefaultsAndIsReadBackAfterRestart()
        {
            SpellAbility bolt = Spell("gst-loadout-bolt");
            SpellAbility ward = Spell("gst-loadout-ward");
            SpellAbility nova = Spell("gst-loadout-nova");
            PlayerSpellData defaults = ScriptableObject.CreateInstance<PlayerSpellData>();
            defaults.m_arPresets = new[] { Preset("gst-loadout-bolt", "gst-loadout-ward", null, null), Preset(null, null, null, null) };

            // New game: nothing saved, the keys of the default asset give the spells.
            PlayerSpellData spellData = SaveLoadManager.Instance.LoadProgressionDataSOWithKey("PlayerSpellData", defaults);
            // The fail-safe resolves keys against this list. Nova, which is in no default key,
            // ends up in Slot3.
            spellData.OnAfterLoadedFailSafe(new List<IAbilityGetter> { bolt, ward, nova });
            Assert.Same(bolt, spellData.m_playerSpellPreset.GetSpell(0));
            Assert.Same(nova, spellData.m_playerSpellPreset.GetSpell(SpellSelectionPreset.SpellSlot.Slot3));
            // The defaults asset's own preset stays unresolved, so loading does not write spells
            // back into it.
            Assert.Null(defaults.m_arPresets[0].GetSpell(0));

            // Extra spell 0 is nova. Its ignore flag and the active preset index must survive the
            // save.
            spellData.m_extraSpellList[0].m_bIsIgnored = true;
            spellData.m_iActiveSpellPreset = 1;
            SaveLoadManager.Instance.SaveProgressionData("PlayerSpellData", spellData);

            EngineLoop.Reset();
            PlayerSpellData loaded = SaveLoadManager.Instance.LoadProgressionDataSOWithKey("PlayerSpellData", defaults);

            Assert.Equal(1, loaded.m_iActiveSpellPreset);
            // The current preset follows the saved index, not preset 0.
            Assert.Same(loaded.m_arPresets[1], loaded.m_playerSpellPreset);
            Assert.Same(ward, loaded.m_arPresets[0].GetSpell(1));
            Assert.Same(nova, loaded.m_extraSpellList[0].m_spell);
            Assert.True(loaded.m_extraSpellList[0].m_bIsIgnored);
            // The only extra spell is ignored, so nothing is left unignored.
            Assert.Empty(loaded.m_unignoredExtraSpellList);
        }

        [Fact]
        public void UnreadableSaveFileStartsWithoutProgressionAndIsWrittenAnew()
        {
            ProgressionMilestoneBase_SO milestone = Milestone("gst-after-broken-save");
            EngineLoop.Reset();
            // The file holds JSON that cannot be parsed.
            File.WriteAllText(Path.Combine(m_strSaveFolder, SaveLoadManager.c_strSaveFileName), "{ \"UnlockedSpells\": [ broken");

            // A file that cannot be read gives an empty progression instead of an exception.
            ProgressionSaveData.LoadFromStorage();
            Assert.Empty(ProgressionSaveData.s_liUnlockedSpells);
            Assert.True(milestone.bUnlock());

            // The unlock above rewrote the file, so this load reads it back.
            EngineLoop.Reset();
            ProgressionSaveData.LoadFromStorage();
            Assert.True(milestone.bIsUnlocked());
        }

        /// <summary>
        /// Two secrets in one level unlock the milestone; the count starts again with each level.
        /// </summary>
        [Fact]
        public void SecretsSolvedListenerStartsCountingAgainWhenTheLevelStarts()
        {
            ProgressionMilestoneBase_SO milestone = Milestone("gst-secrets-solved");
            AddConfigured<AchievementListenerSecretsSolved>(new GameObject("Listener"), _listener => SetField(_listener, "m_secretsSolvedMilestone", milestone));
            Encounter secret = AddInactive<Encounter>("Secret");
            SetField(secret, "m_eEncounterType", Encounter.EncounterType.Secret);
            EngineLoop.Step();
            // This raises the completed event for the secret encounter with true.
            void SolveSecret() => UnityEventManager<EncounterEvent>.Instance.TriggerEvent(new EncounterCompletedEvent(secret, true));

            SolveSecret();
            GameStateManager.SetGameState(GameState.Dungeon);
            SolveSecret();
            // A new level starts here. Solves counted before it do not carry over, so one more
            // solve is still short of two.
            GameStateManager.SetGameState(GameState.StartLevel);
            GameStateManager.SetGameState(GameState.Dungeon);
            SolveSecret();
            Assert.False(milestone.bIsUnlocked());

            SolveSecret();
            Assert.True(milestone.bIsUnlocked());
        }

        [Fact]
        public void ModifyGameplayStatGameEventCountsIntoRunAndSavedTotals()
        {
            GameplayStat_SO stat = ScriptableObject.CreateInstance<GameplayStat_SO>();
            stat.strGuid = "gst-chests-opened";
            ModifyGameplayStatGameEvent gameEvent = new ModifyGameplayStatGameEvent();
            SetField(gameEvent, "m_statSO", stat);
            SetField(gameEvent, "m_iModifyBy", 2);
            new GameObject("Stats").AddComponent<StatTracker>();

            gameEvent.OnActivation(null);
            gameEvent.OnActivation(null);
            Assert.Equal(4, StatTracker.Instance.RuntimeStats.iGetStat(stat));

            // After this stop, the activation below is not counted. That is why the saved total is
            // 4, not 6.
            StatTracker.Instance.StopTracking(true, true);
            gameEvent.OnActivation(null);

            EngineLoop.Reset();
            new GameObject("Stats").AddComponent<StatTracker>();
            // The total comes back from the save, while the run count of a new tracker starts at
            // zero.
            Assert.Equal(4, StatTracker.Instance.TotalStats.iGetStat(stat));
            Assert.Equal(0, StatTracker.Instance.RuntimeStats.iGetStat(stat));
        }

        /// <summary>
        /// In the dungeon a micro prop stays off while its room loads, comes on once the room is
        /// loaded and goes off before the room is unloaded.
        /// </summary>
        [Fact]
        public void MicroPropFollowsItsRoomSceneThroughLoadAndUnload()
        {
            const string c_strRoom = "GameStateTests_Room";
            MicroProp prop = null;
            bool bActiveWhileLoading = true;
            // The prop is created while the room loads, and its state is read at that moment.
            SceneManager.RegisterScene(c_strRoom, _scene =>
            {
                prop = new GameObject("Prop").AddComponent<MicroProp>();
                bActiveWhileLoading = prop.gameObject.activeSelf;
            });
            // The micro prop only follows its room in the dungeon state.
            GameStateManager.SetGameState(GameState.Dungeon);
            bool bLoaded = false;
            bool bUnloaded = false;

            UnitySceneManager.LoadScene(c_strRoom, () => bLoaded = true);
            // The flag is set at once, before any frame runs.
            Assert.True(UnitySceneManager.bIsLoadingOrUnloading);
            EngineLoop.RunFrames(10);

            Assert.True(bLoaded);
            Assert.False(bActiveWhileLoading);
            Assert.True(prop.gameObject.activeSelf);
            Assert.False(UnitySceneManager.bIsLoadingOrUnloading);

            UnitySceneManager.UnloadScene(c_strRoom, () => bUnloaded = true);
            // One frame after the unload request the prop is already off, before the unload
            // completes.
            EngineLoop.Step();
            Assert.False(prop.gameObject.activeSelf);
            EngineLoop.RunFrames(10);

            Assert.True(bUnloaded);
            // Unity's == is needed here, because a destroyed object is not a null reference and
            // Assert.Null would fail.
            Assert.True(prop == null);
            Assert.False(SceneManager.GetSceneByName(c_strRoom).isLoaded);
        }

        /// <summary>
        /// The screen covers (0.5 s), the fade-in events run, the screen is held for the black
        /// screen time when the event waits, then it uncovers (0.5 s) and the fade-out events run.
        /// </summary>
        [Theory]
        [InlineData(false, 0f)]
        [InlineData(true, 1f)]
        public void ScreenTransitionGameEventRunsItsEventsAsTheScreenFades(bool _bWaitToFadeOut, float _fBlackScreenDuration)
        {
            List<string> liEvents = new List<string>();
            ScreenTransitionGameEvent transition = new ScreenTransitionGameEvent();
            SetField(transition, "m_eTransitionType", TransitionType.Medium);
            SetField(transition, "m_bWaitToFadeOut", _bWaitToFadeOut);
            SetField(transition, "m_fBlackScreenDuration", _fBlackScreenDuration);
            SetField(transition, "m_arEventsOnTransitionFadeIn", new GenericGameEventBase[] { new RecordingGameEvent(liEvents, "in") });
            // The null entry must be skipped without stopping the event after it.
            SetField(transition, "m_arEventsOnTransitionFadeOut", new GenericGameEventBase[] { null, new RecordingGameEvent(liEvents, "out") });
            // A medium transition takes 0.5 s in and 0.5 s out. With 1 s black the checks fall at
            // 0.4, 0.6, 1.9 and 2.1 s.
            float fFadedOutTime = 1f + _fBlackScreenDuration;

            transition.OnActivation(new GameObject("Interactor"));
            Assert.True(LoadingScreen.bLoadingScreenVisible);
            Assert.True(LoadingScreen.bBlackScreenTransition);
            RunSeconds(0.4f);
            Assert.Empty(liEvents);

            RunSeconds(0.2f);
            Assert.Equal(new[] { "in" }, liEvents);
            RunSeconds(fFadedOutTime - 0.7f);
            Assert.True(LoadingScreen.bLoadingScreenVisible);

            RunSeconds(0.2f);
            Assert.Equal(new[] { "in", "out" }, liEvents);
            Assert.False(LoadingScreen.bLoadingScreenVisible);
        }

        [Fact]
        public void ForcedStorySequenceRunsItsObjectivesInTurnAndEndsInItsStoryState()
        {
            StoryObjective_SO first = Objective("gst-story-first");
            StoryObjective_SO second = Objective("gst-story-second");
            StorySequence_SO sequence = ScriptableObject.CreateInstance<StorySequence_SO>();
            sequence.liObjectives.Add(first);
            sequence.liObjectives.Add(second);
            SetField(sequence, "m_eStoryStateOnFinished", StoryStateHandler.StoryState.Cutscene_Progress_01To02);
            ForceStorySequenceGameEvent forceSequence = new ForceStorySequenceGameEvent();
            SetField(forceSequence, "m_storySequenceSO", sequence);

            Entity target = AddInactive<Entity>("Target");
            StoryObjectiveCondition secondActive = new StoryObjectiveCondition();
            SetField(secondActive, "m_eTCompareValue", second);
            HasActiveStorySequenceCondition inSequence = new HasActiveStorySequenceCondition();
            int iSecondChanges = 0;
            // The callback counts state changes of this condition only. The other condition needs
            // no callback.
            secondActive.bInitializeConditionEventBased(target, target, () => iSecondChanges++);
            inSequence.bInitializeConditionEventBased(target, target, null);

            forceSequence.OnActivation(null);
            Assert.True(inSequence.bGetConditionMetState(target));
            Assert.True(StoryStateHandler.bIsStoryObjectiveActive(first));
            Assert.False(secondActive.bGetConditionMetState(target));

            StoryStateHandler.FinishStoryObjective(first);
            Assert.True(secondActive.bGetConditionMetState(target));
            // Only one change so far: starting the first objective did not touch the second.
            Assert.Equal(1, iSecondChanges);

            StoryStateHandler.FinishStoryObjective(second);
            Assert.False(secondActive.bGetConditionMetState(target));
            Assert.False(inSequence.bGetConditionMetState(target));
            Assert.Equal(StoryStateHandler.StoryState.Cutscene_Progress_01To02, StoryStateHandler.ActiveStoryState.eStoryState);
            // Both conditions hang on the static story events and must be taken off them.
            secondActive.Dispose();
            inSequence.Dispose();
        }

        /// <summary>
        /// A stat upgrade bought in the shop raises player 0's maximum health by its amount; the
        /// save applies it again to the player of a new start.
        /// </summary>
        [Fact]
        public void BoughtStatUpgradeRaisesHealthAndIsAppliedAgainAfterRestart()
        {
            Entity player = StartWorld();
            HeadlessWorld.CreateShopManager();
            // 50 of the resource covers the price of 30.
            HeadlessWorld.CreateModifyResourceEvent(50).OnActivation(player.gameObject);
            EntityStatMod_SO vigour = HeadlessWorld.CreateAsset<EntityStatMod_SO>("Vigour");
            vigour.strGuid = "gst-vigour";
            vigour.StatModificationList.Add(new EntityStatModification("Vigour", EntityStatModification.StatModificationType.Health, 20f, false));
            Addressables.RegisterAsset(vigour.strGuid, vigour);
            // The keeper stands 1 unit from the player, so after 3 frames Interact opens its shop.
            HeadlessWorld.CreateShopKeeper(HeadlessWorld.CreateShopAssortment("Shop", HeadlessWorld.CreateShopItemEntry(vigour, 30)), new Vector3(0f, 0f, -1f));
            EngineLoop.RunFrames(3);
            Press("Interact");
            ShopCategory category = ShopManager.Instance.CurrentAssortmentInstance.liShopCategories[0];

            Assert.True(HeadlessWorld.bBuyShopItem(category, category.liShopItems[0], player));
            // The base 100 plus 20 from Vigour.
            Assert.Equal(120f, player.DataSheetInstance.fMaxHealth);

            EngineLoop.Reset();
            // The new player has 120, not 140, so the save applies the upgrade once.
            Assert.Equal(120f, StartWorld().DataSheetInstance.fMaxHealth);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// A started defeat task restricted to the player counts the enemies the player's damage
        /// defeats, not one another enemy defeats, and completes at its count.
        /// </summary>
        [Fact]
        public void DefeatTaskCountsOnlyKillsByThePlayerAndCompletesAtItsCount()
        {
            Entity player = StartWorld(out SingleEntitySpawner enemySpawner);
            Entity enemy = enemySpawner.SpawnedEntity;
            DefeatEntityTask_SO task = ScriptableObject.CreateInstance<DefeatEntityTask_SO>();
            SetField(task, "m_eDefeatRestriction", DefeatEntityTask_SO.DefeatRestriction.CausedByPlayer);
            SetField(task, "m_iRequiredAmount", 2);
            int iCompleted = 0;
            task.OnTaskCompleted += _task => iCompleted++;
            task.StartTask();
            EntityDataSheet prey = HeadlessWorld.CreateDataSheet("Prey", EntityDataEnums.Affiliation.Enemy, 10f, true);
            Entity[] arPrey = { Spawn(prey, new Vector3(3f, 0f, 0f)).SpawnedEntity, Spawn(prey, new Vector3(-3f, 0f, 0f)).SpawnedEntity, Spawn(prey, new Vector3(0f, 0f, -3f)).SpawnedEntity };

            // This prey falls to the enemy's strike and must not count.
            arPrey[0].TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("EnemyStrike", 10f), enemy, enemy);
            arPrey[1].TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 10f), player, player);
            EngineLoop.RunFrames(3);
            // Two prey are down, but only the player's kill counts.
            Assert.Equal((1, 0), (task.iCurrentAmount, iCompleted));

            arPrey[2].TryApplyEffectGroup(HeadlessWorld.CreateDamageEffectGroup("Strike", 10f), player, player);
            EngineLoop.RunFrames(3);
            Assert.Equal((2, 1), (task.iCurrentAmount, iCompleted));
            // The task stops once it completes.
            Assert.False(task.bRunning);
        }

        /// <summary>
        /// The run data a floor switch saves (player health copied, marked a successive floor) is
        /// loaded back in a new start and sets the new player's health.
        /// </summary>
        [Fact]
        public void RunSaveDataSetsSavedHealthOnThePlayerOfANewStart()
        {
            Entity player = StartWorld();
            // 100 minus 35 leaves 65, the health the run data copies.
            player.ModifyHealth(-35f);
            DungeonRunSaveData runData = new DungeonRunSaveData();
            // The floor must be marked successive before the copies are taken.
            runData.SetSuccessiveFloor(true);
            runData.CreateDataCopies();
            SaveLoadManager.Instance.SaveProgressionToStorage();
            runData.Dispose();

            EngineLoop.Reset();
            Entity newPlayer = StartWorld();
            // The new player starts at full health until the run data is loaded.
            Assert.Equal(100f, newPlayer.DataSheetInstance.fHealth);
            bool bLoaded = false;
            SaveLoadManager.Instance.LoadProgressionDataWithKey<DungeonRunSaveData>("DungeonRunSaveData", null).OnDungeonRunSaveDataLoaded(() => bLoaded = true);

            Assert.True(bLoaded);
            Assert.Equal(65f, newPlayer.DataSheetInstance.fHealth);
            Assert.Empty(m_liLoggedExceptions);
        }

        private static void RunSeconds(float _fSeconds)
        {
            // This assumes 60 frames per second, for example 0.4 s gives 24 frames. Rounding keeps
            // fractional frames out.
            EngineLoop.RunFrames(Mathf.RoundToInt(_fSeconds * 60f));
        }

        private static ProgressionMilestoneBase_SO Milestone(string _strGuid)
        {
            ProgressionMilestoneBase_SO milestone = ScriptableObject.CreateInstance<ProgressionMilestoneBase_SO>();
            milestone.strGuid = _strGuid;
            return milestone;
        }

        private static StoryObjective_SO Objective(string _strGuid)
        {
            StoryObjective_SO objective = ScriptableObject.CreateInstance<StoryObjective_SO>();
            objective.strGuid = _strGuid + "-" + Guid.NewGuid().ToString("N");
            return objective;
        }

        /// <summary>
        /// A spell asset loadable by its guid, as the saved loadout finds it.
        /// </summary>
        private static SpellAbility Spell(string _strGuid)
        {
            SpellAbility spell = ScriptableObject.CreateInstance<SpellAbility>();
            spell.strGuid = _strGuid;
            Addressables.RegisterAsset(_strGuid, spell);
            return spell;
        }

        private static SpellSelectionPreset Preset(params string[] _arSpellKeys)
        {
            SpellSelectionPreset preset = new SpellSelectionPreset();
            SetField(preset, "m_arSpellKeys", _arSpellKeys);
            return preset;
        }

        private class RecordingGameEvent : GenericGameEventBase
        {
            private readonly List<string> m_liRecord;
            private readonly string m_strName;

            public RecordingGameEvent(List<string> _liRecord, string _strName)
            {
                m_liRecord = _liRecord;
                m_strName = _strName;
            }

            public override void OnActivation(GameObject _goInteractor, GameObject _goEventOwner = null)
            {
                // Each nested event must be given the interactor of the transition.
                Assert.NotNull(_goInteractor);
                m_liRecord.Add(m_strName);
            }
        }
    }
}
