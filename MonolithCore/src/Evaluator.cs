using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Threading;


namespace MonolithCore
{
    ///A generic numerical expression evaluator
    ///class Evaluator is using class EVToken in real work for Root expression
    ///It also keeps a collection of variables created from expression
    ///Evaluators can share their variables in order to have central uniform variable definitions
    ///So one Evaluator uses as SharedVariables and uses this object instance
    ///The SharedVariables object then holds collection of sv and OSV
    ///
    public class Evaluator : INotifyPropertyChanged
    {
       
        protected EVExpression rootExpression;
        private double mValue;
        private string mExpression = "0.0";

        //Variables are defined in collection of EvVariableDef
        //plus in the Collection we have ObservableCollection
        //which we use for Interface CollctionViews for State Variables
        public Dictionary<string, EVVariableDef> Variables;
        public ObservableCollection<EVVariableDef> oVariables;

        public Evaluator()
        {
            Variables = new Dictionary<string, EVVariableDef>();
            OVariables = new ObservableCollection<EVVariableDef>();

        }

        /// <summary>
        /// Sharing hands over the same Dictionary and ObservableCollection instances, so variables
        /// added or removed through either evaluator show up in both. A null argument gives this
        /// evaluator its own collections.
        /// </summary>
        public Evaluator(Evaluator SharedVariables)
        {
            if (SharedVariables != null)
            {
                Variables = SharedVariables.Variables;
                OVariables = SharedVariables.OVariables;
            }
            else
            {
                Variables = new Dictionary<string, EVVariableDef>();
                OVariables = new ObservableCollection<EVVariableDef>();
            }
        }

        ///Expression property that gives a back a string that baseObject uses to
        ///Objectify the Root Expression.
        ///on Set it starts the Build() routie
        public string Expression
        {
            get
            {
                return mExpression;
            }
            set
            {
                // An unchanged string skips Build and raises no notification. COValueChanged is
                // the way to force a rebuild of the same text.
                if (mExpression == value) return;
                Build(value);
                NotifyPropertyChanged("Expression");
            }
        }

        /// <summary>
        /// The property name is ignored. Any change rebuilds the tree from the current expression
        /// string.
        /// </summary>
        public void COValueChanged(string _PropertyName)
        {
            Build(mExpression);
        }

