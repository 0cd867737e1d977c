// Stand-in for the asset-store InspectorButton: marks a bool field to be drawn as an editor button that
// calls the named method; editor-only, so nothing runs here.
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class InspectorButtonAttribute : PropertyAttribute {
    public readonly string MethodName;
    public InspectorButtonAttribute(string methodName) { MethodName = methodName; }
}
