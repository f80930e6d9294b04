using System;

namespace CSerializer
{
    /// <summary>
    /// Flags byte written after the chunk code of every group and token. Reading skips it.
    /// </summary>
    public enum CRASTERFILEFLAGS : byte
    {
        REGULAR = 0,
    }

    /// <summary>
    /// Type codes that are not registered types: an array header, followed by the element code.
    /// </summary>
    public enum CRASTERFILETYPES : byte
    {
        ARRAY = 1,
    }
}
