namespace RenderingGeneric
{
    /// <summary>
    /// Wrap modes of textures and render targets. The renderers spell some modes in two ways;
    /// the second spellings are the same values.
    /// </summary>
    public enum TEXTUREWRAPMODE
    {
        CLAMP = 0,
        CLAMPTOEDGE,
        CLAMPTOBORDER,
        REPEAT,
        MIRRORED,

        CLAMP_TO_EDGE = CLAMPTOEDGE,
        CLAMP_TO_BORDER = CLAMPTOBORDER,
        MIRROR = MIRRORED,
    }
}
