/*
 * Keeps a current color and point size and passes them to a rendering context as shader uniforms.
 * Points and sprites are drawn here, while shapes and vertex-by-vertex drawing are left to
 * subclasses. A single sprite or point pushes the sprite shader, sets its uniforms, binds a
 * texture to unit 0, draws the context's quad mesh, then resets the variant and pops the shader.
 * Batched sprites must follow the order BeginSprites, SpriteInstance as often as needed, then
 * EndSprite.
 */
using CGeometrica;

namespace RenderingGeneric
{
    /// <summary>
    /// Binds common rendering primitives and shaders.
    /// Overrides can exist among this primitive library among implementations.
    /// Every time a primitive is sent, should employ the "current" shader to
    /// be sent. It may adjust some parameters in it.
    /// </summary>
    public abstract class RenderingPrimitives
    {
        protected RenderingContext Context;
        /// <summary>
        /// Last color given to Color; Sprite and BeginSprites send it as "uColor", but
        /// SpriteInstance never changes it.
        /// </summary>
        public CVector4 color;

        /// <param name="rc"> Rendering context to draw upon. </param>
        public RenderingPrimitives(RenderingContext rc)
        {
            Context = rc;
        }

        public virtual void Color(double r, double g, double b, double a)
        {
            color.Set(r, g, b, a);
            // The color is still stored when no shader variant is current, so a later sprite draw
            // picks it up.
            if (Context.CurrentShaderVariant == null) return;
            Context.CurrentShaderVariant.Set("uColor", r, g, b, a);
        }
        /// <summary>
        /// Reads only the first four elements as red, green, blue, alpha; a shorter array throws
        /// IndexOutOfRangeException before the stored color changes.
        /// </summary>
        public virtual void Color(double[] c)
        {
            color.Set(c[0], c[1], c[2], c[3]);
            if (Context.CurrentShaderVariant == null) return;
            Context.CurrentShaderVariant.Set("uColor", c[0], c[1], c[2], c[3]);
        }
        /// <summary>
        /// Maps byte channels to the 0..1 range, e.g. 255 gives 1.0 and 128 gives about 0.502;
        /// values outside 0..255 are not clamped.
        /// </summary>
        public virtual void Color(int r, int g, int b, int a)
        {
            Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        }

        /// <summary>
        /// Size used by every Point overload; it starts at 1.0 and only PointSize changes it.
        /// </summary>
        private double pSize = 1.0;
        public virtual void PointSize(double w) { pSize = w; }
        public virtual void Point(double x, double y, double z)
        {
            Point(new CVector(x, y, z));
        }
        /// <summary>
        /// Draws with the context's point texture; the texture overloads below replace only the
        /// texture.
        /// </summary>
        public virtual void Point(CVector p)
        {
            Sprite(p, pSize, Context.PointTexture);
        }
        public virtual void Point(double x, double y, double z, ITexture texture)
        {
            Point(new CVector(x, y, z), texture);
        }
        public virtual void Point(CVector p, ITexture texture)
        {
            Sprite(p, pSize, texture);
        }
        public virtual void Sprite(CVector p, double size, ITexture texture)
        {
            Context.PushShader(Context.SpriteShader);
            Context.ShaderVariant = SHADERVARIANTS.SPRITE;
            Context.CurrentShaderVariant.Set("uPoint", p);
            Context.CurrentShaderVariant.Set("uSize", size);
            Context.CurrentShaderVariant.Set("uColor", color);
            Context.BindTexture(texture, 0);
            Context.QUADMesh.Render(Context);
            // Sets the variant to NORMAL rather than the one active before the call.
            Context.ShaderVariant = SHADERVARIANTS.NORMAL;
            Context.PopShader();
        }
        /// <summary>
        /// Leaves the sprite shader pushed and the texture bound until EndSprite, so each call
        /// needs a matching EndSprite.
        /// </summary>
        public virtual void BeginSprites(double size, ITexture texture)
        {
            Context.PushShader(Context.SpriteShader);
            Context.ShaderVariant = SHADERVARIANTS.SPRITE;
            Context.CurrentShaderVariant.Set("uSize", size);
            Context.CurrentShaderVariant.Set("uColor", color);
            Context.BindTexture(texture, 0);
        }
        /// <summary>
        /// Valid only between BeginSprites and EndSprite; it overwrites "uColor" for each instance,
        /// so later instances need their own color.
        /// </summary>
        public virtual void SpriteInstance(CVector p, CVector4 _color)
        {
            Context.CurrentShaderVariant.Set("uPoint", p);
            Context.CurrentShaderVariant.Set("uColor", _color);
            Context.QUADMesh.Render(Context);
        }
        public virtual void EndSprite()
        {
            Context.ShaderVariant = SHADERVARIANTS.NORMAL;
            Context.PopShader();
        }

        public abstract void Circle();
        public abstract void Circle(CVector _cen, double _r);
        public abstract void Circle(double _r);

        public abstract void Disk();
        public abstract void Disk(CVector _cen, double _r);

        public abstract void WireSphere();
        public abstract void WireSphere(CVector _cen, double _r);

        public abstract void SolidSquare(CVector _p0, double _side);
        public abstract void WireSquare(CVector _p0, double _side);

        public abstract void WireCylinder();
        public abstract void WireCylinder(double h, double _r);

        public abstract void SolidCylinder();
        public abstract void SolidCylinder(double h, double _r);

        public abstract void WireCubeCentered();
        public abstract void WireCubeCentered(CVector _cen, double _sx, double _sy, double _sz);
        public abstract void WireCubeCentered(CVector _cen, double _s);
        public abstract void SolidUnitBox();
        public abstract void WireUnitBox();

        public abstract void BeginPoints();
        public abstract void BeginPolyline();
        public abstract void BeginLines();
        public abstract void BeginQuads();
        public abstract void BeginTriangles();

        public abstract void Quad(CVector p0, CVector p1, CVector p2, CVector p3);
        public abstract void Line(CVector p0, CVector p1);

        public abstract void End();

        public abstract void Vertex(double x, double y, double z);
        public abstract void Vertex(int attr, double x, double y, double z);
        public abstract void Vertex(CVector p);

        public abstract void LineWidth(double w);
    }
}
