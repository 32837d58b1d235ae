using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ELLEDEX.DropFramework;
using ELLEDEX.Encounter;
using ELLEDEX.Entities;
using ELLEDEX.Entities.PossessionSystem;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.Entities.Visuals;
using ELLEDEX.EntityAbilities.Projectiles;
using ELLEDEX.GameConstants;
using ELLEDEX.InputUtils;
using ELLEDEX.World;
using LB_ObjectPooling.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelroRix.Singletons;
using WelroRix.Unity;
using WelroRix.Unity.Colliders;
using WelroRix.Unity.EventManager;
using Xunit;
using EncounterComponent = ELLEDEX.Encounter.Encounter;

namespace Game.Tests
{
    /// <summary>
    /// The maker's toolkit (event manager, singletons and ordered initialisation, pooling, collider
    /// data) as the game's own code uses it.
    /// </summary>
    public class ToolkitJobsTests : GameTestBase
    {
        // ---------------------------------------------------------------- event manager

        [Fact]
        public void EncounterEventsMoveTeleportBlockerUntilTriggerIsDestroyed()
        {
            using ErrorLog log = new ErrorLog();
            GameObject goBlocker = new GameObject("Blocker");
            GameObject goVisuals = new GameObject("Visuals");
            GameObject goTrigger = new GameObject("Trigger");
            AddConfigured<PlayerTeleportationTrigger>(goTrigger, _trigger =>
            {
                SetField(_trigger, "m_goBlocker", goBlocker);
                SetField(_trigger, "m_goVisuals", goVisuals);
            });
            EncounterComponent combatA = NewEncounter(EncounterComponent.EncounterType.Combat);
            EncounterComponent combatB = NewEncounter(EncounterComponent.EncounterType.Combat);
            EncounterComponent puzzle = NewEncounter(EncounterComponent.EncounterType.Puzzle);
            EngineLoop.Step();
            UnityEventManager<EncounterEvent> manager = MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance;

            manager.TriggerEvent(new EncounterStartedEvent(puzzle));
            Assert.False(goBlocker.activeSelf);

            manager.TriggerEvent(new EncounterStartedEvent(combatA));
            manager.TriggerEvent(new EncounterStartedEvent(combatB));
            manager.TriggerEvent(new EncounterCompletedEvent(combatA, true));
            Assert.True(goBlocker.activeSelf);
            Assert.False(goVisuals.activeSelf);

            manager.TriggerEvent(new EncounterCompletedEvent(combatB, true));
            Assert.False(goBlocker.activeSelf);
            Assert.True(goVisuals.activeSelf);

            UnityEngine.Object.Destroy(goTrigger);
            EngineLoop.Step();
            manager.TriggerEvent(new EncounterStartedEvent(combatA));
            Assert.False(goBlocker.activeSelf);
            Assert.Empty(log.liErrors);
        }

        [Fact]
        public void OnceListenerLeavesDuringItsFirstEventWithoutSkippingTheNext()
        {
            // PlayerEntitySpawner's once listener for BackToMainMenuEvent, beside another listener.
            UnityEventManager<PlayerEvent> manager = UnityEventManager<PlayerEvent>.Instance;
            int iOnceCalls = 0;
            int iLaterCalls = 0;
            manager.AddListenerOnce<BackToMainMenuEvent>(_event => iOnceCalls++);
            manager.AddListener<BackToMainMenuEvent>(_event => iLaterCalls++);

            manager.TriggerEvent(new BackToMainMenuEvent());
            manager.TriggerEvent(new PlayerDefeatedEvent(0));
            manager.TriggerEvent(new BackToMainMenuEvent());

            Assert.Equal(1, iOnceCalls);
            Assert.Equal(2, iLaterCalls);
        }

