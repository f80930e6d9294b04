/*
 * Draws a voxel volume as a stack of camera-facing textured quads, plus flat cut sections and a
 * grid of z-slices. MLImageTexturePair keeps one voxel image per texture slot and marks itself
 * dirty when the image or its voxels change. MLVolumeSprite holds these pairs by slot, with slot 0
 * created in both constructors. At render time, UpdateCheck rebuilds dirty textures and recomputes
 * TextureMatrix from slot 0 only. PrepareTorRender then sets shader uniforms and binds every built
 * texture to the unit equal to its slot, and the Render* methods emit geometry in world or
 * transformed space.
 */
using System.Collections.Generic;
using CGeometrica;
using RenderingGeneric;
using MonolithLib;
using CSerializer;
using System.Windows.Media.Media3D;
using System.Numerics;
using SyneRia;

namespace MonolithCore
{
  /// <summary>
  /// Links one VoxelImage to its GPU 3D texture in a fixed slot; the texture is created lazily on
  /// the first Update.
  /// </summary>
  public class MLImageTexturePair
  {
    public Texture3D Texture;
    public int Slot;

    protected VoxelImage image;
    protected bool needUpdate = true;

    public MLImageTexturePair(int slot)
    {
      Slot = slot;
    }

    public VoxelImage Image
    {
      get { return image; }
      set 
      {
        // Reassigning the same image does not resubscribe or force a rebuild.
        if (image == value)
          return;

        // Unhooks the old image so its later changes no longer mark this pair dirty.
        if (image != null)
          image.OnVoxelsChanged -= new VoxelImage.VoxelsChangedHandler(image_OnVoxelsChanged);

        image = value;
        NeedUpdate = true;

        if (image != null)
          image.OnVoxelsChanged += new VoxelImage.VoxelsChangedHandler(image_OnVoxelsChanged);
      }
    }

    void image_OnVoxelsChanged(VoxelImage sender)
    {
      NeedUpdate = true;
    }

    /// <summary>
    /// Uploads up to four image channels as R, G, B and A; channels beyond ChannelCount are passed
    /// as null.
    /// </summary>
    public virtual void Update(RenderingContext rc)
    {
      if (image == null)
        return;

      // The texture name is built from the slot, so slot 2 gets "tex3d2".
      if (Texture == null)
        Texture = rc.CreateTexture3D("tex3d" + Slot);

      double[] R = image.ChannelCount>0 ? image.Channels[0].Data : null;
      double[] G = image.ChannelCount>1 ? image.Channels[1].Data : null;
      double[] B = image.ChannelCount>2 ? image.Channels[2].Data : null;
      double[] A = image.ChannelCount>3 ? image.Channels[3].Data : null;

      Texture.Build(R,G,B,A,image.Rx, image.Ry, image.Rz, 0, 1);

      // Clearing the flag here means only a new image or a voxel change triggers the next rebuild.
      NeedUpdate = false;
    }

    public CMatrix GetTextureMatrix()
    {
      // Falls back to a default-constructed CMatrix until both an image and a texture exist.
      if (Texture == null || image == null)
        return new CMatrix();

      return Texture.GetSpatialTextureMatrix(image.P0, image.P1);
    }

    public bool NeedUpdate 
    {
      get { return needUpdate; }
      // Only a false-to-true transition schedules a redraw, so repeated change events cost one
      // redraw request.
      set 
      {
        if (needUpdate != value)
        {
          needUpdate = value;
          if (value == true)
            RenderingContext.SScheduleRedraw();
        }
      }
    }

  }

	/// <summary>
	/// Serializable volume display object; slot 0 must always exist because Image0, Texture0 and
	/// the render calls index it directly.
	/// </summary>
	public class MLVolumeSprite : VObjectNotifySerializeBase, IRenderable
  {
    /// <summary>
    /// Keyed by texture slot; the key is also the texture unit used when binding.
    /// </summary>
    protected Dictionary<int, MLImageTexturePair> Textures = new Dictionary<int, MLImageTexturePair>();
    public CMatrix TextureMatrix = new CMatrix();

    [CFileSerializableAttr]
    protected double mTransparency = 0.5;
    [CFileSerializableAttr]
    protected int mLayers = 200;
    [CFileSerializableAttr]
    protected bool mVisible = true;
    [CFileSerializableAttr]
    protected double isoValue1 = 0.5;
    [CFileSerializableAttr]
    protected double isoValue2 = 1.0;

    public MLVolumeSprite()
    {
      Textures[0] = new MLImageTexturePair(0);
    }

    public MLVolumeSprite(VoxelImage _image)
    {
      Textures[0] = new MLImageTexturePair(0);
      Image0 = _image;
    }

