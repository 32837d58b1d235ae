/*
 * Exercises input rule sets, pooled drop audio, shop localisation and dominant-leg animation
 * resets. Each test builds the components it needs on new GameObjects and sets their private
 * fields with SetField before activating game events. The input tests share one pattern: call
 * AddInputManagers, push the Gameplay rule set at priority 0, then ask bPressReaches whether a
 * press by player 0 gets through. Timed checks advance the game with EngineLoop.RunFrames, and
 * each frame count sits on one side of the duration under test.
 */
using System;
using System.Linq;
using System.Reflection;
using ELLEDEX.Audio;
using ELLEDEX.DropFramework;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Animation;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.GameConstants.Audio;
using ELLEDEX.GenericGameEvents;
using ELLEDEX.InputUtils;
using ELLEDEX.Loca;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization;
using Xunit;

namespace Game.Tests
{
    public class AudioInputTests : GameTestBase
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so both actions are defined
        /// again before each case.
        /// </summary>
        public AudioInputTests()
        {
            // One action of the gameplay maps and one of the cutscene maps.
            ReInput.DefineAction(7, "Interact", "Gameplay");
            ReInput.DefineAction(8, "SkipCutscene", "Cutscene");
        }

        #region Input rule sets
        [Fact]
        public void CutsceneBlocksPlayerInputUntilEachStartIsStopped()
        {
            AddInputManagers();
            ActivateRuleSetEvent(ControllerMapRuleSet.Gameplay, 0, false);
            // With only Gameplay pushed, Interact must reach, which gives the later asserts a
            // baseline to compare against.
            Assert.True(bPressReaches("Interact"));

            // Two starts are counted separately. After one stop, Interact is still blocked; it
            // gets through again only after the second stop.
            new StartCutsceneGameEvent().OnActivation(null);
            new StartCutsceneGameEvent().OnActivation(null);
            Assert.False(bPressReaches("Interact"));

            new StopCutsceneGameEvent().OnActivation(null);
            Assert.False(bPressReaches("Interact"));

            new StopCutsceneGameEvent().OnActivation(null);
            Assert.True(bPressReaches("Interact"));
        }

        /// <summary>
        /// The rows trace priorities over Gameplay at 0. Cutscene at 30 lets only SkipCutscene
        /// through. AllInputsDisabled at 60 blocks both actions. Cutscene at -1 ranks below
        /// Gameplay, so Interact still reaches and SkipCutscene does not.
        /// </summary>
        [Theory]
        [InlineData(ControllerMapRuleSet.Cutscene, 30, false, true)]
        [InlineData(ControllerMapRuleSet.AllInputsDisabled, 60, false, false)]
        [InlineData(ControllerMapRuleSet.Cutscene, -1, true, false)]
        public void RuleSetPushedOverGameplayDecidesWhichInputsReachUntilPopped(ControllerMapRuleSet _eRuleSet, int _iPriority, bool _bInteractReaches, bool _bSkipReaches)
        {
            AddInputManagers();
            ActivateRuleSetEvent(ControllerMapRuleSet.Gameplay, 0, false);

            ActivateRuleSetEvent(_eRuleSet, _iPriority, false);
            Assert.Equal(_bInteractReaches, bPressReaches("Interact"));
            Assert.Equal(_bSkipReaches, bPressReaches("SkipCutscene"));

            // The pop is sent with priority 0, whatever priority was pushed. The asserts expect
            // Gameplay alone to be back in every row.
            ActivateRuleSetEvent(_eRuleSet, 0, true);
            Assert.True(bPressReaches("Interact"));
            Assert.False(bPressReaches("SkipCutscene"));
        }

        [Fact]
        public void TimedInputBlockLiftsAfterItsDuration()
        {
            AddInputManagers();
            ActivateRuleSetEvent(ControllerMapRuleSet.Gameplay, 0, false);
            BlockInputsGameEvent block = new BlockInputsGameEvent();
            // With a duration of 1, the block must still hold after 50 frames and be gone after
            // 60.
            SetField(block, "m_fDuration", 1f);

            // The block is activated with a real interactor object rather than null.
            block.OnActivation(new GameObject("Interactor"));
            Assert.False(bPressReaches("Interact"));
            EngineLoop.RunFrames(50);
            Assert.False(bPressReaches("Interact"));

            EngineLoop.RunFrames(10);
            Assert.True(bPressReaches("Interact"));
        }

