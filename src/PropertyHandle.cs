/*
 * Component holding four serialized values and no behaviour of its own.
 */
using UnityEngine;

public class PropertyHandle : MonoBehaviour
{
    public Object targetObject;
    public string propertyPath;
    public Object fxObj;
    public float duration;
}
