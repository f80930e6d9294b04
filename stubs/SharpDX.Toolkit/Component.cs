// Stand-in for SharpDX.Toolkit (not served by any registry). DirectX is a renderer and a device and
// is not rebuilt here: this holds only what RenderingEngineDX calls.
using System;

namespace SharpDX.Toolkit
{
    /// <summary>
    /// Base of the Toolkit's graphics objects; callers only dispose them.
    /// </summary>
    public abstract class Component : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// The one error every stand-in member that needs a Direct3D 11 device gives.
    /// </summary>
    internal static class StandIn
    {
        public static NotSupportedException NoDevice()
        {
            return new NotSupportedException("SharpDX.Toolkit stand-in: no Direct3D 11 device here (DirectX needs Windows).");
        }
    }
}
