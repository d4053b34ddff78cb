/*
 * Helpers for Unity scripts. An attribute stores a field's allowed range and a slider range that
 * is widened by one step when the allowed range overflows the nominal one. Stateless extension
 * methods cover vector distance and swizzling, bounds and rect tests, adding and removing
 * components, hierarchy walking and clean-up, and delayed actions. The methods that destroy
 * objects rely on Unity's deferred Destroy, so removed components and children still exist until
 * the frame ends.
 */
using UnityEngine;
using System.Collections;
using System;

namespace UnityExtension
{

    /// <summary>
    /// Field attribute carrying a range; the label goes to the LabelNameAttribute base.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class MinMaxRangeAttribute : LabelNameAttribute
    {

        /// <summary>
        /// The nominal left..right range is split into this many steps, and one step is the margin
        /// added to the slider when min or max fall outside that range.
        /// </summary>
        const float SLIDER_STEP_NUM = 50f;

        /// <summary>
        /// rangeLeft and rangeRight come from left and right, and rangeMin and rangeMax from min
        /// and max; the forms without min and max set both pairs to the same values.
        /// </summary>
        public readonly float rangeLeft;
        public readonly float rangeRight;

        public readonly float rangeMin;
        public readonly float rangeMax;

        public readonly float sliderLeft;
        public readonly float sliderRight;

        public MinMaxRangeAttribute(int left, int right) : this(left, right, left, right, null) { }

        public MinMaxRangeAttribute(int left, int right, string label) : this(left, right, left, right, label) { }

        public MinMaxRangeAttribute(int left, int right, int min, int max) : this(left, right, min, max, null) { }

        /// <summary>
        /// Example: left 0, right 100, min -10, max 100 gives stepSize 2, so sliderLeft =
        /// FloorToInt(-2) = -2, and sliderRight stays 100 because max does not exceed right.
        /// </summary>
        public MinMaxRangeAttribute(int left, int right, int min, int max, string label)
            : base(label)
        {
            rangeLeft = left;
            rangeRight = right;
            rangeMin = min;
            rangeMax = max;
            var stepSize = (right - left) / SLIDER_STEP_NUM;
            sliderLeft = min < left ? Mathf.FloorToInt(left - stepSize) : left;
            sliderRight = max > right ? Mathf.CeilToInt(right + stepSize) : right;
        }

        public MinMaxRangeAttribute(float left, float right) : this(left, right, left, right, null) { }

        public MinMaxRangeAttribute(float left, float right, string label) : this(left, right, left, right, label) { }

        public MinMaxRangeAttribute(float left, float right, float min, float max) : this(left, right, min, max, null) { }

        /// <summary>
        /// Same as the int form but with Floor and Ceil returning floats; for left 0, right 1, min
        /// -0.5 the step is 0.02 and sliderLeft = Floor(-0.02) = -1, so the margin rounds out to a
        /// whole number.
        /// </summary>
        public MinMaxRangeAttribute(float left, float right, float min, float max, string label)
            : base(label)
        {
            rangeLeft = left;
            rangeRight = right;
            rangeMin = min;
            rangeMax = max;
            var stepSize = (right - left) / SLIDER_STEP_NUM;
            sliderLeft = min < left ? Mathf.Floor(left - stepSize) : left;
            sliderRight = max > right ? Mathf.Ceil(right + stepSize) : right;
        }

    }

    public static class RuntimeExtension
    {

        #region SHORTCUT MATH METHODS

        /// <summary>
        /// Squared Euclidean distance; it skips the square root, so it suits comparing against a
        /// squared threshold.
        /// </summary>
        public static float DistanceSquared(this Vector2 v1, Vector2 v2)
        {
            var dx = v1.x - v2.x;
            var dy = v1.y - v2.y;
            return dx * dx + dy * dy;
        }

        public static float DistanceSquared(this Vector3 v1, Vector3 v2)
        {
            var dx = v1.x - v2.x;
            var dy = v1.y - v2.y;
            var dz = v1.z - v2.z;
            return dx * dx + dy * dy + dz * dz;
        }