        [Fact]
        public void TimedInputBlockActivatedAgainLiftsAfterItsDuration()
        {
            AddInputManagers();
            ActivateRuleSetEvent(ControllerMapRuleSet.Gameplay, 0, false);
            BlockInputsGameEvent block = new BlockInputsGameEvent();
            SetField(block, "m_fDuration", 1f);
            GameObject goInteractor = new GameObject("Interactor");

            block.OnActivation(goInteractor);
            // Activating again at frame 30 restarts the duration. At frame 80, the first
            // activation's second has passed, yet the input must still be blocked. It lifts only
            // about 60 frames after the second activation.
            EngineLoop.RunFrames(30);
            block.OnActivation(goInteractor);
            EngineLoop.RunFrames(50);
            Assert.False(bPressReaches("Interact"));

            EngineLoop.RunFrames(10);
            Assert.True(bPressReaches("Interact"));
        }

        /// <summary>
        /// Input tests need both managers before any rule-set event is activated.
        /// </summary>
        private static void AddInputManagers()
        {
            new GameObject("Input").AddComponent<RewiredControllerManager>();
            // OrderedAwake is called directly, with null, so the possession manager is set up
            // before the first rule set is pushed.
            new GameObject("Possession").AddComponent<EntityPossessionManager>().OrderedAwake(null);
        }

        private static void ActivateRuleSetEvent(ControllerMapRuleSet _eRuleSet, int _iPriority, bool _bPop)
        {
            ControllerMapRuleSetGameEvent gameEvent = new ControllerMapRuleSetGameEvent();
            // The mode enum is reached through the field's FieldType and parsed from the names
            // Push or Pop, so the test needs no direct reference to that enum type.
            FieldInfo modeField = typeof(ControllerMapRuleSetGameEvent).GetField("m_eMode", BindingFlags.Instance | BindingFlags.NonPublic);
            SetField(gameEvent, "m_eMode", Enum.Parse(modeField.FieldType, _bPop ? "Pop" : "Push"));
            SetField(gameEvent, "m_eRuleSet", _eRuleSet);
            SetField(gameEvent, "m_iPriority", _iPriority);
            gameEvent.OnActivation(null);
        }

        /// <summary>
        /// Presses and releases the action of player 0 and tells whether the press reached a
        /// delegate registered as the game's input consumers register theirs.
        /// </summary>
        private static bool bPressReaches(string _strAction)
        {
            Player player = ReInput.players.GetPlayer(0);
            bool bReached = false;
            // The |= keeps bReached true once any delivered event was a button-down.
            // InputActionEventType.All also delivers other event types, and GetButtonDown filters
            // them out.
            Action<InputActionEventData> onInput = _data => bReached |= _data.GetButtonDown();
            player.AddInputEventDelegate(onInput, UpdateLoopType.Update, InputActionEventType.All, _strAction);
            Press(_strAction);
            // Removing the delegate right after the press keeps a later check from counting this
            // press.
            player.RemoveInputEventDelegate(onInput);
            return bReached;
        }
        #endregion

