// Stand-in for SharpDX.Toolkit.Graphics buffers and vertex layouts (not served by any registry).
// DirectX is a renderer and a device and is not rebuilt here: buffers live on the device, so making
// or filling one throws NotSupportedException. A vertex layout is plain data and is kept.
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SharpDX.Toolkit.Graphics
{
    public enum PrimitiveType
    {
        PointList,
        LineList,
        LineStrip,
        TriangleList,
    }

    public enum SetDataOptions
    {
        Discard,
    }

    public class Buffer : Component
    {
        private Buffer()
        {
        }

        public int ElementCount { get; private set; }

        public void SetData<T>(T[] fromData, int startIndex, int elementCount, int offsetInBytes, SetDataOptions options) where T : struct
        {
            throw StandIn.NoDevice();
        }

        public static class Vertex
        {
            public static Buffer New<T>(GraphicsDevice device, T[] value, ResourceUsage usage) where T : struct
            {
                throw StandIn.NoDevice();
            }
        }

        public static class Index
        {
            public static Buffer New<T>(GraphicsDevice device, T[] value, ResourceUsage usage) where T : struct
            {
                throw StandIn.NoDevice();
            }
        }
    }

    /// <summary>
    /// One vertex attribute: semantic name and format.
    /// </summary>
    public struct VertexElement
    {
        private readonly string semanticName;
        private readonly Format format;

        public VertexElement(string semanticName, Format format)
        {
            this.semanticName = semanticName;
            this.format = format;
        }
    }

    /// <summary>
    /// The attributes of the vertices read from one buffer slot.
    /// </summary>
    public class VertexInputLayout
    {
        private readonly int slot;
        private readonly VertexElement[] elements;

        private VertexInputLayout(int slot, VertexElement[] elements)
        {
            this.slot = slot;
            this.elements = elements;
        }

        public static VertexInputLayout New(int slot, params VertexElement[] elements)
        {
            return new VertexInputLayout(slot, elements);
        }
    }
}
