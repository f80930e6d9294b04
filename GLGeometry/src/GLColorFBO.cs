/*
 * Wraps an OpenGL framebuffer object that renders into one or more colour textures (RGBA8, or
 * RGBA16F when float) plus a depth renderbuffer. No GL objects exist until the first Bind, which
 * calls BuildBuffer; it builds only while FBOId is zero. Bind sends drawing to every colour
 * attachment, saves the viewport and can turn blending off. UnBind restores the default
 * framebuffer, the back buffer, the viewport and a fixed blend state, so each Bind must be paired
 * with an UnBind. BindAt and BindTextureAt expose the textures for sampling, using the wrap mode
 * last set through WrapMode.
 */
using System;
using RenderingGeneric;
using OpenTK.Graphics.OpenGL;
using GLGeometry;

namespace GLGeometry {
    public class GLColorFBO:RenderingFBO {
        /// <summary>
        /// Depth renderbuffer attached at DepthAttachment. The constructors always leave it
        /// non-null; only SetRenderFBO(null) can clear it.
        /// </summary>
        private CRenderFBO RenderFBO;
        /// <summary>
        /// Draw-buffer list where entry i is ColorAttachment0 + i; for example, BufferCount 3 gives
        /// attachments 0, 1 and 2. Bind passes it to DrawBuffers when there is more than one
        /// buffer.
        /// </summary>
        private DrawBuffersEnum[] Targets;
        protected TEXTUREWRAPMODE wrap;
        /// <summary>
        /// GL form of wrap, kept in step with it by the WrapMode setter; it stays Clamp until
        /// WrapMode is assigned.
        /// </summary>
        protected TextureWrapMode glwrap = TextureWrapMode.Clamp;

        public GLColorFBO(GLRenderingContext context, int w, int h, int bcount, bool isfloat, bool interpolate,CRenderFBO renderFBO):
            base(context,w,h,bcount,isfloat,interpolate){
            // A null renderFBO gets a fresh depth renderbuffer of w by h. A given one is used as
            // is, and its size is not changed here.
            if (renderFBO == null) {
                RenderFBO = new CRenderFBO(w,h);
            }
            else {
                RenderFBO = renderFBO;
            }

            Targets = new DrawBuffersEnum[BufferCount];
            for (int i = 0; i < BufferCount; i++) {
                // Enum arithmetic works because the colour attachment values are consecutive.
                Targets[i] = DrawBuffersEnum.ColorAttachment0 + i;
            }
        }

        public GLColorFBO(GLRenderingContext context,int w, int h, bool interpolate):base(context,w,h,interpolate){
            RenderFBO = new CRenderFBO(w,h);

            Targets = new DrawBuffersEnum[BufferCount];
            for (int i = 0; i < BufferCount; i++) {
                Targets[i] = DrawBuffersEnum.ColorAttachment0 + i;
            }
        }

        public GLColorFBO(GLRenderingContext context, int w, int h, bool isfloat, bool interpolate)
            : base(context, w, h, isfloat, interpolate) {
            RenderFBO = new CRenderFBO(w, h);

            Targets = new DrawBuffersEnum[BufferCount];
            for (int i = 0; i < BufferCount; i++) {
                Targets[i] = DrawBuffersEnum.ColorAttachment0 + i;
            }
        }

        /// <summary>
        /// BuildBuffer runs first, so the first Bind creates the framebuffer, textures and
        /// attachments.
        /// </summary>
        public override void Bind(bool DeactivateBlending) {
            BuildBuffer();
            // Bound first: the draw buffers set below belong to the bound framebuffer.
            GL.BindFramebuffer(FramebufferTarget.FramebufferExt, FBOId);
            // UnBind pops this entry. A Bind without a matching UnBind leaves it on the attribute
            // stack.
            GL.PushAttrib(AttribMask.ViewportBit);
            GL.Viewport(0,0,Width,Height);
            // A single target uses DrawBuffer; DrawBuffers with the Targets list is needed only
            // for multiple outputs.
            if (BufferCount == 1) {
                GL.DrawBuffer(DrawBufferMode.ColorAttachment0);
            }
            else {
                GL.DrawBuffers(BufferCount, Targets);
            }

            if (DeactivateBlending) {
                GL.Disable(EnableCap.Blend);
                // One/Zero for both colour and alpha makes each fragment replace the stored texel
                // outright.
                GL.BlendFuncSeparate(BlendingFactorSrc.One, BlendingFactorDest.Zero, BlendingFactorSrc.One, BlendingFactorDest.Zero);
            }
        }

        /// <summary>
        /// Width and Height are set after Bind, so the viewport pushed there still uses the old
        /// size; the textures and the depth renderbuffer get the new one.
        /// </summary>
        public override void SetSize(int w, int h) {
            // Binding ensures the textures exist and are attached before they are reallocated at
            // the new size.
            Bind(false);
            Width = w;
            Height = h;
            for (int i = 0; i < BufferCount; i++) {
                GL.BindTexture(TextureTarget.Texture2D, TextureId[i]);
                if (IsFloat) {
                    GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba16f, Width, Height, 0, PixelFormat.Rgba, PixelType.Float, IntPtr.Zero);
                }
                else {
                    GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba8, Width, Height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
                }
            }
            // Resizing the depth renderbuffer as well keeps it the same size as the colour
            // textures.
            if (RenderFBO != null) {
                RenderFBO.SetSize(Width, Height);
            }
            UnBind();
        }

