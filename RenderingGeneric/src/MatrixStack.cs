/*
 * A stack of CMatrix values capped at 100 entries, with the top held in current. Push copies a
 * matrix onto the top, the multiply methods change the top in place (the Push variants first push
 * a copy), and Pop goes back to the previous entry but never removes the base.
 */
using System.Collections
 .Generic;
using CGeometrica;

namespace RenderingGeneric
{
    public class MatrixStack
    {
        private int maxCount = 100;
        List<CMatrix> stack = new List<CMatrix>(100);

        CMatrix current;

        public CMatrix Current {
            get { return current; }
        }

        public MatrixStack()
        {
            Push(new CMatrix());
        }

        public virtual void Reset()
        {
            stack.Clear();
            Push(new CMatrix());
        }

        public virtual void Push()
        {
            Push(Current);
        }

        public virtual void Push(CMatrix m)
        {
            // At 100 entries the call returns without pushing, leaving current unchanged.
            if (stack.Count == maxCount) 
                return;

            current = m.Clone();
            stack.Add(current);
        }
        
        public virtual void Multiply(CMatrix m)
        {
            // current is both an input and the output, so a copy of it is passed as the input.
            CMatrix.Multiply4x4(current.Clone(), m, current);
        }

        public virtual void PushMultiply(CMatrix m)
        {
            CMatrix t = Current;
            Push();
            // t still refers to the previous top and the new top is a copy of it, so the product
            // overwrites only the new entry.
            CMatrix.Multiply4x4(t, m, current);
        }

        public virtual void PreMultiply(CMatrix m)
        {
            CMatrix.Multiply4x4(m, current.Clone(), current);
        }

        public virtual void PushPreMultiply(CMatrix m)
        {
            CMatrix t = Current;
            Push();
            CMatrix.Multiply4x4(m, t, current);
        }

        public virtual void Replace(CMatrix m)
        {
            current.PasteFrom(m);
        }

        public virtual void Pop()
        {
                        if (stack.Count == 1)
                        {
                            // With only the base left, Pop resets it to identity instead of
                            // removing it.
                            Current.Identity();
                            return;
                        }
                        stack.RemoveAt(stack.Count - 1);
                        current = stack[stack.Count - 1];
        }
    }
}
