using System.Linq;
using UnityEngine;
using Xunit;

// Job 14: ViewDepthEmulator over a background turned to face the camera (180 degrees about y): its mid depth -100 lies
// at world z 100, far -200 at 200, near min 10 at -10, near max 20 at -20.
public class ViewDepthTests : SceneTest
{
    ViewDepthEmulator mEmu;
    Transform[] mNodes;

    // BGScene/BG/Level nodes at x 1, z 150 (half way to far), 250 (beyond far), -15 (half way to near max), -30 (beyond
    // near max), 50 (neither mid-far nor near)
    void Build()
    {
        StartPreview();
        GameObject go = new GameObject("BGScene");
        go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Transform level = new GameObject("Level").transform;
        level.parent = new GameObject("BG").transform;
        level.parent.parent = go.transform;
        mNodes = new[] { 150f, 250f, -15f, -30f, 50f }.Select(z =>
        {
            Transform node = new GameObject("Node").transform;
            node.parent = level;
            node.position = new Vector3(1f, 0f, z);
            return node;
        }).ToArray();
        mEmu = go.AddComponent<ViewDepthEmulator>();
        mEmu._mainCamera = mCamera;
        // This runs after the nodes are built, so the Level nodes are found.
        mEmu.FindBGSceneNode();
    }

    string Xs()
    {
        return string.Join(" ", mNodes.Select(n => n.position.x.ToString("0.00")));
    }

    // job 14: no arrow, no move; the right arrow moves the camera rig by deltaTime * _cameraSpeed (0.5 * 5), mid-far
    // nodes along by their depth's share of mid..far, near ones against it by their share of near min..max; the left
    // arrow brings all back
    [Fact]
    public void ArrowKeysMoveCameraAndBackground()
    {
        Build();
        // This frame sets the 0.5s deltaTime used by the arrow steps below.
        EngineHost.RunFrame(0.5f);
        mEmu.UpdateEmulation();
        Assert.Equal(0f, mCamera.transform.parent.position.x);
        EngineHost.HoldKey(KeyCode.RightArrow, true);
        mEmu.UpdateEmulation();
        Assert.Equal(2.5f, mCamera.transform.parent.position.x);
        // The rig moves 2.5: z 150 moves 1 + 1.25 = 2.25, z 250 moves the full 3.5, z -15 moves 1
        // - 1.25 = -0.25, z -30 moves the full -1.5, and z 50 stays.
        Assert.Equal("2.25 3.50 -0.25 -1.50 1.00", Xs());
        EngineHost.HoldKey(KeyCode.RightArrow, false);
        EngineHost.HoldKey(KeyCode.LeftArrow, true);
        mEmu.UpdateEmulation();
        Assert.Equal("1.00 1.00 1.00 1.00 1.00", Xs());
    }

    // Emulate(x) puts the rig at x; ComputeOriginalXByCurrentXZ(x) takes nodes moved by hand at camera x as their new
    // originals, which Reset restores (Reset(false) leaving the rig) and Emulate offsets; a node of neither kind stays
    [Fact]
    public void EmulateRebaseAndReset()
    {
        Build();
        mEmu.Emulate(4f);
        // At rig x 4: 1 + 2 = 3, 1 + 4 = 5, 1 - 2 = -1, 1 - 4 = -3.
        Assert.Equal("3.00 5.00 -1.00 -3.00 1.00", Xs());
        mNodes[0].position += new Vector3(1f, 0f, 0f);
        mNodes[2].position += new Vector3(2f, 0f, 0f);
        // The new originals are 4 - 2 = 2 and 1 + 2 = 3; the unmoved nodes rebase to their old 1.
        mEmu.ComputeOriginalXByCurrentXZ(4f);
        // This node moves after the rebase and is of neither kind, so Reset keeps its 2.
        mNodes[4].position += new Vector3(1f, 0f, 0f);
        mEmu.Reset();
        Assert.Equal(0f, mCamera.transform.parent.position.x);
        Assert.Equal("2.00 1.00 3.00 1.00 2.00", Xs());
        mEmu.Emulate(4f);
        // 2 + 2 = 4 and 3 - 2 = 1 from the rebased originals.
        Assert.Equal("4.00 5.00 1.00 -3.00 2.00", Xs());
        mEmu.Reset(false);
        Assert.Equal(4f, mCamera.transform.parent.position.x);
        Assert.Equal("2.00 1.00 3.00 1.00 2.00", Xs());
    }
}
