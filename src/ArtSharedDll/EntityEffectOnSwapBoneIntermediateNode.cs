/*
 * A behaviour that, while enabled, copies a target's world position and rotation in LateUpdate,
 * after the frame's Update calls. Init enables it only when mirroring is needed, and disabling it
 * clears its local transform.
 */
using UnityEngine;
using UnityExtension;

namespace ArtSharedDll
{
    // 交换骨骼下的中间节点：角色镜像时，骨骼镜像之后跟随对侧骨骼
    public class EntityEffectOnSwapBoneIntermediateNode : MonoBehaviour
    {
        private Transform mTarget;

        public void Init(Transform target, bool needMirror)
        {
            mTarget = target;
            enabled = needMirror;
        }

        private void LateUpdate()
        {
            if (mTarget == null) return;
            transform.position = mTarget.position;
            transform.rotation = mTarget.rotation;
        }

        // 关闭镜像后回到自身骨骼原点
        private void OnDisable()
        {
            transform.ClearLocal();
        }
    }
}