        /// <summary>
        /// Attaching renderbuffer 0 when renderFBO is null detaches any depth buffer. Bind(false)
        /// builds the framebuffer if needed and binds it, so the attachment call targets this
        /// object.
        /// </summary>
        public void SetRenderFBO(CRenderFBO renderFBO){
            RenderFBO = renderFBO;

            Bind(false);
            if (RenderFBO != null) {
                RenderFBO.Bind();
                GL.FramebufferRenderbuffer(FramebufferTarget.FramebufferExt, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, RenderFBO.Id);
                RenderFBO.UnBind();
            }
            else {
                GL.FramebufferRenderbuffer(FramebufferTarget.FramebufferExt, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, 0); 
            }

            UnBind();
        }

        private void BuildBuffer() {
            // Zero means not built yet. Destroy sets it back to zero, so the next Bind rebuilds
            // everything.
            if (FBOId != 0) return;

            //BUILD FBO
            GL.GenFramebuffers(1, out FBOId);
            GL.BindFramebuffer(FramebufferTarget.FramebufferExt, FBOId);

            // Fills the first BufferCount entries of TextureId with new texture names.
            GL.GenTextures(BufferCount, TextureId);

            for (int i = 0; i < BufferCount; i++) {
                GL.BindTexture(TextureTarget.Texture2D, TextureId[i]);
                if (Interpolate) {
                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)All.Linear);
                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)All.Linear); 
                }
                else {
                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)All.Nearest);
                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)All.Nearest);              
                }

                // Sampling wrap chosen at creation; BindAt and BindTextureAt overwrite it with
                // glwrap each time a texture is bound for reading.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)All.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)All.ClampToEdge);

                if (IsFloat) {
                    GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba16f, Width, Height, 0, PixelFormat.Rgba, PixelType.Float, IntPtr.Zero);
                }
                else {
                    GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba8, Width, Height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
                }
                

                // Texture i goes to ColorAttachment0 + i, matching the Targets entries used by
                // Bind.
                GL.FramebufferTexture2D(FramebufferTarget.FramebufferExt, FramebufferAttachment.ColorAttachment0 + i, TextureTarget.Texture2D, TextureId[i], 0);
            }

            

            if (RenderFBO != null) {
                RenderFBO.Bind();
                GL.FramebufferRenderbuffer(FramebufferTarget.FramebufferExt, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, RenderFBO.Id);
                RenderFBO.UnBind();
            }

        }

        /// <summary>
        /// Blending is re-enabled with SrcAlpha/OneMinusSrcAlpha for colour and One/One for alpha,
        /// whatever the state was before Bind.
        /// </summary>
        public override void UnBind() {
            GL.BindFramebuffer(FramebufferTarget.FramebufferExt, 0);
            GL.PopAttrib();
            GL.DrawBuffer(DrawBufferMode.Back);
            GL.Enable(EnableCap.Blend);
            GL.BlendFuncSeparate(BlendingFactorSrc.SrcAlpha,BlendingFactorDest.OneMinusSrcAlpha,BlendingFactorSrc.One,BlendingFactorDest.One);
        }

        /// <summary>
        /// Always samples the first colour texture; i selects only the texture unit.
        /// </summary>
        public override void BindAt(int i) {         
            GL.ActiveTexture(TextureUnit.Texture0 + i);
            GL.BindTexture(TextureTarget.Texture2D, TextureId[0]);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)glwrap);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)glwrap);
        }

        /// <summary>
        /// texId picks which colour attachment to sample and i the texture unit; for example, (1,
        /// 2) binds the second texture to unit 2.
        /// </summary>
        public override void BindTextureAt(int texId, int i) {
            GL.ActiveTexture(TextureUnit.Texture0 + i);
            GL.BindTexture(TextureTarget.Texture2D, TextureId[texId]);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)glwrap);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)glwrap);
        }

        /// <summary>
        /// Resetting FBOId lets BuildBuffer run again on the next Bind. The depth renderbuffer is
        /// not deleted here.
        /// </summary>
        public override void Destroy() {
            GL.DeleteFramebuffers(1, ref FBOId);
            GL.DeleteTextures(BufferCount, TextureId);
            FBOId = 0;
        }

        /// <summary>
        /// Any value not matched below falls back to Clamp.
        /// </summary>
        public static TextureWrapMode ConvertWrapMode(TEXTUREWRAPMODE m) {
            if (m == TEXTUREWRAPMODE.CLAMP) {
                return TextureWrapMode.Clamp;
            }
            else if (m == TEXTUREWRAPMODE.CLAMPTOBORDER) {
                return TextureWrapMode.ClampToEdge;
            }
            else if (m == TEXTUREWRAPMODE.REPEAT) {
                return TextureWrapMode.Repeat;
            }
            else if (m == TEXTUREWRAPMODE.MIRROR) {
                return TextureWrapMode.MirroredRepeat;
            }
            return TextureWrapMode.Clamp;
        }

        /// <summary>
        /// Setting the value updates both the generic mode and its GL equivalent used at bind time.
        /// </summary>
        public override TEXTUREWRAPMODE WrapMode {
            get { return wrap; }
            set { 
                wrap = value;
                glwrap = ConvertWrapMode(value); 
            }
        }
    }
}
