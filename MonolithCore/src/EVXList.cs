using System.Collections.Generic;

namespace MonolithCore
{
    /// <summary>
    /// Comma separated expressions, the arguments of a list function. Eval evaluates every item;
    /// the list's own Value is that of its last item.
    /// </summary>
    public class EVXList : EVExpression
    {
        protected List<EVExpression> items = new List<EVExpression>();

        public List<EVExpression> Items
        {
            get { return items; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Value of item i as of the last Eval.
        /// </summary>
        public double this[int i]
        {
            get { return items[i].Value; }
        }

        public override bool IsValid
        {
            get
            {
                foreach (EVExpression x in items)
                    if (x == null || !x.IsValid) return false;
                return true;
            }
        }

        public override void Eval()
        {
            foreach (EVExpression x in items)
            {
                if (x == null) continue;
                x.Eval();
                Value = x.Value;
            }
        }

        public override bool IsConst
        {
            get
            {
                foreach (EVExpression x in items)
                    if (x != null && !x.IsConst) return false;
                return true;
            }
        }
    }
}