        [Fact]
        public void SceneEventManagerSubclassServesTheFamily()
        {
            DropEventManager sceneManager = new GameObject("Drops").AddComponent<DropEventManager>();
            List<DropPickUpEvent> liReceived = new List<DropPickUpEvent>();
            MonoBehaviourSingleton<UnityEventManager<DropEvent>>.Instance.AddListener<DropPickUpEvent>(liReceived.Add);

            sceneManager.TriggerEvent(new DropPickUpEvent(null, default, 3, 5));

            Assert.Same(sceneManager, UnityEventManager<DropEvent>.Instance);
            Assert.Equal(3, Assert.Single(liReceived).m_iDropAmount);
        }

        // ---------------------------------------------------------------- ordered initialisation

        [Fact]
        public void CoreSceneInitializerStartsManagersBeforeWaitingScripts()
        {
            using ErrorLog log = new ErrorLog();
            List<bool> liIndicatorStates = new List<bool>();
            InteractableIndicator.IndicatorActiveStateChangedEvent onIndicator = (_bActive, _indicator) => liIndicatorStates.Add(_bActive);
            InteractableIndicator.OnIndicatorActiveStateChanged += onIndicator;
            try
            {
                ControllerMapRuleSet eRuleSetWhenInitialized = ControllerMapRuleSet.None;
                CoreSceneInitializer.AddInitializedListener(() => eRuleSetWhenInitialized = RewiredControllerManager.Instance.GetActiveRuleSet(0));
                InteractableIndicator indicator = null;
                SceneManager.RegisterScene("ToolkitCore", _scene =>
                {
                    new GameObject("Input").AddComponent<RewiredControllerManager>();
                    AddConfigured<PlayerEntitySpawner>(new GameObject("Players"), _spawner => SetField(_spawner, "m_bSpawnAtStart", false));
                    new GameObject("Drops").AddComponent<DropManager>();
                    Transform tAnchor = new GameObject("Anchor").transform;
                    indicator = AddConfigured<InteractableIndicator>(new GameObject("Hint"), _hint => SetField(_hint, "m_tNoInteractableHintAnchor", tAnchor));
                    new GameObject("Core").AddComponent<CoreSceneInitializer>();
                });

                SceneManager.LoadScene("ToolkitCore");
                indicator.SetTargetActiveState(true);
                Assert.False(CoreSceneInitializer.bInitialized);
                Assert.Empty(liIndicatorStates);

                EngineLoop.Step();

                Assert.True(CoreSceneInitializer.bInitialized);
                Assert.Equal(ControllerMapRuleSet.Gameplay, eRuleSetWhenInitialized);
                Assert.Equal(new[] { true }, liIndicatorStates);
                bool bLateListenerRan = false;
                CoreSceneInitializer.AddInitializedListener(() => bLateListenerRan = true);
                Assert.True(bLateListenerRan);
                Assert.Empty(log.liErrors);
            }
            finally
            {
                InteractableIndicator.OnIndicatorActiveStateChanged -= onIndicator;
            }
        }

        // ---------------------------------------------------------------- pooling

        [Fact]
        public void ProjectileVisualGoesBackToItsPoolWhenTrailsAndParticlesAreDoneAndIsReused()
        {
            using ErrorLog log = new ErrorLog();
            ProjectileVisual prefab = NewProjectileVisualPrefab(0.25f, 0.1f, out GameObject goPrefabMesh);
            Transform tProjectile = new GameObject("Projectile").transform;

            // As Projectile spawns and releases its visual.
            ProjectileVisual visual = UnityObjectPooler.Spawn(prefab, tProjectile.position, Quaternion.identity, tProjectile);
            visual.OnSpawn();
            GameObject goMesh = visual.transform.Find("Mesh").gameObject;
            Assert.NotSame(goPrefabMesh, goMesh);
            EngineLoop.RunFrames(3);
            visual.RecycleOnClear(prefab);
            Assert.False(goMesh.activeSelf);

            EngineLoop.RunFrames(9);
            Assert.True(visual.gameObject.activeInHierarchy);
            EngineLoop.RunFrames(9);
            Assert.False(visual.gameObject.activeInHierarchy);

            ProjectileVisual reused = UnityObjectPooler.Spawn(prefab, Vector3.one, Quaternion.identity, tProjectile);
            reused.OnSpawn();
            Assert.Same(visual, reused);
            Assert.True(reused.gameObject.activeInHierarchy);
            Assert.True(goMesh.activeSelf);
            Assert.Empty(log.liErrors);
        }