    /// <summary>
    /// Creates the slot on first use, so callers can add images in any slot order.
    /// </summary>
    public void SetImage(int slot, VoxelImage image)
    {
      if (!Textures.ContainsKey(slot))
        Textures[slot] = new MLImageTexturePair(slot);

      Textures[slot].Image = image;
      RedrawNeeded();
    }

    public VoxelImage Image0 
    {
      get { return Textures[0].Image; }
      set
      {
        if (Textures[0].Image == value)
          return;

        Textures[0].Image = value;
        RedrawNeeded();
        NotifyPropertyChanged("Image0");
      }
    }

    public Texture3D Texture0 { get { return Textures[0].Texture; } }

    public double Transparency
    {
      get { return mTransparency; }
      set { mTransparency = value; NotifyPropertyChanged("Transparency"); RedrawNeeded(); }
    }

    /// <summary>
    /// Only an upper bound of 2000 is enforced; RenderField draws one quad per layer.
    /// </summary>
    public int Layers
    {
      get { return mLayers; }
      set
      {
        if (value > 2000)
          mLayers = 2000;
        else
          mLayers = value;

        NotifyPropertyChanged("Layers");
        RedrawNeeded();
      }
    }

    public bool IsVisible
    {
      get { return mVisible; }
      set { mVisible = value; NotifyPropertyChanged("IsVisible"); RedrawNeeded(); }
    }

    public double IsoValue1 
    {
      get { return isoValue1; }
      set
      {
        if (isoValue1 == value)
          return;

        isoValue1 = value;
        NotifyPropertyChanged("IsoValue1");
        RedrawNeeded();
      }
    }

    public double IsoValue2
    {
      get { return isoValue2; }
      set
      {
        if (isoValue2 == value)
          return;

        isoValue2 = value;
        NotifyPropertyChanged("IsoValue2");
        RedrawNeeded();
      }
    }
    #region IRenderable Members

    /// <summary>
    /// TextureMatrix comes only from slot 0, and only when that slot was rebuilt; other slots must
    /// share its spatial mapping.
    /// </summary>
    public virtual void UpdateCheck(RenderingContext rc)
    {
      foreach (KeyValuePair<int, MLImageTexturePair> t in Textures)
        if (t.Value.NeedUpdate)
        {
          t.Value.Update(rc);

          if (t.Key == 0)
            TextureMatrix = t.Value.GetTextureMatrix();
        }
    }

    /// <summary>
    /// Must run before the draw calls, since it rebuilds textures, sets the uniforms and binds the
    /// textures the shader samples.
    /// </summary>
    public virtual void PrepareTorRender(RenderingContext rc, CMatrix transform)
    {
      VoxelImage voxels = Image0;
      if (voxels == null)
        return;

      UpdateCheck(rc);

      if (rc.CurrentShader != null)
      {
        ShaderProgram sp = rc.CurrentShader;

        sp.Set("uTransparency", Transparency);
        sp.Set("uTMatrix4", TextureMatrix, false);
        sp.Set("uIsoValue1", IsoValue1);
        sp.Set("uIsoValue2", IsoValue2);
      }

      // Textures that have never been built are skipped rather than bound.
      foreach (KeyValuePair<int, MLImageTexturePair> t in Textures)
        if (t.Value.Texture != null)
          rc.BindTexture(t.Value.Texture, t.Key);
    }

    /// <summary>
    /// Draws one large quad on the cut plane; with a transform the texture matrix is premultiplied
    /// by its inverse so transformed positions map back into texture space.
    /// </summary>
    public void RenderSection(RenderingContext rc, CMatrix cutMatrix, CMatrix transform)
    {
      VoxelImage v = Image0;

      if (v == null)
        return;

      rc.CurrentShader.Set("uTransparency", 1.0);
      if (transform != null)
      {
        CMatrix iTr = transform.Inverse();
        rc.CurrentShader.Set("uTMatrix4", TextureMatrix*iTr, false);

        CVector p0 = v.P0, p1 = v.P1;
        FindMinMax(transform, ref p0, ref p1);

        // Half-width is twice the diagonal of the transformed bounds, so the quad covers the whole
        // box at any plane orientation.
        double s = 2*p0.DistanceTo(p1);
        CVector c = (p0+p1)*0.5;
        CVector p = cutMatrix.Translation;
        CVector n = cutMatrix.VZ;
        CVector pc = c-p;
        CMatrix m = cutMatrix.Clone();
        // Moves the plane origin to the point on the cut plane nearest the box center, which is c
        // minus its offset (c-p) along normal n, so the quad is centered over the volume.
        m.SetTranslation(c-n*(pc*n));
        rc.PushModelMatrix(m);
        rc.Draw.BeginQuads();

        // Vertices lie in the local XY plane of m, spanning -s to s.
        rc.Draw.Vertex(0,-s, -s, 0);
        rc.Draw.Vertex(0, s, -s, 0);
        rc.Draw.Vertex(0, s, s, 0);
        rc.Draw.Vertex(0, -s, s, 0);
        rc.Draw.End();
        rc.PopModelMatrix();
      }
      else
      {
        rc.PushModelMatrix(cutMatrix);

        // Without a transform, the quad stays at cutMatrix's origin and the half-width is twice
        // the volume diagonal length.
        double s = 2 * v.DP.Length;
        rc.Draw.BeginQuads();

        rc.Draw.Vertex(0, -s, -s, 0);
        rc.Draw.Vertex(0, s, -s, 0);
        rc.Draw.Vertex(0, s, s, 0);
        rc.Draw.Vertex(0, -s, s, 0);
        rc.Draw.End();
        rc.PopModelMatrix();
      }
    }

