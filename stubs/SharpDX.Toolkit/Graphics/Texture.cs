// Stand-in for SharpDX.Toolkit.Graphics textures (not served by any registry). DirectX is a
// renderer and a device and is not rebuilt here: textures live on the device, so making or using
// one throws NotSupportedException. Only the members RenderingEngineDX calls are declared.
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SharpDX.Toolkit.Graphics
{
    [Flags]
    public enum TextureFlags
    {
        None = 0,
        ShaderResource = BindFlags.ShaderResource,
        RenderTarget = BindFlags.RenderTarget,
    }

    public enum DepthFormat
    {
        None = 0,
        Depth32,
        D32_Float,
    }

    /// <summary>
    /// A DXGI format, with the named formats the renderer asks for.
    /// </summary>
    public struct PixelFormat
    {
        private readonly Format format;

        private PixelFormat(Format format)
        {
            this.format = format;
        }

        public static readonly PixelFormat B8G8R8A8_UNorm = new PixelFormat(Format.B8G8R8A8_UNorm);

        public static readonly PixelFormat R8G8B8A8_UNorm = new PixelFormat(Format.R8G8B8A8_UNorm);

        public static class B8G8R8A8
        {
            public static readonly PixelFormat UNorm = new PixelFormat(Format.B8G8R8A8_UNorm);
        }

        public static class R32G32B32A32
        {
            public static readonly PixelFormat Float = new PixelFormat(Format.R32G32B32A32_Float);
        }

        public static implicit operator Format(PixelFormat from)
        {
            return from.format;
        }
    }

    public abstract class Texture : Component
    {
        public int Width { get; protected set; }

        public int Height { get; protected set; }

        public int Depth { get; protected set; }

        public PixelFormat Format { get; protected set; }

        public static implicit operator SharpDX.Direct3D11.Resource(Texture from)
        {
            throw StandIn.NoDevice();
        }

        /// <summary>
        /// A CPU-readable copy of this texture.
        /// </summary>
        public Texture ToStaging()
        {
            throw StandIn.NoDevice();
        }

        public void SetData(GraphicsDevice device, DataPointer fromData, int arraySlice = 0, int mipSlice = 0)
        {
            throw StandIn.NoDevice();
        }

        public void SetData<T>(T[] fromData, int arraySlice = 0, int mipSlice = 0) where T : struct
        {
            throw StandIn.NoDevice();
        }
    }

    public class Texture2D : Texture
    {
        private Texture2D()
        {
        }

        public static Texture2D New(GraphicsDevice device, int width, int height, PixelFormat format, TextureFlags flags, int arraySize, ResourceUsage usage)
        {
            throw StandIn.NoDevice();
        }
    }

    public class Texture3D : Texture
    {
        private Texture3D()
        {
        }

        public static Texture3D New<T>(GraphicsDevice device, int width, int height, int depth, PixelFormat format, T[] textureData, TextureFlags flags, ResourceUsage usage) where T : struct
        {
            throw StandIn.NoDevice();
        }
    }

    public class RenderTarget2D : Texture
    {
        private RenderTarget2D()
        {
        }

        /// <summary>
        /// Fills in the description of a 2D render target; no device is needed for that.
        /// </summary>
        public static Texture2DDescription CreateDescription(GraphicsDevice device, int width, int height, PixelFormat format, TextureFlags textureFlags, int mipCount)
        {
            return new Texture2DDescription()
            {
                Width = width,
                Height = height,
                MipLevels = mipCount,
                ArraySize = 1,
                Format = format,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                BindFlags = (BindFlags)textureFlags,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None
            };
        }

        public static RenderTarget2D New(GraphicsDevice device, Texture2DDescription description)
        {
            throw StandIn.NoDevice();
        }

        public static implicit operator RenderTargetView(RenderTarget2D from)
        {
            throw StandIn.NoDevice();
        }
    }

    public class DepthStencilBuffer : Texture
    {
        private DepthStencilBuffer()
        {
        }

        public static DepthStencilBuffer New(GraphicsDevice device, int width, int height, DepthFormat format)
        {
            throw StandIn.NoDevice();
        }
    }
}
