using System.Collections.Generic;

namespace RenderingGeneric
{
    /// <summary>
    /// The selectables of one selection pass, found back by the ID they are drawn with.
    /// </summary>
    public class SelectablePass
    {
        private Dictionary<uint, ISelectable> selectables = new Dictionary<uint, ISelectable>();

        public SelectablePass()
        {
        }

        public int Count
        {
            get { return selectables.Count; }
        }

        /// <summary>
        /// The selectable must already carry its SelectionID; an object with the same ID is
        /// replaced.
        /// </summary>
        public virtual void Add(ISelectable s)
        {
            selectables[s.SelectionID] = s;
        }

        public virtual void Remove(ISelectable s)
        {
            selectables.Remove(s.SelectionID);
        }

        /// <summary>
        /// Null when no selectable of this pass has the ID, e.g. for 0, the cleared background.
        /// </summary>
        public ISelectable GetSelectable(uint id)
        {
            ISelectable s = null;
            selectables.TryGetValue(id, out s);
            return s;
        }

        /// <summary>
        /// Draws every selectable that is currently selectable through the engine, which sets the
        /// ID colour before each one.
        /// </summary>
        public virtual void RenderForSelection(RenderingContext rc)
        {
            foreach (ISelectable s in selectables.Values)
            {
                if (s.IsSelectable)
                    rc.SelectionEngine.RenderSelectable(s);
            }
        }
    }
}
