/*
 * Runs the maker's toolkit through the game's own components in the headless engine loop: the
 * event managers carry encounter and drop events, the core scene initializer orders start-up, the
 * object pooler recycles projectile visuals, and collider data rebuilds an entity's collider. Each
 * test creates its objects directly, sets private fields by reflection through SetField, and adds
 * components through AddConfigured or AddInactive. It then steps the engine with EngineLoop and
 * asserts on the resulting state. The fixtures at the end build inactive encounters, a projectile
 * visual prefab and visuals that carry collider data. Four of the five tests also check that no
 * exception was logged.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ELLEDEX.DropFramework;
using ELLEDEX.Encounter;
using ELLEDEX.Entities;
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
            GameObject goBlocker = new GameObject("Blocker");
            GameObject goVisuals = new GameObject("Visuals");
            GameObject goTrigger = new GameObject("Trigger");
            // The callback points the trigger's private blocker and visuals fields at the plain
            // objects above, whose active states the asserts then read.
            AddConfigured<PlayerTeleportationTrigger>(goTrigger, _trigger =>
            {
                SetField(_trigger, "m_goBlocker", goBlocker);
                SetField(_trigger, "m_goVisuals", goVisuals);
            });
            EncounterComponent combatA = NewEncounter(EncounterComponent.EncounterType.Combat);
            EncounterComponent combatB = NewEncounter(EncounterComponent.EncounterType.Combat);
            EncounterComponent puzzle = NewEncounter(EncounterComponent.EncounterType.Puzzle);
            // One step before any event fires lets the new components run their start-up, so the
            // trigger is listening when the events below are raised.
            EngineLoop.Step();
            UnityEventManager<EncounterEvent> manager = MonoBehaviourSingleton<UnityEventManager<EncounterEvent>>.Instance;

            // A puzzle encounter starting leaves the blocker off; only the combat encounters below
            // raise it.
            manager.TriggerEvent(new EncounterStartedEvent(puzzle));
            Assert.False(goBlocker.activeSelf);

            manager.TriggerEvent(new EncounterStartedEvent(combatA));
            manager.TriggerEvent(new EncounterStartedEvent(combatB));
            // With two combats started and only one completed, the blocker must stay up and the
            // visuals hidden. This shows the trigger tracks every open combat rather than reacting
            // to the last event alone.
            manager.TriggerEvent(new EncounterCompletedEvent(combatA, true));
            Assert.True(goBlocker.activeSelf);
            Assert.False(goVisuals.activeSelf);

            // Completing the second combat leaves no combat open, so the blocker drops and the
            // visuals return.
            manager.TriggerEvent(new EncounterCompletedEvent(combatB, true));
            Assert.False(goBlocker.activeSelf);
            Assert.True(goVisuals.activeSelf);

            // Unity defers Destroy until the frame ends, so the step is needed before the trigger
            // is gone; the following combat start must then leave the blocker off.
            UnityEngine.Object.Destroy(goTrigger);
            EngineLoop.Step();
            manager.TriggerEvent(new EncounterStartedEvent(combatA));
            Assert.False(goBlocker.activeSelf);
            Assert.Empty(m_liLoggedExceptions);
        }

        [Fact]
        public void SceneEventManagerSubclassServesTheFamily()
        {
            DropEventManager sceneManager = new GameObject("Drops").AddComponent<DropEventManager>();
            List<DropPickUpEvent> liReceived = new List<DropPickUpEvent>();
            MonoBehaviourSingleton<UnityEventManager<DropEvent>>.Instance.AddListener<DropPickUpEvent>(liReceived.Add);

            // Only the third argument is read back: it arrives as m_iDropAmount, 3.
            sceneManager.TriggerEvent(new DropPickUpEvent(null, default, 3, 5));

            Assert.Same(sceneManager, UnityEventManager<DropEvent>.Instance);
            Assert.Equal(3, Assert.Single(liReceived).m_iDropAmount);
        }

        // ---------------------------------------------------------------- ordered initialisation

        [Fact]
        public void CoreSceneInitializerStartsManagersBeforeWaitingScripts()
        {
            List<bool> liIndicatorStates = new List<bool>();
            InteractableIndicator.IndicatorActiveStateChangedEvent onIndicator = (_bActive, _indicator) => liIndicatorStates.Add(_bActive);
            InteractableIndicator.OnIndicatorActiveStateChanged += onIndicator;
            // The indicator event is static, so the finally block removes the handler, and the
            // recorded list does not leak into other tests.
            try
            {
                ControllerMapRuleSet eRuleSetWhenInitialized = ControllerMapRuleSet.None;
                // Captures player 0's rule set at the moment the initializer reports completion.
                // Expecting Gameplay shows that the input manager was set up before the
                // initialized listeners ran.
                CoreSceneInitializer.AddInitializedListener(() => eRuleSetWhenInitialized = RewiredControllerManager.Instance.GetActiveRuleSet(0));
                InteractableIndicator indicator = null;
                // The callback fills the scene when LoadScene runs. The spawner's spawn-at-start
                // is turned off, so no player is created.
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

                // After one step the initializer has finished and the held request comes through,
                // as a single true.
                EngineLoop.Step();

                Assert.True(CoreSceneInitializer.bInitialized);
                Assert.Equal(ControllerMapRuleSet.Gameplay, eRuleSetWhenInitialized);
                Assert.Equal(new[] { true }, liIndicatorStates);
                bool bLateListenerRan = false;
                // A listener added after initialization is run at once rather than queued.
                CoreSceneInitializer.AddInitializedListener(() => bLateListenerRan = true);
                Assert.True(bLateListenerRan);
                Assert.Empty(m_liLoggedExceptions);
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
            ProjectileVisual prefab = NewProjectileVisualPrefab(out GameObject goPrefabMesh);
            Transform tProjectile = new GameObject("Projectile").transform;

            // As Projectile spawns and releases its visual.
            ProjectileVisual visual = UnityObjectPooler.Spawn(prefab, tProjectile.position, Quaternion.identity, tProjectile);
            // OnSpawn is called by hand here, as the projectile would call it after spawning.
            visual.OnSpawn();
            GameObject goMesh = visual.transform.Find("Mesh").gameObject;
            // The spawned copy has its own mesh, not the prefab's.
            Assert.NotSame(goPrefabMesh, goMesh);
            EngineLoop.RunFrames(3);
            // Recycling hides the non-VFX visuals at once but keeps the object active while the
            // trail and particles play out.
            visual.RecycleOnClear(prefab);
            Assert.False(goMesh.activeSelf);

            // Still active after 9 frames, inactive after 18 more: the visual returns to its pool
            // only once its effects are done.
            EngineLoop.RunFrames(9);
            Assert.True(visual.gameObject.activeInHierarchy);
            EngineLoop.RunFrames(9);
            Assert.False(visual.gameObject.activeInHierarchy);

            // Spawning from the same prefab again hands back the pooled instance, active and with
            // its mesh shown again.
            ProjectileVisual reused = UnityObjectPooler.Spawn(prefab, Vector3.one, Quaternion.identity, tProjectile);
            reused.OnSpawn();
            Assert.Same(visual, reused);
            Assert.True(reused.gameObject.activeInHierarchy);
            Assert.True(goMesh.activeSelf);
            Assert.Empty(m_liLoggedExceptions);
        }

        // ---------------------------------------------------------------- collider data

        [Fact]
        public void CollisionHandlerBuildsEntityColliderFromVisualsData()
        {
            // A whole entity needs its sub components, a data sheet and the game constants; the
            // handler reads only whether its entity is static, so that entity stays asleep.
            Entity entity = AddInactive<Entity>("Asleep");
            // GetUninitializedObject makes the data sheet without running any constructor, so
            // every field holds its default.
            SetField(entity, "<DataSheetInstance>k__BackingField", RuntimeHelpers.GetUninitializedObject(typeof(EntityDataSheetInstance)));
            GameObject goEntity = new GameObject("Entity");
            Transform tCenter = new GameObject("ColliderCenter").transform;
            tCenter.SetParent(goEntity.transform, false);
            EntityCollisionHandler handler = AddConfigured<EntityCollisionHandler>(goEntity, _handler =>
            {
                SetField(_handler, "m_tColliderCenter", tCenter);
                SetField(_handler, "m_physicsConstants", ScriptableObject.CreateInstance<PhysicsConstants>());
            });
            // The handler must know its entity before visuals change, since building the collider
            // reads whether that entity is static.
            handler.SetMainComponent(entity);

            // Capsule data with centre (0, 1, 0) and radius 0.4 gives a capsule of height 2, and
            // the collider centre also moves the centre transform.
            handler.OnEntityVisualsChanged(NewVisuals(GenericColliderData.ColliderType.Capsule, new Vector3(0f, 1f, 0f), 0.4f));
            CapsuleCollider capsule = Assert.IsType<CapsuleCollider>(handler.Collider);
            Assert.Same(capsule, goEntity.GetComponent<Collider>());
            Assert.Equal(new Vector3(0f, 1f, 0f), capsule.center);
            Assert.Equal(0.4f, capsule.radius);
            Assert.Equal(2f, capsule.height);
            Assert.Equal(new Vector3(0f, 1f, 0f), tCenter.localPosition);

            // Data of the same type reuses the existing capsule and only updates its values.
            handler.OnEntityVisualsChanged(NewVisuals(GenericColliderData.ColliderType.Capsule, new Vector3(0f, 0.5f, 0f), 0.3f));
            Assert.Same(capsule, handler.Collider);
            Assert.Equal(0.3f, capsule.radius);

            // A different type replaces the capsule with a box and moves the centre transform
            // again.
            handler.OnEntityVisualsChanged(NewVisuals(GenericColliderData.ColliderType.Box, new Vector3(0f, 0.25f, 0f), 0f));
            BoxCollider box = Assert.IsType<BoxCollider>(handler.Collider);
            Assert.Equal(new Vector3(0f, 0.25f, 0f), box.center);
            Assert.Equal(new Vector3(0f, 0.25f, 0f), tCenter.localPosition);
            // The old capsule's removal is deferred, so only after a step does the box remain the
            // sole collider.
            EngineLoop.Step();
            Assert.Same(box, Assert.Single(goEntity.GetComponents<Collider>()));
            Assert.Empty(m_liLoggedExceptions);
        }

        // ---------------------------------------------------------------- fixtures

        private static EncounterComponent NewEncounter(EncounterComponent.EncounterType _eType)
        {
            // Inactive: only the event payload is needed, not the encounter's own start-up.
            EncounterComponent encounter = AddInactive<EncounterComponent>(_eType + " encounter");
            // The encounter type is the only part of the payload the teleportation trigger needs,
            // to tell combat from puzzle.
            SetField(encounter, "m_eEncounterType", _eType);
            return encounter;
        }

        /// <summary>
        /// A projectile visual prefab with a mesh, a trail of 0.25 s and particles of 0.1 s.
        /// </summary>
        private static ProjectileVisual NewProjectileVisualPrefab(out GameObject _goMesh)
        {
            GameObject goPrefab = new GameObject("ProjectileVisual");
            // The prefab stays inactive; the pooled copies made from it are activated on spawn.
            goPrefab.SetActive(false);
            _goMesh = new GameObject("Mesh");
            _goMesh.transform.SetParent(goPrefab.transform, false);
            GameObject goTrail = new GameObject("Trail");
            goTrail.transform.SetParent(goPrefab.transform, false);
            TrailRenderer trail = goTrail.AddComponent<TrailRenderer>();
            trail.time = 0.25f;
            GameObject goParticles = new GameObject("Particles");
            goParticles.transform.SetParent(goPrefab.transform, false);
            ParticleSystemStoppedCallbackReceiver receiver = goParticles.AddComponent<ParticleSystemStoppedCallbackReceiver>();
            // MainModule is a struct that wraps the particle system, so setting the lifetime on
            // this local copy changes the system itself.
            ParticleSystem.MainModule main = receiver.ParticleSystem.main;
            main.startLifetime = 0.1f;

            // Out parameters cannot be captured in a lambda, so the mesh is copied into a local
            // first.
            GameObject goMesh = _goMesh;
            return AddConfigured<ProjectileVisual>(goPrefab, _visual =>
            {
                SetField(_visual, "m_arTrailRenderers", new[] { trail });
                SetField(_visual, "m_particleSystemStop", receiver);
                SetField(_visual, "m_arNonVfxVisuals", new[] { goMesh });
            });
        }

        /// <summary>
        /// Builds collider data of the given type, centre and radius. For the box case the radius
        /// passed is 0.
        /// </summary>
        private static EntityVisuals NewVisuals(GenericColliderData.ColliderType _eType, Vector3 _v3Center, float _fRadius)
        {
            GenericColliderData data = new GenericColliderData();
            SetField(data, "m_eColliderType", _eType);
            SetField(data, "m_v3Center", _v3Center);
            SetField(data, "m_fRadius", _fRadius);
            // Inactive: the visuals' own start-up needs the game constants.
            EntityVisuals visuals = AddInactive<EntityVisuals>("Visuals");
            // The handler reads its collider shape from this data when the visuals change.
            SetField(visuals, "m_colliderData", data);
            return visuals;
        }
    }
}
