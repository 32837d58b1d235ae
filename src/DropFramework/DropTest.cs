/*
 * Holds an inspector-set list of drop entries, and SpawnDropTable passes them with this object's
 * position to DropManager.DetermineAndSpawnDrops.
 */
using System.Collections.Generic;
using WelroRix.Singletons;
using UnityEngine;

namespace ELLEDEX.DropFramework
{
    public class DropTest : MonoBehaviour
    {
        [SerializeField] private List<DropEntry> m_liDropTable = new List<DropEntry>();

        private void SpawnDropTable()
        {
            DropManager.Instance.DetermineAndSpawnDrops(m_liDropTable, transform.position);
        }
    }
}