        private PropertyChangedEventHandler cg;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler2;
                PropertyChangedEventHandler cg = this.cg;
                // The handler is swapped in without a lock. If another thread replaced cg between
                // the read and CompareExchange, the loop retries with the newer delegate.
                do
                {
                    handler2 = cg;
                    PropertyChangedEventHandler handler3 = (PropertyChangedEventHandler)Delegate.Combine(handler2, value);
                    cg = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.cg, handler3, handler2);
                }
                while (cg != handler2);
            }
            remove
            {
                PropertyChangedEventHandler handler2;
                PropertyChangedEventHandler cg = this.cg;
                do
                {
                    handler2 = cg;
                    PropertyChangedEventHandler handler3 = (PropertyChangedEventHandler)Delegate.Remove(handler2, value);
                    cg = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.cg, handler3, handler2);
                }
                while (cg != handler2);
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (cg != null) cg(this, new PropertyChangedEventArgs(propertyName));
        }

        ///The routine for the user/GUI to call when Expression has changed
        ///Building a tree from a single string.
        ///Not very efficient, should only do when it has changed.
        ///BUT we do need to call this in first instance
        public void Build(string _str)
        {
            // The text is stored before Clear, and Clear leaves it untouched, so Expression
            // reflects the new string even while the tree is rebuilt.
            mExpression = _str;
            Clear();

            EVToken token = new EVToken();
            
            // Variable names parsed from the formula come out lowercase. GetVariable and
            // SetVariable use the dictionary's exact-key lookup, so callers must pass lowercase
            // names.
            string exprStr = _str.ToLower();
            
            // The range passed runs from 0 to Length - 1, the index of the last character.
            token.Build(this, exprStr, 0, exprStr.Length - 1);
            token.Regroup(this);
            token.Cleanup(this);
            RootExpression = token.ConvertToExpression(this, true);
        }

        ///Clearing expression data
        public void Clear()
        {
            RootExpression = null;
            // This detaches this evaluator from every variable in the possibly shared set. Only
            // variables left with no client are dropped.
            ClearOrphanVariables();

        }

        ///Removes all variable properties
        public void ClearAllVariables()
        {
            Variables.Clear();
            OVariables.Clear();
        }

        ///Removes variable properties that may be left behind when not needed
        public void ClearOrphanVariables()
        {
            // Orphans are gathered first because removing from a Dictionary inside its own foreach
            // throws InvalidOperationException.
            List<EVVariableDef> orphans = new List<EVVariableDef>();

            //first finding which are orphans without scanning the dictionary
            //see if they have this Evaluator as client or not
            //if so remove this client and put them in List orphans){
            foreach (KeyValuePair<string, EVVariableDef> entry in Variables)
            {

                //if not there to remove it doesn't hurt
                //also if not a client it doesn't hurt
                entry.Value.RemoveClient(this);
                if (entry.Value.IsOrphan) orphans.Add(entry.Value);


            }


            //we then remove all those orphans via the orphanlist from the dictionary
            for (int i = 0; i < orphans.Count; i++)
            {
                Variables.Remove(orphans[i].Name);
                // Variables created without UI were never added to oVariables. Remove then just
                // returns false.
                oVariables.Remove(orphans[i]);
            }

        }

        ///Evaluation of expression into numerical value

        public double Evaluate()
        {
            if (rootExpression != null)
            {
                rootExpression.Eval();
                mValue = rootExpression.Value;
                // A NaN result is reported as 0.0. With no root expression the last stored value
                // is returned unchanged.
                if (double.IsNaN(mValue)) mValue = 0.0;
            }
            return mValue;
        }

        ///Variables
        public EVVariableDef AddVariable(string _var, bool _hasUI)
        {
            return AddVariable(_var, this, _hasUI);
        }
        
        ///
        ///Add a text Variable _var if not already defined in dictionary already
        ///And associate owner client with it as variables are shared
        ///leaving no variable properties behind
        public EVVariableDef AddVariable(string _var, object client, bool _hasUI)
        {
            // Empty names and names starting with a digit yield null and register no client, so
            // callers must handle null.
            if (_var.Length < 1) return null;                       //less than one == empty == nothing
            if ((_var[0] >= '0') && (_var[0] <= '9')) return null;  //first character 0-9 == is a number == nothing

            EVVariableDef ev = GetVariable(_var);

            // An existing variable keeps the HasUI flag it was created with. _hasUI only matters
            // on first creation.
            if (ev == null)
            {
                ev = new EVVariableDef();
                ev.Name = _var;
                ev.HasUI = _hasUI;
               
                Variables[_var] = ev;

                //dependent on the set flag true or false we add this variable to
                //the collectionview for UI to bind with or not.
                //in addition we chain the property changed event from the variable to the parent Evaluator
                if(_hasUI){
                    // Only UI variables enter OVariables and forward changes as "Variable". Only
                    // the evaluator that created the variable subscribes, so sharers receive no
                    // such notification.
                    oVariables.Add(ev);
                    ev.PropertyChanged += new PropertyChangedEventHandler(nv_PropertyChanged);
                }
            }

            ev.AddClient(client);
            return ev;
        }

        ///If variabledef changes value or anything else
        ///we report back about the variables
        private void nv_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged("Variable");
            
        }

        ///retrieve an evariable object via its string name
        public EVVariableDef GetVariable(string _var)
        {
            EVVariableDef evl = null;

            if (Variables.TryGetValue(_var, out evl))
            {
                return evl;
            }
            else
            {
                return null;
            }
        }

        ///changing the value of a variable via its string name
        public EVVariableDef SetVariable(string _var, double _v)
        {
            EVVariableDef ev = GetVariable(_var);
            // An unknown name creates nothing and returns null.
            if (ev != null) ev.Value = _v;
            return ev;
        }

        /// <summary>
        /// Dynanic Properties
        /// </summary>
        //

        public double Value
        {
            get { return mValue; }
            // The next Evaluate overwrites this whenever a root expression exists.
            set { mValue = value; }
        }

        public EVExpression RootExpression
        {
            get { return rootExpression; }
            set { rootExpression = value; NotifyPropertyChanged("RootExpression"); }
        }

        public ObservableCollection<EVVariableDef> OVariables
        {
            get { return oVariables; }
            set { oVariables = value; NotifyPropertyChanged("OVariables"); }
        }
    }

    public static class ExtensionsClass
    {
        /// <summary>
        /// Returns a new array one element shorter and leaves source as it was. For example,
        /// {a,b,c} with index 1 gives {a,c}. Source must be non-empty and index must lie within
        /// 0..Length-1.
        /// </summary>
        public static T[] RemoveAt<T>(this T[] source, int index)
        {
            T[] result = new T[source.Length - 1];

            if (index > 0)
                Array.Copy(source, 0, result, 0, index);

            if (index < source.Length - 1)
                Array.Copy(source, index + 1, result, index, source.Length - index - 1);

            return result;
        }
    }

}
