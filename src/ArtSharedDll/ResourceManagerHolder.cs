/*
 * Holds one static, globally reachable EffectResourceManagerBase instance.
 */
using UnityEngine;

namespace ArtSharedDll
{
    public class ResourceManagerHolder
    {
        public static EffectResourceManagerBase Instance;
    }
}
