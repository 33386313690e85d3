// Stand-in for NetOffice's core (NetOffice.dll): COMObject, Settings and Factory, over an in-memory Excel model.
using System;
using System.Collections.Generic;

namespace NetOffice
{
    /// <summary>Base of every object-model wrapper. Here it wraps an in-memory object, not a COM proxy.</summary>
    public class COMObject : IDisposable
    {
        private readonly List<COMObject> _children = new List<COMObject>();

        public COMObject() { }

        public COMObject(COMObject parentObject, object comProxy)
        {
            ParentObject = parentObject;
            UnderlyingObject = comProxy;
            parentObject?.AddChild(this);
        }

        public COMObject ParentObject { get; private set; }
        public object UnderlyingObject { get; protected set; }
        public bool IsDisposed { get; private set; }
        public bool IsCurrentlyDisposing { get; private set; }

        public event Action<COMObject> OnDispose;

        internal void AddChild(COMObject child)
        {
            lock (_children) _children.Add(child);
        }

        public void DisposeChildInstances()
        {
            COMObject[] children;
            lock (_children) { children = _children.ToArray(); _children.Clear(); }
            foreach (var child in children) child.Dispose();
        }

        public virtual void Dispose()
        {
            if (IsDisposed || IsCurrentlyDisposing) return;
            IsCurrentlyDisposing = true;
            OnDispose?.Invoke(this);
            DisposeChildInstances();
            ParentObject?.RemoveChild(this);
            IsCurrentlyDisposing = false;
            IsDisposed = true;
        }

        private void RemoveChild(COMObject child)
        {
            lock (_children) _children.Remove(child);
        }
    }

    /// <summary>Global switches of the wrapper library.</summary>
    public static class Settings
    {
        /// <summary>When false, no wrapper raises its events.</summary>
        public static bool EnableEvents { get; set; } = true;
    }

    /// <summary>Wrapper type registry; the in-memory model needs no registration.</summary>
    public static class Factory
    {
        public static bool IsInitialized { get; private set; }
        public static void Initialize() { IsInitialized = true; }
    }
}