    /// <summary>
    /// Draws an axis-aligned quad at height z over the XY extent of the volume or of its
    /// transformed bounds.
    /// </summary>
    public void RenderZSection(RenderingContext rc, double z, CMatrix transform)
    {
      VoxelImage v = Image0;

      if (v == null)
        return;

      rc.CurrentShader.Set("uTransparency", 1.0);
      if (transform != null)
      {
        rc.CurrentShader.Set("uTMatrix4", TextureMatrix * transform.Inverse(), false);
        CVector p0 = v.P0, p1 = v.P1;
        FindMinMax(transform, ref p0, ref p1);

        rc.Draw.BeginQuads();

        rc.Draw.Vertex(0, p0.x, p0.y, z);
        rc.Draw.Vertex(0, p1.x, p0.y, z);
        rc.Draw.Vertex(0, p1.x, p1.y, z);
        rc.Draw.Vertex(0, p0.x, p1.y, z);
        rc.Draw.End();
      }
      else
      {
        rc.Draw.BeginQuads();

        rc.Draw.Vertex(0, v.X0, v.Y0, z);
        rc.Draw.Vertex(0, v.X1, v.Y0, z);
        rc.Draw.Vertex(0, v.X1, v.Y1, z);
        rc.Draw.Vertex(0, v.X0, v.Y1, z);
        rc.Draw.End();
      }
    }

    /// <summary>
    /// Lays out sectionsCount z-slices as a column of flat tiles in screen space, with identity
    /// model, view and projection matrices and depth testing suspended.
    /// </summary>
    public void RenderSectionTable(RenderingContext rc, int sectionsCount)
    {
      VoxelImage v = Image0;

      if (v == null)
        return;

      CMatrix m = new CMatrix();

      rc.CurrentShader.Set("uTransparency", 1.0);
      rc.CurrentShader.Set("uTMatrix4", TextureMatrix, false);

      rc.PushModelMatrix(m);
      rc.PushViewMatrix(m);
      rc.PushProjectionMatrix(m);

      // With 8 sections, xScale = 2/10 = 0.2 clip units, and the gap is 0.2/10 = 0.02.
      double xScale = 2.0/(sectionsCount + 2.0);
      double yScale = xScale*rc.ViewHeight/rc.ViewWidth;

      double zStep = v.DP.z / (sectionsCount-1.0);
      // Maps the volume's x extent to yScale and its y extent to xScale in clip space, and the
      // zero z scale flattens each slice.
      m.MakeScale(yScale / v.DP.x, xScale / v.DP.y, 0);

      double gap = xScale / (sectionsCount + 2.0);

      // Offsets chosen so X0 and Y0 land at -1, the lower-left corner of the view.
      double x = -1 - yScale * v.X0 / v.DP.x;
      double y = -1 - xScale * v.Y0 / v.DP.y;

      bool db = rc.DepthTest;
      rc.DepthTest = false;
      // Tile i is shifted up by i*(xScale+gap), so slices stack from the bottom of the view.
      for (int i = 0; i < sectionsCount; i++)
      {
        m.SetTranslation(x, i * (xScale + gap) + y, 0);

        rc.CurrentShader.SetProjectionViewMatrix(m, false);

        // Commits per tile so the per-slice matrix reaches the shader before each quad.
        rc.CurrentShader.Commit();
        double zr = v.Z0 + i * zStep;
        // Slices run from Z0 to Z1 in sectionsCount-1 steps; the last is pulled just inside Z1 by
        // 0.0001 of the depth so it still samples the volume.
        if (zr > v.Z1 - 0.0001 * v.DP.z)
          zr = v.Z1 - 0.0001 * v.DP.z;

        rc.Draw.BeginQuads();

        rc.Draw.Vertex(0, v.X0, v.Y0, zr);
        rc.Draw.Vertex(0, v.X1, v.Y0, zr);
        rc.Draw.Vertex(0, v.X1, v.Y1, zr);
        rc.Draw.Vertex(0, v.X0, v.Y1, zr);
        rc.Draw.End();
      }
      rc.DepthTest = db;

      rc.PopModelMatrix();

      rc.PopProjectionMatrix();
      rc.PopViewMatrix();
    }

