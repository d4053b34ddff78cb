/*
 * Declares the contract for an effect resource manager: get and reclaim effect instances by path,
 * load raw resources, preload and clear. It also declares a delegate that writes a path for a
 * GameObject through a ref parameter.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ArtSharedDll
{
    public delegate void DelegateSetPathByObject(GameObject go, ref string path);

    public interface EffectResourceManagerBase
    {
        GameObject GetEffectInstance(string path);
        void ReclaimEffectInstance(string path, GameObject eff);
        UnityEngine.Object GetResource(string path);
        void PreloadEffects(HashSet<string> resources);
        void ClearAllEffectInstance();
    }

}
