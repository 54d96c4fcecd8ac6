// Stand-in for FullInspector: base classes and attributes. Scenes here are built in code and
// Instantiate copies the fields, so there is no stored state for it to restore.
using System;
using UnityEngine;

namespace FullInspector
{
    public class FullSerializerSerializer { }

    public class BaseBehavior<TSerializer> : MonoBehaviour
    {
        protected virtual void Awake() { }
    }

    public class BaseScriptableObject<TSerializer> : ScriptableObject { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ShowInInspectorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class InspectorButtonAttribute : Attribute { }
}

namespace FullInspector.Internal
{
    public static class fiSerializationManager
    {
        /// <summary>Restores the fields Unity cannot serialize; nothing is stored here.</summary>
        public static void OnUnityObjectAwake<TSerializer>(BaseBehavior<TSerializer> obj) { }
    }
}
