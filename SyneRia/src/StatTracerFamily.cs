using System.Collections.Generic;
using System.Windows.Forms;
using SyneRia;
using Daltevo;
using CGeometrica;

namespace SyneRia
{
    /// <summary>
    /// Represents a family of StatTracerLine objects.
    /// </summary>
    public class StatTracerFamily
    {
        /// <summary>
        /// Starts as an empty list, so a new family has no lines but no null.
        /// </summary>
        public List<StatTracerLine> Lines = new List<StatTracerLine>();
    }
}
