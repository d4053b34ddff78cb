using UnityEngine;
using UnityExtension;
using Xunit;

// Job 16: RuntimeExtension's helpers and MinMaxRangeAttribute's slider bounds.
public class UnityExtensionTests : SceneTest
{
    class Host : MonoBehaviour
    {
    }

    // job 16, the maths: squared distances, swizzles to and from Vector2, the Set* copies
    [Fact]
    public void VectorHelpers()
    {
        Vector3 v = new Vector3(1f, 2f, 3f);
        // 3 squared plus 4 squared is 25; the Vector4 case below is 9 + 16 + 0 + 4 = 29.
        Assert.Equal(25f, v.DistanceSquared(new Vector3(4f, 6f, 3f)));
        Assert.Equal(25f, new Vector2(1f, 2f).DistanceSquared(new Vector2(4f, 6f)));
        Assert.Equal(29f, new Vector4(1f, 2f, 3f, 4f).DistanceSquared(new Vector4(4f, 6f, 3f, 6f)));
        Assert.Equal(new[] { new Vector2(1f, 2f), new Vector2(1f, 3f), new Vector2(2f, 3f) }, new[] { v.ToVector2XY(), v.ToVector2XZ(), v.ToVector2YZ() });
        Vector2 w = new Vector2(1f, 2f);
        Assert.Equal(new[] { new Vector3(1f, 2f, 0f), new Vector3(1f, 0f, 2f), new Vector3(0f, 1f, 2f) }, new[] { w.ToVector3XY(), w.ToVector3XZ(), w.ToVector3YZ() });
        Assert.Equal(new[] { new Vector2(9f, 2f), new Vector2(1f, 9f) }, new[] { w.SetX(9f), w.SetY(9f) });
        Assert.Equal(new[] { new Vector3(9f, 2f, 3f), new Vector3(1f, 9f, 3f), new Vector3(1f, 2f, 9f) }, new[] { v.SetX(9f), v.SetY(9f), v.SetZ(9f) });
        Vector4 q = new Vector4(1f, 2f, 3f, 4f);
        Assert.Equal(new[] { new Vector4(9f, 2f, 3f, 4f), new Vector4(1f, 9f, 3f, 4f), new Vector4(1f, 2f, 9f, 4f), new Vector4(1f, 2f, 3f, 9f) }, new[] { q.SetX(9f), q.SetY(9f), q.SetZ(9f), q.SetW(9f) });
    }

    // Bounds.Contains with shared faces; a Rect's Center on the xz plane; Rect.Contains and Intersects with y its top
    // and height going down (r covers x 0..10, y 10 down to 0)
    [Fact]
    public void BoundsAndRectHelpers()
    {
        Bounds b = new Bounds(Vector3.zero, new Vector3(4f, 4f, 4f));
        Assert.True(b.Contains(new Bounds(new Vector3(1f, 1f, 1f), new Vector3(2f, 2f, 2f))));
        // A box at z 1.5 of size 2 reaches 2.5, past b's face at 2.
        Assert.False(b.Contains(new Bounds(new Vector3(0f, 0f, 1.5f), new Vector3(2f, 2f, 2f))));
        // The Rect's y becomes z: x is 1 + 4/2 = 3, z is 2 + 6/2 = 5, and y is 0.
        Assert.Equal(new Vector3(3f, 0f, 5f), new Rect(1f, 2f, 4f, 6f).Center());
        Rect r = new Rect(0f, 10f, 10f, 10f);
        // This Rect covers y 8 down to 0 across the full width, sharing r's edges.
        Assert.True(r.Contains(new Rect(0f, 8f, 10f, 8f)));
        // x reaches 11, past 10.
        Assert.False(r.Contains(new Rect(8f, 8f, 3f, 3f)));
        // y runs down to -2, below 0.
        Assert.False(r.Contains(new Rect(2f, 1f, 3f, 3f)));
        Assert.True(r.Intersects(new Rect(8f, 8f, 3f, 3f)));
        // Only touching r's edge at x 10 is not an intersection; the same goes for the top edge at
        // y 10 below.
        Assert.False(r.Intersects(new Rect(10f, 8f, 3f, 3f)));
        Assert.False(r.Intersects(new Rect(2f, 13f, 3f, 3f)));
    }