        public static float DistanceSquared(this Vector4 v1, Vector4 v2)
        {
            var dx = v1.x - v2.x;
            var dy = v1.y - v2.y;
            var dz = v1.z - v2.z;
            var dw = v1.w - v2.w;
            return dx * dx + dy * dy + dz * dz + dw * dw;
        }

        /// <summary>
        /// The ToVector2 forms keep the two named axes and drop the third.
        /// </summary>
        public static Vector2 ToVector2XY(this Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static Vector2 ToVector2XZ(this Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        public static Vector2 ToVector2YZ(this Vector3 v)
        {
            return new Vector2(v.y, v.z);
        }

        /// <summary>
        /// The ToVector3 forms set the missing axis to 0; ToVector3XZ puts y into z, the
        /// ground-plane layout.
        /// </summary>
        public static Vector3 ToVector3XY(this Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
        }

        public static Vector3 ToVector3XZ(this Vector2 v)
        {
            return new Vector3(v.x, 0, v.y);
        }

        public static Vector3 ToVector3YZ(this Vector2 v)
        {
            return new Vector3(0, v.x, v.y);
        }

        /// <summary>
        /// Vectors are structs, so each Set method returns a modified copy that the caller must
        /// assign.
        /// </summary>
        public static Vector2 SetX(this Vector2 v, float x)
        {
            return new Vector2(x, v.y);
        }
        public static Vector2 SetY(this Vector2 v, float y)
        {
            return new Vector2(v.x, y);
        }

        public static Vector3 SetX(this Vector3 v, float x)
        {
            return new Vector3(x, v.y, v.z);
        }
        public static Vector3 SetY(this Vector3 v, float y)
        {
            return new Vector3(v.x, y, v.z);
        }
        public static Vector3 SetZ(this Vector3 v, float z)
        {
            return new Vector3(v.x, v.y, z);
        }

        public static Vector4 SetX(this Vector4 v, float x)
        {
            return new Vector4(x, v.y, v.z, v.w);
        }
        public static Vector4 SetY(this Vector4 v, float y)
        {
            return new Vector4(v.x, y, v.z, v.w);
        }
        public static Vector4 SetZ(this Vector4 v, float z)
        {
            return new Vector4(v.x, v.y, z, v.w);
        }
        public static Vector4 SetW(this Vector4 v, float w)
        {
            return new Vector4(v.x, v.y, v.z, w);
        }

        /// <summary>
        /// True when b2 lies fully inside b1 on every axis; the comparisons are inclusive, so
        /// touching faces count as inside.
        /// </summary>
        public static bool Contains(this Bounds b1, Bounds b2)
        {
            var lb = b1.min;
            var rt = b1.max;
            var lb2 = b2.min;
            var rt2 = b2.max;
            return lb2.x >= lb.x && rt2.x <= rt.x
                && lb2.y >= lb.y && rt2.y <= rt.y
                && lb2.z >= lb.z && rt2.z <= rt.z;
        }

        /// <summary>
        /// Maps the rect's centre onto the XZ plane: the rect's x becomes world x, its y becomes
        /// world z, and y is 0.
        /// </summary>
        public static Vector3 Center(this Rect r)
        {
            return new Vector3(r.xMax - r.width * 0.5f, 0, r.yMax - r.height * 0.5f);
        }

        /// <summary>
        /// Containing or Includes given rectangle
        /// </summary>
        public static bool Contains(this Rect r1, Rect r2)
        {
            // Treats y as a rect's top edge with height extending downward: r2 must start at or
            // right of r1.x, end at or left of r1's right edge, have its top at or below r1.y and
            // its bottom at or above r1.y - r1.height, all inclusive.
            return r1.x <= r2.x && r2.x + r2.width <= r1.x + r1.width
                && r2.y <= r1.y && r2.y - r2.height >= r1.y - r1.height;
        }

        /// <summary>
        /// Intersection
        /// </summary>
        public static bool Intersects(this Rect r1, Rect r2)
        {
            // Uses the same downward-y convention as Contains; the comparisons are strict, so
            // rects that only share an edge do not intersect.
            return r2.x < r1.x + r1.width && r1.x < r2.x + r2.width
                && r2.y > r1.y - r1.height && r1.y > r2.y - r2.height;
        }
        #endregion

        #region SHORTCUT COMPONENT METHODS

        /// <summary>
        /// Returns the existing T when there is one, so a call adds at most one component.
        /// </summary>
        public static T AddComponentIfNotExist<T>(this GameObject go) where T : Component
        {
            var comp = go.GetComponent<T>();
            if (comp == null)
            {
                comp = go.AddComponent<T>();
            }
            return comp;
        }

        public static void RemoveComponent<T>(this GameObject go) where T : Component
        {
            // Destroys only the first T found; Destroy is deferred, so GetComponent<T> still
            // returns it until the frame ends.
            var comp = go.GetComponent<T>();
            if (comp != null)
            {
                GameObject.Destroy(comp);
            }
        }

        public static void RemoveComponentsInChildren<T>(this GameObject go, bool includeInactive) where T : Component
        {
            // includeInactive also reaches components on inactive children; components on go
            // itself are included because GetComponentsInChildren searches go too.
            var comps = go.GetComponentsInChildren<T>(includeInactive);
            for (int i = 0, imax = comps != null ? comps.Length : 0; i < imax; i++)
            {
                GameObject.Destroy(comps[i]);
            }
        }

        #endregion

        #region SHORTCUT GAMEOBJECT / TRANSFORM METHODS

        /// <summary>
        /// Sets the layer on go and then, depth first, on every descendant; the childCount check
        /// ends recursion at leaves.
        /// </summary>
        public static void SetLayer(this GameObject go, int layer)
        {
            go.layer = layer;

            if (go.transform.childCount == 0)
                return;

            var tf = go.transform;
            for (int i = 0; i < tf.childCount; i++)
            {
                tf.GetChild(i).gameObject.SetLayer(layer);
            }
        }

        /// <summary>
        /// Resets local position and rotation; scale is reset to one only when withScale is true.
        /// </summary>
        public static void ClearLocal(this Transform tf, bool withScale = false)
        {
            tf.localPosition = Vector3.zero;
            tf.localRotation = Quaternion.identity;
            if (withScale)
            {
                tf.localScale = Vector3.one;
            }
        }

        public static void SetParentAndClearLocal(this Transform tf, Transform parent, bool withScale = false)
        {
            // Assigning Transform.parent keeps the world pose, so the local values are cleared
            // afterwards to snap tf onto the parent's origin.
            tf.parent = parent;
            ClearLocal(tf, withScale);
        }

        // Recursively find the transform matching the given name from parent transform
        public static Transform FindInChildren(this Transform tf, string name)
        {
            // Checks direct children by name first, then searches each child's subtree in order
            // and returns the first match; a null tf or a leaf yields null.
            if (tf != null && tf.childCount > 0)
            {
                var child = tf.FindChild(name);
                if (child != null)
                {
                    return child;
                }
                else
                {
                    for (int i = 0; i < tf.childCount; i++)
                    {
                        child = FindInChildren(tf.GetChild(i), name);
                        if (child != null)
                        {
                            return child;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Destroys the children.
        /// </summary>
        /// <param name="tf">Transform.</param>
        public static void DestroyChildren(this Transform tf)
        {
            // Walks backwards because detaching a child removes it from the list, and going
            // forwards would skip children. Detaching first makes childCount drop at once, since
            // Destroy only takes effect at the end of the frame.
            for (int i = tf.childCount - 1; i >= 0; i--)
            {
                var child = tf.GetChild(i);
                child.parent = null;
                GameObject.Destroy(child.gameObject);
            }
        }

        #endregion

        #region DELAY ACTION
        /// <summary>
        /// Delay the specified time in seconds then excute the specified action.
        /// </summary>
        /// <param name="delay">Delay.</param>
        /// <param name="act">Act.</param>
        public static void DelayAction(this MonoBehaviour mb, float delay, Action act)
        {
            // A null action starts no coroutine; the coroutine runs on mb and stops with that
            // behaviour's coroutines.
            if (act != null)
                mb.StartCoroutine(DelayActionCoroutine(delay, act));
        }

        static IEnumerator DelayActionCoroutine(float delay, Action act)
        {
            // WaitForSeconds follows scaled time, so a timeScale of 0 holds the action back.
            yield return new WaitForSeconds(delay);
            act();
        }
        #endregion

    }

}
