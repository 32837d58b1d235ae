/*
 * Addressable reference to a prefab carrying EntityVisuals. It can load the prefab synchronously
 * to read its drop tables and returns a callback that releases the load handle.
 */
using ELLEDEX.DropFramework;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ELLEDEX.Entities.Visuals
{
    [Serializable]
    public class EntityVisualReference : ComponentReference<EntityVisuals>
    {
        AsyncOperationHandle<GameObject> handle;

        public EntityVisualReference(string guid) : base(guid)
        {

        }

        public override bool ValidateAsset(UnityEngine.Object obj)
        {
            return false;
        }

        public (List<DropTable> liDropTable, Action OnProcessingFinishedAction) liTryGetInteractableDropGameEventDropTable()
        {
            handle = Addressables.LoadAssetAsync<GameObject>(this);
            // Blocks until the load finishes, so the result can be read on the same call.
            handle.WaitForCompletion();
            if(handle.IsValid() && handle.Result != null)
            {
                // The caller must invoke the returned action once done with the drop tables, which
                // releases the handle; the (null, null) result gives nothing to release.
                return (handle.Result.GetComponent<EntityVisuals>().liTryGetInteractableDropGameEventDropTable(), OnInteractableDropDataProcessed);
            }

            return (null, null);
        }
        void OnInteractableDropDataProcessed()
        {   
            if(handle.IsValid()) Addressables.Release(handle);
        }
    }
}
