namespace MonolithLib
{
    /// <summary>
    /// How a picture becomes voxels: ADD and MULTIPLY combine the picture as three orthogonal
    /// projections and the EXTRUDE methods sweep it along one axis (VoxelImage.CreateFromImage);
    /// HEIGHTPIXELTHRESHOLD is the method of the bitmap-based print patterns.
    /// </summary>
    public enum BITMAPVOXELIZATIONMETHOD
    {
        ADD,
        MULTIPLY,
        EXTRUDEXY,
        EXTRUDEYZ,
        EXTRUDEZX,
        HEIGHTPIXELTHRESHOLD
    }
}