    /// <summary>
    /// Replaces p0 and p1 with the axis-aligned min and max of the box's eight corners after
    /// transform; a null transform leaves them unchanged.
    /// </summary>
    private void FindMinMax(CMatrix transform, ref CVector p0, ref CVector p1)
    {
      if (transform == null)
        return;

      CVector o0 = p0;
      CVector o1 = p1;

      p0 = transform.TransformPoint(o0.x, o0.y, o0.z);
      // The first transformed corner seeds both min and max, and the seven other corners are then
      // folded in.
      p1 = p0;

      p0.FindMin(transform.TransformPoint(o1.x, o0.y, o0.z));
      p1.FindMax(transform.TransformPoint(o1.x, o0.y, o0.z));
      p0.FindMin(transform.TransformPoint(o1.x, o1.y, o0.z));
      p1.FindMax(transform.TransformPoint(o1.x, o1.y, o0.z));
      p0.FindMin(transform.TransformPoint(o0.x, o1.y, o0.z));
      p1.FindMax(transform.TransformPoint(o0.x, o1.y, o0.z));

      p0.FindMin(transform.TransformPoint(o0.x, o0.y, o1.z));
      p1.FindMax(transform.TransformPoint(o0.x, o0.y, o1.z));
      p0.FindMin(transform.TransformPoint(o1.x, o0.y, o1.z));
      p1.FindMax(transform.TransformPoint(o1.x, o0.y, o1.z));
      p0.FindMin(transform.TransformPoint(o1.x, o1.y, o1.z));
      p1.FindMax(transform.TransformPoint(o1.x, o1.y, o1.z));
      p0.FindMin(transform.TransformPoint(o0.x, o1.y, o1.z));
      p1.FindMax(transform.TransformPoint(o0.x, o1.y, o1.z));
    }

    /// <summary>
    /// Draws Layers camera-facing quads spread along the camera Z axis across the diagonal of the
    /// bounds, for blending by the volume shader.
    /// </summary>
    public void RenderField(RenderingContext rc, CMatrix transform)
    {
      VoxelImage v = Image0;

      if (v == null)
        return;

      CVector p0 = v.P0, p1 = v.P1;
      FindMinMax(transform, ref p0, ref p1);
      if (transform != null)
        rc.CurrentShader.Set("uTMatrix4", TextureMatrix * transform.Inverse(), false);

      CVector dp = p1 - p0;
      CVector cp = (p0 + p1) * 0.5;

      // With Layers 200, ds = 1/199, so f runs from 0 to exactly 1.
      double ds = 1 / (double)(mLayers - 1);
      double dist = dp.Length;
      double size = 2 * dist;
      rc.Draw.BeginQuads();

      for (int i = 0; i < Layers; i++)
      {
        double f = i * ds;
        // f = 0 places the slice at half the diagonal along camera VZ from the center, f = 1 half
        // the diagonal the other way.
        CVector p = cp - rc.CurrentCamera.VZ * ((f - 0.5) * dist);
        // Shifting back by half of size along VX and VY centers a square of side 2*dist on the
        // slice point.
        p -= rc.CurrentCamera.VX * size * 0.5;
        p -= rc.CurrentCamera.VY * size * 0.5;

        rc.Draw.Vertex(0, p.x, p.y, p.z);
        p += rc.CurrentCamera.VX * size;
        rc.Draw.Vertex(0, p.x, p.y, p.z);
        p += rc.CurrentCamera.VY * size;
        rc.Draw.Vertex(0, p.x, p.y, p.z);
        p -= rc.CurrentCamera.VX * size;
        rc.Draw.Vertex(0, p.x, p.y, p.z);
      }
      rc.Draw.End();

    }

    /// <summary>
    /// Renders in world space using the untransformed volume bounds.
    /// </summary>
    public virtual void Render(RenderingContext rc)
    {
      if (Image0 == null || IsVisible == false)
        return;

      PrepareTorRender(rc, null);
      RenderField(rc, null);
    }

    public virtual void Render(RenderingContext rc, CMatrix transform)
    {
      if (Image0 == null || IsVisible == false)
        return;

      PrepareTorRender(rc, transform);
      RenderField(rc, transform);
    }

    #endregion

    public virtual void RedrawNeeded()
    {
      RenderingContext.SScheduleRedraw();
    }
  }
}
