/*
 * Attribute that puts a display label on a field for the inspector; it holds only the label text
 * and draws nothing itself.
 */
using System;
using UnityEngine;

namespace UnityExtension
{
    // 检视面板中字段显示的名字
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class LabelNameAttribute : PropertyAttribute
    {
        public readonly string label;

        public LabelNameAttribute(string label)
        {
            this.label = label;
        }
    }
}
