using ELLEDEX.Encounter;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EngineLoopTests : GameTestBase
    {
        [Fact]
        public void ArenaCenterTurnsEachFrameWithoutEncounter()
        {
            GameObject goCenter = new GameObject("Center");
            AddConfigured<EncounterRotationHelper>(new GameObject("Arena"), _helper =>
            {
                SetField(_helper, "m_tArenaCenter", goCenter.transform);
                SetField(_helper, "m_fDegreePerSeconds", 60f);
            });

            // 30 frames at 60 per second is 0.5 s. At 60° per second that gives 30°, and the range
            // allows for float rounding.
            EngineLoop.RunFrames(30);

            Assert.InRange(goCenter.transform.eulerAngles.y, 29f, 31f);
        }
    }
}
