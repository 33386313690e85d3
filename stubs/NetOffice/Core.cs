// Stand-in for NetOffice's core (NetOffice.dll): COMObject, Settings and Factory, over an in-memory Excel model.
using System;

namespace NetOffice
{
    /// <summary>Base of every object-model wrapper. Here the wrappers stand over in-memory objects and hold no COM
    /// proxies, so disposing one only marks it disposed and there are no child proxies to release.</summary>
    public class COMObject : IDisposable
    {
        public COMObject(COMObject parentObject, object comProxy) { }

        public bool IsDisposed { get; private set; }
        public bool IsCurrentlyDisposing => false;

        public void DisposeChildInstances() { }

        public virtual void Dispose() => IsDisposed = true;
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
        public static void Initialize() { }
    }
}