        [Fact]
        public void SceneUnloadCullsWaitingCopiesOnlyOfCullablePools()
        {
            SceneManager.RegisterScene("ToolkitMain", _scene => { });
            SceneManager.RegisterScene("ToolkitRoom", _scene => { });
            SceneManager.LoadScene("ToolkitMain");
            SceneManager.LoadScene("ToolkitRoom", LoadSceneMode.Additive);
            // As GenericAbilityState keeps its line pool: not cullable.
            GameObject goLinePrefab = new GameObject("AbilityLine");
            goLinePrefab.SetActive(false);
            goLinePrefab.AddComponent<LineRenderer>();
            UnityObjectPool linePool = UnityObjectPooler.GetPool(goLinePrefab.AddComponent<AbilityLine>(), false);
            AbilityLine line = linePool.Spawn<AbilityLine>(Vector3.zero, Quaternion.identity);
            linePool.Recycle(line);
            ProjectileVisual visualPrefab = NewProjectileVisualPrefab(0f, 0f, out _);
            ProjectileVisual visual = UnityObjectPooler.Spawn(visualPrefab, Vector3.zero, Quaternion.identity);
            UnityObjectPooler.Recycle(visualPrefab, visual);

            AsyncOperation unload = SceneManager.UnloadSceneAsync("ToolkitRoom");
            while (!unload.isDone)
            {
                EngineLoop.Step();
            }

            Assert.False(visual);
            Assert.NotSame(visual, UnityObjectPooler.Spawn(visualPrefab, Vector3.zero, Quaternion.identity));
            Assert.Same(line, linePool.Spawn<AbilityLine>(Vector3.zero, Quaternion.identity));
        }

        // ---------------------------------------------------------------- collider data

        [Fact]
        public void CollisionHandlerBuildsEntityColliderFromVisualsData()
        {
            using ErrorLog log = new ErrorLog();
            // A whole entity needs its sub components, a data sheet and the game constants; the
            // handler reads only whether its entity is static, so that entity stays asleep.
            GameObject goAsleep = new GameObject("Asleep");
            goAsleep.SetActive(false);
            Entity entity = goAsleep.AddComponent<Entity>();
            SetField(entity, "<DataSheetInstance>k__BackingField", RuntimeHelpers.GetUninitializedObject(typeof(EntityDataSheetInstance)));
            GameObject goEntity = new GameObject("Entity");
            Transform tCenter = new GameObject("ColliderCenter").transform;
            tCenter.SetParent(goEntity.transform, false);
            EntityCollisionHandler handler = AddConfigured<EntityCollisionHandler>(goEntity, _handler =>
            {
                SetField(_handler, "m_tColliderCenter", tCenter);
                SetField(_handler, "m_physicsConstants", ScriptableObject.CreateInstance<PhysicsConstants>());
            });
            handler.SetMainComponent(entity);

            handler.OnEntityVisualsChanged(NewVisuals(GenericColliderData.ColliderType.Capsule, new Vector3(0f, 1f, 0f), 0.4f));
            CapsuleCollider capsule = Assert.IsType<CapsuleCollider>(handler.Collider);
            Assert.Same(capsule, goEntity.GetComponent<Collider>());
            Assert.Equal(new Vector3(0f, 1f, 0f), capsule.center);
            Assert.Equal(0.4f, capsule.radius);
            Assert.Equal(2f, capsule.height);
            Assert.Equal(new Vector3(0f, 1f, 0f), tCenter.localPosition);

            handler.OnEntityVisualsChanged(NewVisuals(GenericColliderData.ColliderType.Capsule, new Vector3(0f, 0.5f, 0f), 0.3f));
            Assert.Same(capsule, handler.Collider);
            Assert.Equal(0.3f, capsule.radius);

            handler.OnEntityVisualsChanged(NewVisuals(GenericColliderData.ColliderType.Box, new Vector3(0f, 0.25f, 0f), 0f));
            BoxCollider box = Assert.IsType<BoxCollider>(handler.Collider);
            Assert.Equal(new Vector3(0f, 0.25f, 0f), box.center);
            Assert.Equal(new Vector3(0f, 0.25f, 0f), tCenter.localPosition);
            EngineLoop.Step();
            Assert.Same(box, Assert.Single(goEntity.GetComponents<Collider>()));
            Assert.Empty(log.liErrors);
        }

