using System;

using System.Windows.Forms;

using SyneRia;

namespace SyneRia
{
    /// <summary>
    /// Values are implicit and sequential, so inserting a member shifts every later value; append
    /// new kinds before NUM.
    /// </summary>
    public enum MATERIALTYPES : int
    {
        GENERIC = 0,
        UNIT,
        STEEL,
        HIGHSTRENGTHSTEEL,
        STAINLESSSTEEL,
        CONCRETE,
        OAK,
        RUBBER,
        GRP, // Fibreglass
        GLASS,
        CARBONFRP,
        EPS,
        ALUMINUM,
        /// <summary>
        /// Count of kinds, not a material; code looping up to it must exclude it.
        /// </summary>
        NUM,
    }

    public enum CROSSSECTIONS : int
    {
        GENERIC = 0,
        CIRCLE_HOLLOW,
        CIRCLE_SOLID,
        SQUARE_HOLLOW,
        SQUARE_SOLID,
        RECTANGLE_HOLLOW,
        RECTANGLE_SOLID,
        I_BEAM,
        C_CHANNEL, // Channel beam - steel structural profile n shape.
        /// <summary>
        /// Count of shapes; keep it last so it equals the number of real shapes.
        /// </summary>
        NUM,
    }

    /// <summary>
    /// Members combine bitwise; test one restraint with a mask, since a value may hold several.
    /// </summary>
    [FlagsAttribute]
    public enum BOUNDARYCONDITIONS : int
    {
        NONE = 0,
        X = (1 << 0),
        Y = (1 << 1),
        Z = (1 << 2),
        RXX = (1 << 3),
        RYY = (1 << 4),
        RZZ = (1 << 5),
        /// <summary>
        /// TRANSLATIONS, ROTATIONS and ALL are composite masks, equal to 7, 56 and 63.
        /// </summary>
        TRANSLATIONS = (X | Y | Z),
        ROTATIONS = (RXX | RYY | RZZ),
        ALL = (X | Y | Z | RXX | RYY | RZZ)
    }


    // Enum tells whether to solve the load case as a single load case or all of them simultaneously:
    public enum LOADCASERUNTYPE : int
    {
        SINGLE = 0, // "Single";
        ALL = 1, // "All";
    }
}
