/*
 * Declares MLFilterShift with only an empty parameterless constructor.
 */
using MonolithLib;
using CSerializer;
using WPFControlExtensions;

namespace MonolithCore
{
    public class MLFilterShift
    {
        public MLFilterShift()
        {
        }
    }
}
