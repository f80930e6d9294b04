namespace RenderingGeneric
{
    /// <summary>
    /// Slots of ShaderProgram's variant table; the values index it, so they stay in 0..2.
    /// </summary>
    public enum SHADERVARIANTS
    {
        NORMAL = 0,
        SPRITE = 1,
        Selection = 2,
    }
}
