/*
 * Keeps a shared list of animated variables, each looked up by owner object and name.
 * AnimateDouble and AnimateCVector either add a new variable timed from now or restart the
 * matching one with new endpoints. Tick is meant to be called repeatedly: it advances every
 * variable to the current time and drops those whose Tick returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CGeometrica;

namespace RenderingGeneric
{
    public class TransitionManager
    {
        /// <summary>
        /// One shared instance, though the public constructor still allows separate managers with
        /// their own lists.
        /// </summary>
        public static TransitionManager Manager = new TransitionManager();
        public TransitionManager() { }

        List<TransitionVariable> Variables = new List<TransitionVariable>();

        public TransitionVariableDouble AnimateDouble(Object _owner, String _name, Double _duration, Double from, Double to)
        {
            // The as cast turns a variable of another type under the same owner and name into
            // null, so a second entry is then added.
            TransitionVariableDouble variable = FindAnimation(_owner, _name) as TransitionVariableDouble;
            if (variable == null)
            {
                variable = new TransitionVariableDouble(_owner, _name, new TransitionAnimation(_duration, DateTime.Now), from, to);
                this.Variables.Add(variable);
            }
            else
            {
                // The duration argument is not passed on when an existing variable is reused.
                variable.Reset(DateTime.Now, from, to);
            }
            return variable;
        }
        public TransitionVariableCVector AnimateCVector(Object _owner, String _name, Double _duration, CVector from, CVector to)
        {
            TransitionVariableCVector variable = this.FindAnimation(_owner, _name) as TransitionVariableCVector;
            if (variable == null)
            {
                variable = new TransitionVariableCVector(_owner, _name, new TransitionAnimation(_duration, DateTime.Now), from, to);
                this.Variables.Add(variable);
            }
            else { variable.Reset(DateTime.Now, from, to); }
            return variable;
        }
        public void StopAnimation(Object _owner, String _name)
        {
            TransitionVariable variable = this.FindAnimation(_owner, _name);
            if (variable == null) { return; }  //if variable doesn't exist, then there is nothing to do
            // Removes the variable without calling End, unlike EndAnimation.
            this.Variables.Remove(variable);
        }
        public void EndAnimation(Object _owner, String _name)
        {
            TransitionVariable variable = this.FindAnimation(_owner, _name);
            if (variable == null) { return; }  //if variable doesn't exist, then there is nothing to do
            variable.End();
            this.Variables.Remove(variable);
        }
        public void EndAnimations(Object _owner)
        {
            int i = 0;
            // The index advances only when nothing was removed, so the element shifted into slot i
            // is checked next.
            while (i < this.Variables.Count)
            {
                TransitionVariable variable = this.Variables[i];
                if (variable.Owner.Target == _owner)
                {
                    variable.End();
                    this.Variables.RemoveAt(i);
                }
                else { i++; }
            }
        }

        public TransitionVariable FindAnimation(Object _owner, String _name)
        {
            foreach (TransitionVariable variable in this.Variables)
            {
                // Returns the first match in list order, or null when there is none.
                if (variable.Owner.Target == _owner && variable.Name == _name) { return variable; }
            }
            return null;
        }
        
        public void Tick()
        {
            DateTime now = DateTime.Now;
            int i = 0;
            // All variables share one timestamp read before the loop, and one whose Tick returns
            // false is removed without advancing the index.
            while (i < Variables.Count)
            {
                TransitionVariable var = Variables[i];
                if (var.Tick(now)) { i++; }
                else { Variables.RemoveAt(i); }
            }
        }
    }
}