        // ---------------------------------------------------------------- fixtures

        private static EncounterComponent NewEncounter(EncounterComponent.EncounterType _eType)
        {
            // Inactive: only the event payload is needed, not the encounter's own start-up.
            GameObject go = new GameObject(_eType + " encounter");
            go.SetActive(false);
            EncounterComponent encounter = go.AddComponent<EncounterComponent>();
            SetField(encounter, "m_eEncounterType", _eType);
            return encounter;
        }

        private static ProjectileVisual NewProjectileVisualPrefab(float _fTrailTime, float _fParticleLifetime, out GameObject _goMesh)
        {
            GameObject goPrefab = new GameObject("ProjectileVisual");
            goPrefab.SetActive(false);
            _goMesh = new GameObject("Mesh");
            _goMesh.transform.SetParent(goPrefab.transform, false);
            GameObject goTrail = new GameObject("Trail");
            goTrail.transform.SetParent(goPrefab.transform, false);
            TrailRenderer trail = goTrail.AddComponent<TrailRenderer>();
            trail.time = _fTrailTime;
            GameObject goParticles = new GameObject("Particles");
            goParticles.transform.SetParent(goPrefab.transform, false);
            ParticleSystemStoppedCallbackReceiver receiver = goParticles.AddComponent<ParticleSystemStoppedCallbackReceiver>();
            ParticleSystem.MainModule main = receiver.ParticleSystem.main;
            main.startLifetime = _fParticleLifetime;

            GameObject goMesh = _goMesh;
            return AddConfigured<ProjectileVisual>(goPrefab, _visual =>
            {
                SetField(_visual, "m_arTrailRenderers", new[] { trail });
                SetField(_visual, "m_particleSystemStop", receiver);
                SetField(_visual, "m_arNonVfxVisuals", new[] { goMesh });
            });
        }

        private static EntityVisuals NewVisuals(GenericColliderData.ColliderType _eType, Vector3 _v3Center, float _fRadius)
        {
            GenericColliderData data = new GenericColliderData();
            SetField(data, "m_eColliderType", _eType);
            SetField(data, "m_v3Center", _v3Center);
            SetField(data, "m_fRadius", _fRadius);
            // Inactive: the visuals' own start-up needs the game constants.
            GameObject go = new GameObject("Visuals");
            go.SetActive(false);
            EntityVisuals visuals = go.AddComponent<EntityVisuals>();
            SetField(visuals, "m_colliderData", data);
            return visuals;
        }

        /// <summary>
        /// Collects errors and exceptions the engine loop logs instead of throwing.
        /// </summary>
        private sealed class ErrorLog : IDisposable
        {
            public readonly List<string> liErrors = new List<string>();

            public ErrorLog()
            {
                Application.logMessageReceived += OnLog;
            }

            public void Dispose()
            {
                Application.logMessageReceived -= OnLog;
            }

            private void OnLog(string _strCondition, string _strStackTrace, LogType _eType)
            {
                if (_eType == LogType.Error || _eType == LogType.Exception || _eType == LogType.Assert)
                {
                    liErrors.Add(_strCondition + " " + _strStackTrace);
                }
            }
        }
    }
}
