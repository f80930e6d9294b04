using System.Collections.Generic;

namespace SyneRia
{
    /// <summary>
    /// Ordered point list of one stress trajectory; Direction and TotalStress are set by callers,
    /// and Clear empties only the points, leaving both fields as they were.
    /// </summary>
    public class StressLine2D
    {
        // user direction: -1 (infinite), -2 right, -3 left
        // index 0-> upper direction, 1--> lower direction (1D)
        // index 0->op, 1-> middle, 2->right,..., on (2D)
        public int Direction; 
        // total stress for probing a strongest pathway
        public double TotalStress; 

        // clear a line list 
        public void Clear()
        {
            Points.Clear();
        }

        /// <summary>
        /// Points are appended in trace order, so the first entry is the start of the line.
        /// </summary>
        public LinkedList<StressLine2DPoint> Points = new LinkedList<StressLine2DPoint>();
    }
}