    // the component helpers: add only once; remove the object's own; remove down the tree, inactive ones on request
    [Fact]
    public void ComponentHelpers()
    {
        GameObject go = new GameObject("A"), child = new GameObject("B");
        child.transform.parent = go.transform;
        // The child is inactive, so the call with false leaves its renderer.
        child.SetActive(false);
        child.AddComponent<MeshRenderer>();
        MeshRenderer r = go.AddComponentIfNotExist<MeshRenderer>();
        Assert.Same(r, go.AddComponentIfNotExist<MeshRenderer>());
        go.RemoveComponent<MeshRenderer>();
        Assert.Null(go.GetComponent<MeshRenderer>());
        Assert.Single(go.GetComponentsInChildren<MeshRenderer>(true));
        go.RemoveComponentsInChildren<MeshRenderer>(false);
        Assert.Single(go.GetComponentsInChildren<MeshRenderer>(true));
        go.RemoveComponentsInChildren<MeshRenderer>(true);
        Assert.Empty(go.GetComponentsInChildren<MeshRenderer>(true));
    }

    // layers down the tree; parent and clear local placement (scale on request); find a deep child; destroy children
    [Fact]
    public void LayerAndChildHelpers()
    {
        GameObject root = new GameObject("R"), a = new GameObject("A"), deep = new GameObject("D");
        a.transform.parent = root.transform;
        deep.transform.parent = a.transform;
        root.SetLayer(5);
        Assert.Equal(new[] { 5, 5, 5 }, new[] { root.layer, a.layer, deep.layer });
        Transform t = new GameObject("T").transform;
        t.localPosition = new Vector3(1f, 2f, 3f);
        t.localRotation = Quaternion.Euler(0f, 90f, 0f);
        t.localScale = new Vector3(2f, 2f, 2f);
        root.transform.localPosition = new Vector3(10f, 0f, 0f);
        t.SetParentAndClearLocal(root.transform);
        // The position lands on the root's (10, 0, 0) once the local position is cleared; the
        // scale of 2 stays without the flag.
        Assert.Equal(new Vector3(10f, 0f, 0f), t.position);
        Assert.Equal(Quaternion.identity, t.localRotation);
        Assert.Equal(new Vector3(2f, 2f, 2f), t.localScale);
        t.ClearLocal(true);
        Assert.Equal(Vector3.one, t.localScale);
        Assert.Same(deep.transform, root.transform.FindInChildren("D"));
        Assert.Null(root.transform.FindInChildren("X"));
        root.transform.DestroyChildren();
        Assert.Equal(0, root.transform.childCount);
        // Destroyed objects compare equal to null in Unity.
        Assert.True(a == null && deep == null);
    }

    // DelayAction runs the action once the frames have passed the delay; a null action starts nothing
    [Fact]
    public void DelayActionRunsAfterItsDelay()
    {
        Host host = new GameObject("H").AddComponent<Host>();
        int runs = 0;
        host.DelayAction(0.5f, () => ++runs);
        host.DelayAction(0.1f, null);
        EngineHost.RunFrame(0.25f);
        Assert.Equal(0, runs);
        // The total 0.5s reaches the delay, and the action runs once.
        EngineHost.RunFrame(0.25f);
        Assert.Equal(1, runs);
    }

    // the slider runs over left..right, widened by a fiftieth of it (floored, ceiled) on the side that min or max passes
    [Theory]
    [InlineData(true, 0f, 100f, -10f, 200f, -2f, 102f)]
    [InlineData(true, 0f, 5f, 0f, 5f, 0f, 5f)]
    [InlineData(false, -1.5f, 2.5f, -3f, 4f, -2f, 3f)]
    [InlineData(false, 0.1f, 2f, 0.1f, 2f, 0.1f, 2f)]
    public void MinMaxRangeSliderBounds(bool ints, float left, float right, float min, float max, float sliderLeft, float sliderRight)
    {
        MinMaxRangeAttribute a = ints ? new MinMaxRangeAttribute((int)left, (int)right, (int)min, (int)max) : new MinMaxRangeAttribute(left, right, min, max);
        Assert.Equal(sliderLeft, a.sliderLeft);
        Assert.Equal(sliderRight, a.sliderRight);
    }
}
