using System.Collections.Generic;
using ELLEDEX.Entities;
using ELLEDEX.Entities.Effects.EffectGroup;
using ELLEDEX.Entities.Props;
using ELLEDEX.Entities.SubComponents;
using ELLEDEX.EntityAbilities;
using ELLEDEX.Startup;
using Pathfinding;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Jobs of the start's world that rest on the plug-in and engine stand-ins: the hunt tree's
    /// composites, the pathfinding trigger's grid scan and props resting on the floor.
    /// </summary>
    public class StandInJobsTests : GameTestBase
    {
        /// <summary>
        /// A hunter with a spit in its first action slot spits at the player from range as soon
        /// as the spit is ready, chases on to biting range and spits again after the cooldown.
        /// </summary>
        [Fact]
        public void HunterChasesPlayerAndCastsAtIt()
        {
            Entity player = StartWorld();
            HeadlessWorld.AddAbilities(1f);
            AbilityBase spit = HeadlessWorld.CreateSpitAbility("Spit", 3f);
            Entity hunter = HeadlessWorld.SpawnAgent(HeadlessWorld.CreateHunterDataSheet("Hunter", HeadlessWorld.CreateSightAction(spit, 1.5f)), new Vector3(5f, 0f, 0f), Vector3.left);
            List<float> liCastDistances = new List<float>();
            hunter.SubComponent<EntityAbilityHandler>().OnActivatedAbility += _data => liCastDistances.Add(Vector3.Distance(hunter.transform.position, player.transform.position));

            EngineLoop.RunFrames(270);

            Assert.Equal(2, liCastDistances.Count);
            Assert.True(liCastDistances[0] > 2f && liCastDistances[1] < 1.5f, string.Join(", ", liCastDistances));
            Assert.Equal(100f - 2 * 3f - 5f, player.DataSheetInstance.fHealth);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Player 0 walking into a pathfinding trigger east of the level's grid centres the grid
        /// on the trigger, sized to it, and scans it; a hunter beyond the level grid's edge then
        /// paths to the player from its own node of the new grid.
        /// </summary>
        [Fact]
        public void PlayerEnteringPathfindingTriggerRescansGrid()
        {
            StartWorld();
            GridGraph grid = AstarPath.active.data.gridGraph;
            HeadlessWorld.CreatePathfindingTrigger(new Vector3(20f, 0f, 0f), new Vector3(20f, 4f, 20f));

            Walk("MoveHorizontal", 1f, 270);
            Assert.Equal(new Vector3(20f, 0f, 0f), grid.center);
            Assert.Equal(20 * 20, grid.nodes.Length);

            Entity hunter = HeadlessWorld.SpawnAgent(HeadlessWorld.CreateHunterDataSheet("Hunter"), new Vector3(27f, 0f, 0f), Vector3.left);
            EngineLoop.RunFrames(90);
            Assert.True(hunter.SubComponent<EntityAIAgent>().AgentPath.Path.vectorPath[0].x > 25f);
            Assert.Empty(m_liLoggedExceptions);
        }

        /// <summary>
        /// Pushed away from the player by the start's push group, a barrel that settled on the
        /// floor and a crate set a centimetre into it slide along the floor without sinking.
        /// </summary>
        [Fact]
        public void PushedPropsSlideAlongFloor()
        {
            Entity player = StartWorld();
            MicroProp barrel = CreateProp("Barrel", new Vector3(2f, 0.5f, 0f), Vector3.one);
            MicroProp crate = CreateProp("Crate", new Vector3(0f, 0.48f, -2f), new Vector3(1.2f, 1f, 1.2f));
            RunInputFrames(30);
            EntityEffectGroup push = HeadlessWorld.CreatePushEffectGroup("Push", 10f);
            barrel.TryApplyEffectGroup(push, player, player);
            crate.TryApplyEffectGroup(push, player, player);
            RunInputFrames(30);

            Assert.True(barrel.transform.position.x > 5f && barrel.transform.position.y > 0.48f, $"barrel at {barrel.transform.position}");
            Assert.True(crate.transform.position.z < -5f && crate.transform.position.y > 0.47f, $"crate at {crate.transform.position}");
            Assert.Empty(m_liLoggedExceptions);
        }

        private static MicroProp CreateProp(string _strName, Vector3 _v3Position, Vector3 _v3Size)
        {
            GameObject go = HeadlessWorld.CreateSceneObject(_strName, _v3Position);
            go.AddComponent<BoxCollider>().size = _v3Size;
            MicroProp prop = HeadlessWorld.Add<MicroProp>(go);
            SetField(prop, "m_rigidbody", go.GetComponent<Rigidbody>());
            go.SetActive(true);
            return prop;
        }
    }
}
