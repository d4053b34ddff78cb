/*
 * Emulates parallax for background objects while a camera pans along x. FindBGSceneNode must run
 * first: it converts four depth bounds from local to world z, then records the starting x of each
 * grandchild under this object's first child, sorting them into near and mid-far sets by world z.
 * UpdateEmulation (arrow keys) or Emulate (an explicit x) then move the camera's parent and
 * reposition each recorded node from its stored x. Mid-far nodes get a depth-scaled offset added
 * and near nodes get one subtracted. Reset restores stored x, and ComputeOriginalXByCurrentXZ
 * re-derives stored x from current positions.
 */
using UnityEngine;
using System.Collections.Generic;


public class ViewDepthEmulator : MonoBehaviour
{
    public const float StageWidth = 20.63f;

    /// <summary>
    /// World units per second that the camera parent moves while an arrow key is held.
    /// </summary>
    public float _cameraSpeed = 5;

    public Camera _mainCamera;

    /// <summary>
    /// Depth bounds in this object's local z; the AtRuntime fields hold their world z, filled by
    /// ComputeNodeDepthBoundInWorldSpace.
    /// </summary>
    private float mMidDepth = -100;
    private float mFarDepth = -200;
    private float mNearMinDepth = 10;
    private float mNearMaxDepth = 20;
    private float mMidDepthAtRuntime;
    private float mFarDepthAtRuntime;
    private float mNearMinDepthAtRuntime;
    private float mNearMaxDepthAtRuntime;
    /// <summary>
    /// Maps each tracked node to its x before any parallax shift; every move is computed from this
    /// value, so shifts never accumulate.
    /// </summary>
    private Dictionary<Transform, float> mMidFarNodes = new Dictionary<Transform, float>();
    private Dictionary<Transform, float> mNearNodes = new Dictionary<Transform, float>();
    /// <summary>
    /// Camera x of the last applied move; it starts at 0, so a move to x 0 right after
    /// FindBGSceneNode is skipped.
    /// </summary>
    private float mCameraPosXAtLastUpdate = 0;

    public void FindBGSceneNode()
    {
        // With no children there is no background root, and the previous node sets are kept.
        if (transform.childCount <= 0)
            return;
        ComputeNodeDepthBoundInWorldSpace();
        mCameraPosXAtLastUpdate = 0;
        // Clearing before re-adding avoids the duplicate-key exception Dictionary.Add would throw
        // for nodes already tracked.
        mMidFarNodes.Clear();
        mNearNodes.Clear();
        var bg = transform.GetChild(0);
        for (int i = 0; i < bg.childCount; i++)
        {
            var bgLevel = bg.GetChild(i);
            for (int j = 0; j < bgLevel.childCount; j++)
            {
                AddNodeByDepth(bgLevel.GetChild(j));
            }
        }
    }


    /// <summary>
    /// Each bound becomes the world z of the point (0, 0, depth) in this object's space.
    /// </summary>
    private void ComputeNodeDepthBoundInWorldSpace()
    {
        {
            var localPos = new Vector3(0, 0, mMidDepth);
            var worldPos = transform.TransformPoint(localPos);
            mMidDepthAtRuntime = worldPos.z;
        }
        {
            var localPos = new Vector3(0, 0, mFarDepth);
            var worldPos = transform.TransformPoint(localPos);
            mFarDepthAtRuntime = worldPos.z;
        }
        {
            var localPos = new Vector3(0, 0, mNearMinDepth);
            var worldPos = transform.TransformPoint(localPos);
            mNearMinDepthAtRuntime = worldPos.z;
        }
        {
            var localPos = new Vector3(0, 0, mNearMaxDepth);
            var worldPos = transform.TransformPoint(localPos);
            mNearMaxDepthAtRuntime = worldPos.z;
        }
    }

    private void AddNodeByDepth(Transform t)
    {
        var depth = t.position.z;
        // The 1.001 factor widens each bound slightly so nodes exactly on it are still caught.
        // Near is tested first, and nodes matching neither test are not tracked and never move.
        if (depth < mNearMinDepthAtRuntime * 1.001f)
        {
            mNearNodes.Add(t, t.position.x);
        }
        else if (depth > mMidDepthAtRuntime * 1.001f)
        {
            mMidFarNodes.Add(t, t.position.x);
        }
    }

    public void UpdateEmulation()
    {
        float direct = 0;
        if (Input.GetKey(KeyCode.LeftArrow))
            direct = -1;
        else if (Input.GetKey(KeyCode.RightArrow))
            direct = 1;
        if (direct == 0)
            return;

        // Assumes the camera has a parent; the parent is moved, so the camera keeps its local
        // offset, and scaling by deltaTime keeps the speed frame-rate independent.
        var parentPos = _mainCamera.transform.parent.position;
        _mainCamera.transform.parent.position = new Vector3(
            parentPos.x + Time.deltaTime * _cameraSpeed * direct,
            parentPos.y, parentPos.z);

        MoveBGSceneObjectByCameraPosX(_mainCamera.transform.parent.position.x);
    }

