// Stand-in for SharpDX.Toolkit.Graphics (not served by any registry). DirectX is a renderer and a
// device and is not rebuilt here: creating the device throws NotSupportedException, so the program
// runs up to the device and no further. Only the members RenderingEngineDX calls are declared.
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace SharpDX.Toolkit.Graphics
{
    public class GraphicsDevice : Component
    {
        private GraphicsDevice()
        {
        }

        /// <summary>
        /// Throws instead of creating a Direct3D 11 device as SharpDX.Toolkit does, so no
        /// GraphicsDevice is ever made here.
        /// </summary>
        public static GraphicsDevice New(DriverType type, DeviceCreationFlags flags, params FeatureLevel[] featureLevels)
        {
            throw StandIn.NoDevice();
        }

        public GraphicsPresenter Presenter { get; set; }

        /// <summary>
        /// BlendStates, SamplerStates and DepthStencilStates are never set in this class and stay
        /// null, where the Toolkit's device fills them with its built-in states.
        /// </summary>
        public BlendStateCollection BlendStates { get; private set; }

        public SamplerStateCollection SamplerStates { get; private set; }

        public DepthStencilStateCollection DepthStencilStates { get; private set; }

        /// <summary>
        /// Throws instead of giving the underlying Direct3D 11 device, as does the next conversion
        /// for the immediate context.
        /// </summary>
        public static implicit operator Device(GraphicsDevice from)
        {
            throw StandIn.NoDevice();
        }

        public static implicit operator DeviceContext(GraphicsDevice from)
        {
            throw StandIn.NoDevice();
        }

        public void Clear(Color4 color)
        {
            throw StandIn.NoDevice();
        }

        public void Copy(Texture source, Texture destination)
        {
            throw StandIn.NoDevice();
        }

        public void SetViewport(ViewportF viewport)
        {
            throw StandIn.NoDevice();
        }

        public void SetRenderTargets(DepthStencilBuffer depthStencilBuffer, params RenderTargetView[] renderTargetViews)
        {
            throw StandIn.NoDevice();
        }

        public void ResetShaderStages()
        {
            throw StandIn.NoDevice();
        }

        public void SetBlendState(BlendState blendState)
        {
            throw StandIn.NoDevice();
        }

        public void SetRasterizerState(RasterizerState rasterizerState)
        {
            throw StandIn.NoDevice();
        }

        public void SetDepthStencilState(DepthStencilState depthStencilState)
        {
            throw StandIn.NoDevice();
        }

        public void SetVertexBuffer(int slot, Buffer vertexBuffer, int vertexStride, int offsetInBytes = 0)
        {
            throw StandIn.NoDevice();
        }

        public void SetVertexInputLayout(VertexInputLayout inputLayout)
        {
            throw StandIn.NoDevice();
        }

        public void SetIndexBuffer(Buffer indexBuffer, bool is32Bit, int offset = 0)
        {
            throw StandIn.NoDevice();
        }

        public void Draw(PrimitiveType primitiveType, int vertexCount, int startVertexLocation = 0)
        {
            throw StandIn.NoDevice();
        }

        public void DrawIndexed(PrimitiveType primitiveType, int indexCount, int startIndexLocation = 0, int baseVertexLocation = 0)
        {
            throw StandIn.NoDevice();
        }
    }

    /// <summary>
    /// Shows the back buffer; MonolithDX presents through it every frame.
    /// </summary>
    public abstract class GraphicsPresenter : Component
    {
        public RenderTarget2D BackBuffer { get; protected set; }

        public DepthStencilBuffer DepthStencilBuffer { get; protected set; }

        public ViewportF DefaultViewport { get; protected set; }

        /// <summary>
        /// Present and Resize throw instead of showing or resizing the back buffer, and this class
        /// never sets BackBuffer, DepthStencilBuffer or DefaultViewport.
        /// </summary>
        public void Present()
        {
            throw StandIn.NoDevice();
        }

        public void Resize(int width, int height, DXGI.Format format)
        {
            throw StandIn.NoDevice();
        }
    }

    /// <summary>
    /// Presents into a render target that the WPF element shows.
    /// </summary>
    public class RenderTargetGraphicsPresenter : GraphicsPresenter
    {
        public RenderTargetGraphicsPresenter(GraphicsDevice device, Texture2DDescription renderTargetDescription, DepthFormat depthFormat, bool allowFormatAutoConvert, bool disposeRenderTarget)
        {
            throw StandIn.NoDevice();
        }
    }

    public class BlendState : Component
    {
        private BlendState()
        {
        }

        public static BlendState New(GraphicsDevice device, BlendOption sourceBlend, BlendOption destinationBlend, BlendOperation blendOperation, BlendOption sourceAlphaBlend, BlendOption destinationAlphaBlend, BlendOperation alphaBlendOperation, ColorWriteMaskFlags renderTargetWriteMask)
        {
            throw StandIn.NoDevice();
        }
    }

    public class RasterizerState : Component
    {
        private RasterizerState()
        {
        }

        public static RasterizerState New(GraphicsDevice device, RasterizerStateDescription description)
        {
            throw StandIn.NoDevice();
        }
    }

    public class SamplerState : Component
    {
        private SamplerState()
        {
        }
    }

    public class DepthStencilState : Component
    {
        private DepthStencilState()
        {
        }
    }

    /// <summary>
    /// The device's built-in blend states.
    /// </summary>
    public class BlendStateCollection
    {
        private BlendStateCollection()
        {
        }

        public BlendState Additive { get; private set; }

        public BlendState Opaque { get; private set; }
    }

    /// <summary>
    /// The device's built-in sampler states.
    /// </summary>
    public class SamplerStateCollection
    {
        private SamplerStateCollection()
        {
        }

        public SamplerState LinearClamp { get; private set; }

        public SamplerState LinearWrap { get; private set; }

        public SamplerState LinearMirror { get; private set; }

        public SamplerState PointClamp { get; private set; }

        public SamplerState AnisotropicClamp { get; private set; }

        public SamplerState AnisotropicWrap { get; private set; }

        public SamplerState AnisotropicMirror { get; private set; }
    }

    /// <summary>
    /// The device's built-in depth-stencil states.
    /// </summary>
    public class DepthStencilStateCollection
    {
        private DepthStencilStateCollection()
        {
        }

        public DepthStencilState Default { get; private set; }

        public DepthStencilState DepthRead { get; private set; }

        public DepthStencilState None { get; private set; }
    }
}
