/*
 * Holds the load cases of a statica model and tracks which one is current. Every case contributes
 * loads and supports when the Apply methods run, but only the current case is rendered. Changing
 * the current case, or adding or removing a case, sets statica.NeedLoadUpdate. Serialization
 * stores the cases and the current index. Deserialization rebuilds the cases through a factory
 * that links each one to this collection and the same statica, then restores the index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CGeometrica;
using CSerializer;
using System.Collections.ObjectModel;
using MonolithLib;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// A Collection of MLStatLoadCases, supports editing.
    /// </summary>
    public class MLStatLoadCaseCollection : VObject3dBase
    {
        protected MLStatica statica;
        /// <summary>
        /// Null when no case is selected; AddLoadCase does not change it.
        /// </summary>
        protected MLStatLoadCase currentLoadCase;
        protected ObservableCollection<MLStatLoadCase> loadCases = new ObservableCollection<MLStatLoadCase>();
        /// <summary>
        /// Initializes a new instance of the MLStatLoadCaseCollection class.
        /// </summary>
        /// <param name="_statica"></param>
        public MLStatLoadCaseCollection(MLStatica _statica)
        {
            statica = _statica;
            
        }

        /// <summary>
        /// Provides access to the parent statica object.
        /// </summary>
        /// <value>
        /// The statica.
        /// </value>
        public MLStatica Statica
        {
            get { return statica; }
        }

        /// <summary>
        /// Gets the load cases contained by this object.
        /// </summary>
        /// <value>
        /// The load cases.
        /// </value>
        public ObservableCollection<MLStatLoadCase> LoadCases
        {
            get { return loadCases; }
        }

        public MLStatLoadCase CurrentLoadCase
        {
            get { return currentLoadCase; }
            set { if (currentLoadCase == value)return; currentLoadCase = value; NotifyPropertyChanged("CurrentLoadCase");statica.NeedLoadUpdate = true; }
            
        }

        public int CurrentLoadCaseIndex
        {
            // IndexOf gives -1 when no case is current.
            get { return loadCases.IndexOf(currentLoadCase); }
            // Out-of-range values, including -1, are ignored and leave the current case as it was.
            // Selection goes through CurrentLoadCase, so the load update flag is set as well.
            set { if (value < 0 || value >= loadCases.Count)return; if(CurrentLoadCaseIndex ==value)return;CurrentLoadCase = loadCases[value]; NotifyPropertyChanged("CurrentLoadCaseIndex"); }
            
        }



        /// <summary>
        /// Applies the loads which are MLStatLoadCase children to the stat model.
        /// </summary>
        /// <param name="stat"></param>
        public virtual void ApplyLoadsAll(MLStatica stat)
        {
            foreach (MLStatLoadCase v in loadCases)
            {
                // Each case sets the system's DeadLoadFactor before applying its loads, so after
                // the loop it holds the multiplier of the last case in the list.
                v.ApplyLoads(stat);
            }
        }

        
        /// <summary>
        /// Applies the supports which are MLStatLoadCase children to the stat model.
        /// </summary>
        /// <param name="stat"></param>
        public virtual void ApplySupportsAll(MLStatica stat)
        {
            foreach (MLStatLoadCase v in loadCases)
            {
                v.ApplySupports(stat);
            }
        }

        public MLStatLoadCase AddLoadCase()
        {
            MLStatLoadCase lcase = new MLStatLoadCase(statica);
            // The name comes from the count before adding, so with two cases the new one is "load
            // case 2"; after a removal a name can repeat.
            lcase.Name = "load case " + loadCases.Count;
            lcase.TParent = this;
            loadCases.Add(lcase);
            statica.NeedLoadUpdate = true;
            return lcase;
        }

        public void RemoveLoadCase(MLStatLoadCase lcase)
        {
            if (lcase == null) return;
            lcase.TParent = null;
            loadCases.Remove(lcase);
            // Clearing through the property raises the change notification and sets
            // NeedLoadUpdate.
            if (currentLoadCase == lcase) CurrentLoadCase = null;
            statica.NeedLoadUpdate = true;
        }

        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
            CFileSerializableAttr.AutoSerialize(loadCases, _parent, "LoadCases");
            _parent.AddToken("CurrentLoadCaseIndex", CurrentLoadCaseIndex);
        }

        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
            // The factory builds each case with this collection's statica and parent already set,
            // before its stored fields are read.
            CFileSerializableAttr.AutoDeSerialize(loadCases, _parent, "LoadCases",
                                                  (CRasterFileChunkGroup a) =>
                                                  {
                                                      return new MLStatLoadCase(statica){TParent=this};
                                                  });
            // The index is restored after the cases so that the setter can check it against the
            // filled list; a stored -1 is ignored by that setter.
            CurrentLoadCaseIndex = _parent.GetDataByName<int>("CurrentLoadCaseIndex");
        }

        public override void Render(RenderingContext rc)
        {
            if (!IsVisible) return;
            if(currentLoadCase!=null)
                currentLoadCase.Render(rc);
        }

        public override void RenderOverlay(MLOverlayManager v, RenderingContext rc)
        {
            if (!IsVisible) return;
            if (currentLoadCase != null)
                currentLoadCase.RenderOverlay(v, rc);
        }
    }
}
