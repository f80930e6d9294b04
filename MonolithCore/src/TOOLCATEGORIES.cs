using System.Collections.Generic;

namespace MonolithLib
{
    /// <summary>
    /// Names of the tool bar categories a tool files itself under through its CategoryName. The
    /// defaults are created first, in this order; a category named by a tool and missing here is
    /// appended after them.
    /// </summary>
    public static class TOOLCATEGORIES
    {
        public const string GROUP = "Group";
        public const string GENERATE = "Generate";
        public const string FREEFORM = "Freeform";
        public const string FROMIMAGES = "From Images";
        public const string IMPORT = "Import";
        public const string CHANNELTRANSFORM = "Channel Transform";
        public const string FILTER = "Filter";
        public const string MORPHOLOGY = "Morphology";
        public const string DISTORT = "Distort";
        public const string NOISE = "Noise";
        public const string ANALYSIS = "Analysis";

        public static readonly List<string> Defaults = new List<string>
        {
            GROUP,
            GENERATE,
            FREEFORM,
            FROMIMAGES,
            IMPORT,
            CHANNELTRANSFORM,
            FILTER,
            MORPHOLOGY,
            DISTORT,
            NOISE,
            ANALYSIS
        };
    }
}