        #region Audio
        [Fact]
        public void DropSoundPlaysOnPooledSourceWithClipSettingsAndReturnsWhenDone()
        {
            AutoRecycleAudioSource prefab = new GameObject("AudioSourcePrefab").AddComponent<AutoRecycleAudioSource>();
            // The prefab is inactive, so FindObjectsOfType below skips it and finds only the
            // spawned source.
            prefab.gameObject.SetActive(false);
            AbilityAudioConstants audioConstants = ScriptableObject.CreateInstance<AbilityAudioConstants>();
            SetField(audioConstants, "p_autoRecycleAudioSourcePrefab", prefab);
            // The prefab reaches the game constants through the ability audio constants. The
            // constants, the SFX helper and the drop manager all exist before OrderedStart is
            // called.
            AddConfigured<ELLEDEX.GameConstants.GameConstants>(new GameObject("GameConstants"), _gc => SetField(_gc, "m_abilityAudioConstants", audioConstants));
            new GameObject("SFX").AddComponent<GameplaySFXHelper>();
            DropManager dropManager = new GameObject("Drops").AddComponent<DropManager>();
            dropManager.OrderedStart(null);

            AudioMixerGroup mixerGroup = new AudioMixerGroup(null);
            // 44100 mono samples at 44100 Hz make a clip exactly one second long.
            AudioClipData clipData = new AudioClipData { m_audioClip = AudioClip.Create("Coin", 44100, 1, 44100, false) };
            clipData.m_settings.m_fVolume = 0.5f;
            clipData.m_settings.m_fPitch = 2f;
            clipData.m_settings.m_fSpatialBlend = 1f;
            clipData.m_settings.m_audioMixerGroup = mixerGroup;

            dropManager.SpawnDropSpecificAudioSource(clipData, new Vector3(3f, 0f, 4f));

            AudioSource source = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single();
            Assert.Same(clipData.m_audioClip, source.clip);
            // Volume, pitch and spatial blend must match the clip settings; loop must be off.
            Assert.Equal((0.5f, 2f, 1f, false), (source.volume, source.pitch, source.spatialBlend, source.loop));
            Assert.Same(mixerGroup, source.outputAudioMixerGroup);
            Assert.Equal(new Vector3(3f, 0f, 4f), source.transform.position);
            Assert.True(source.isPlaying);

            // One second of clip at double pitch lasts half a second.
            EngineLoop.RunFrames(27);
            // 27 frames fall just short of half a second, so the source must still be active; 5
            // more frames pass it, and the source must be deactivated.
            Assert.True(source.gameObject.activeInHierarchy);
            EngineLoop.RunFrames(5);
            Assert.False(source.gameObject.activeInHierarchy);
        }
        #endregion

        #region Localisation
        /// <summary>
        /// The rows expect the entry key back when a key is set, and an empty string when the key
        /// is null.
        /// </summary>
        [Theory]
        [InlineData("ShopTexts", "Spell_Fire_Info", "Spell_Fire_Info")]
        [InlineData("ShopTexts", null, "")]
        public void ShopInfoTextIsTheEntryKeyOrEmptyWithoutEntry(string _strTable, string _strKey, string _strExpected)
        {
            CustomLocalizedString infoText = new CustomLocalizedString();
            SetField(infoText, "m_localizedString", new LocalizedString(_strTable, _strKey));
            SpellStatMod_SO statMod = ScriptableObject.CreateInstance<SpellStatMod_SO>();
            SetField(statMod, "m_shopItemInfoText", infoText);

            Assert.Equal(_strExpected, statMod.strInfoText());
        }
        #endregion

        #region Animation
        /// <summary>
        /// Resetting the dominant leg must clear the flag on the main animator and on the
        /// copy-params animator. The reset value must also be applied to an animator initialised
        /// afterwards.
        /// </summary>
        [Fact]
        public void DominantLegResetReachesBothAnimatorsAndLaterVisual()
        {
            int iLeftLegDominant = Animator.StringToHash("bLeftLegDominant");
            GameObject goEntity = new GameObject("Entity");
            EntityAnimation entityAnimation = goEntity.AddComponent<EntityAnimation>();
            GameObject goVisual = new GameObject("Visual");
            goVisual.transform.SetParent(goEntity.transform);
            Animator animator = goVisual.AddComponent<Animator>();
            Animator copyParamsAnimator = new GameObject("CopyParams").AddComponent<Animator>();
            // Both animators start true, so the false values asserted below can only come from the
            // reset.
            animator.SetBool(iLeftLegDominant, true);
            copyParamsAnimator.SetBool(iLeftLegDominant, true);
            // The main animator is the second argument and the copy-params animator the fourth;
            // the others are null.
            entityAnimation.InitializeAnimatorData(null, animator, null, copyParamsAnimator);

            // The state machine behaviour is entered with a default state info on layer 0, on the
            // same animator the entity animation holds.
            ScriptableObject.CreateInstance<ResetDominantLegSMB>().OnStateEnter(animator, default, 0);

            Assert.False(animator.GetBool(iLeftLegDominant));
            Assert.False(copyParamsAnimator.GetBool(iLeftLegDominant));

            // A visual swapped in later starts from the kept value.
            Animator nextAnimator = new GameObject("NextVisual").AddComponent<Animator>();
            nextAnimator.SetBool(iLeftLegDominant, true);
            // The new animator was set to true before initialisation and no copy-params animator
            // is given, so the false asserted below must come from initialisation.
            entityAnimation.InitializeAnimatorData(null, nextAnimator, null, null);
            Assert.False(nextAnimator.GetBool(iLeftLegDominant));
        }
        #endregion
    }
}