    void MoveBGSceneObjectByCameraPosX(float camPosX)
    {
        // Skips the work when the camera moved by 0.0001 or less since the last applied move.
        if (Mathf.Abs(mCameraPosXAtLastUpdate - camPosX) <= 0.0001)
            return;

        mCameraPosXAtLastUpdate = camPosX;

        // mid-far
        {
            // offsetScale turns depth distance into x offset: a node whose clamped distance equals
            // the whole span moves by the full camera x. For a span of 100, a node 50 in and
            // camera x 4, the offset is 4/100*50 = 2.
            float offsetScale = camPosX / (mFarDepthAtRuntime - mMidDepthAtRuntime);
            foreach (var pair in mMidFarNodes)
            {
                // Destroyed nodes compare equal to null in Unity; they are skipped but stay in the
                // dictionary.
                if (pair.Key == null)
                    continue;
                var pos = pair.Key.position;
                var offsetToCam = Mathf.Clamp(pos.z - mMidDepthAtRuntime, 0, mFarDepthAtRuntime - mMidDepthAtRuntime) * offsetScale;
                // Built from the stored original x rather than the current x, so the same camera x
                // always gives the same result.
                pair.Key.position = new Vector3(pair.Value + offsetToCam, pos.y, pos.z);
            }
        }
        // near
        {
            // Same scheme over the near span, measured from the near-min bound, with the offset
            // subtracted.
            float offsetScale = camPosX / (mNearMinDepthAtRuntime - mNearMaxDepthAtRuntime);
            foreach (var pair in mNearNodes)
            {
                if (pair.Key == null)
                    continue;
                var pos = pair.Key.position;
                var offsetToCam = Mathf.Clamp(mNearMinDepthAtRuntime - pos.z, 0, mNearMinDepthAtRuntime - mNearMaxDepthAtRuntime) * offsetScale;
                pair.Key.position = new Vector3(pair.Value - offsetToCam, pos.y, pos.z);
            }
        }
    }

    public void Emulate(float xpos)
    {
        var parentPos = _mainCamera.transform.parent.position;
        _mainCamera.transform.parent.position = new Vector3(xpos, parentPos.y, parentPos.z);

        MoveBGSceneObjectByCameraPosX(_mainCamera.transform.parent.position.x);
    }

    public void Reset(bool resetCam = true)
    {
        // Returns the camera parent to its local origin and records its x, so a later move to that
        // same x is skipped.
        if (resetCam)
        {
            _mainCamera.transform.parent.localPosition = Vector3.zero;
            mCameraPosXAtLastUpdate = _mainCamera.transform.parent.position.x;
        }
        // Writes back the stored x and leaves y and z unchanged.
        foreach (var pair in mMidFarNodes)
        {
            if (pair.Key == null)
                continue;
            var pos = pair.Key.position;
            pair.Key.position = new Vector3(pair.Value, pos.y, pos.z);
        }
        foreach (var pair in mNearNodes)
        {
            if (pair.Key == null)
                continue;
            var pos = pair.Key.position;
            pair.Key.position = new Vector3(pair.Value, pos.y, pos.z);
        }
    }

    /// <summary>
    /// Inverts MoveBGSceneObjectByCameraPosX: for camera x camX it removes each node's depth offset
    /// from its current x to recover the unshifted x. Edits made while panned therefore become the
    /// new originals; only differences above 0.001 are stored.
    /// </summary>
    public void ComputeOriginalXByCurrentXZ(float camX)
    {
        List<KeyValuePair<Transform, float>> updated = new List<KeyValuePair<Transform, float>>();
        // mid-far
        {
            float offsetScale = camX / (mFarDepthAtRuntime - mMidDepthAtRuntime);
            foreach (var pair in mMidFarNodes)
            {
                if (pair.Key == null)
                    continue;
                var pos = pair.Key.position;
                var offsetToCam = Mathf.Clamp(pos.z - mMidDepthAtRuntime, 0, mFarDepthAtRuntime - mMidDepthAtRuntime) * offsetScale;
                var origX = pos.x - offsetToCam;
                if (Mathf.Abs(origX - pair.Value) > 0.001f)
                {
                    updated.Add(new KeyValuePair<Transform, float>(pair.Key, origX));
                }
            }
            // Changes are applied after the loop because assigning to a Dictionary while
            // enumerating it can throw InvalidOperationException.
            foreach (var up in updated)
            {
                mMidFarNodes[up.Key] = up.Value;
            }
            updated.Clear();
        }
        // near
        {
            float offsetScale = camX / (mNearMinDepthAtRuntime - mNearMaxDepthAtRuntime);
            foreach (var pair in mNearNodes)
            {
                if (pair.Key == null)
                    continue;
                var pos = pair.Key.position;
                var offsetToCam = Mathf.Clamp(mNearMinDepthAtRuntime - pos.z, 0, mNearMinDepthAtRuntime - mNearMaxDepthAtRuntime) * offsetScale;
                // Near nodes had the offset subtracted, so it is added back here.
                var origX = pos.x + offsetToCam;
                if (Mathf.Abs(origX - pair.Value) > 0.001f)
                {
                    updated.Add(new KeyValuePair<Transform, float>(pair.Key, origX));
                }
            }
            foreach (var up in updated)
            {
                mNearNodes[up.Key] = up.Value;
            }
        }
    }
}
