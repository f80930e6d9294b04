/*
 * Node and run-state types for a 3D structural analysis. StatNode3D holds a node's position,
 * displacement, loads, flag-based supports, a lazily created stress tensor and optional reactions.
 * StatSystemBasis tracks load cases, run timing and a progress window that runs on its own STA
 * thread. Closing that window sets Interrupt, which StartAnalysis and StartOptimization clear
 * again. StartAnalysis applies the current load case and EndAnalysis measures the elapsed time;
 * StartOptimization sets a step count that each EndAnalysis call decreases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Daltevo;
using System.Windows.Forms;
using CGeometrica;


namespace SyneRia
{
    public class ReactionData3D
    {
        public LinkedList<S_entry> FxRow = new LinkedList<S_entry>();
        public LinkedList<S_entry> FyRow = new LinkedList<S_entry>();
        public LinkedList<S_entry> FzRow = new LinkedList<S_entry>();
        /// <summary>
        /// Starts at the origin; StatNode3D.ReactionForce returns this value when the node has a
        /// Reactions object.
        /// </summary>
        public CGeometrica.CVector Force = CVector.Origin;
    }
    // The common in all features list members
    public abstract class StatBasis
    {
        public int id;
        public Object ExtraData;
        /// <summary>
        /// Each subclass supplies its own reference point; StatNode3D returns its position p.
        /// </summary>
        public abstract CGeometrica.CVector CentrePoint { get; }
    }

    public abstract class StatNodeBasis : StatBasis
    {

    }

  public  class StatNode3D : StatNodeBasis
  {
        public CGeometrica.CVector p = CGeometrica.CVector.Origin;
        public CVector u = CVector.Origin;
        public CVector DeadLoad  = CVector.Origin;
        public CVector AppliedLoad = CVector.Origin;
        public double Density= 1.0;

        private TensorSym3D m_stress;
        /// <summary>
        /// Created on first access, so reading Stress on a node that was never loaded gives a fresh
        /// tensor rather than null.
        /// </summary>
        public TensorSym3D Stress
        {
            get
            {
                if (m_stress == null)
                    m_stress = new TensorSym3D();
                return m_stress;
            }
        }

        public double VonMisesStress
        {
            get
            {
                // Reads the backing field instead of Stress, so a node without computed stress
                // reports zero without allocating a tensor.
                if (m_stress == null)
                    return 0;
                double dXX_YY = Stress.XX - Stress.YY;
                double dYY_ZZ = m_stress.YY - m_stress.ZZ;
                double dZZ_XX = m_stress.XX - m_stress.ZZ;
                // With uniaxial XX = 100 and all other components 0, this gives sqrt(0.5 * (10000
                // + 0 + 10000)) = 100. The last difference is XX - ZZ rather than ZZ - XX, which
                // does not matter because it is squared.
                return Math.Sqrt(0.5 * (dXX_YY * dXX_YY + dYY_ZZ * dYY_ZZ + dZZ_XX * dZZ_XX + 6 * (m_stress.XY * m_stress.XY + m_stress.YZ * m_stress.YZ + m_stress.ZX * m_stress.ZX)));

            }

        }
        // Support Type

        public BOUNDARYCONDITIONS SupportType;// by Flags X | Y | Z

        public bool SupportX
        {
            get { return (SupportType & BOUNDARYCONDITIONS.X) != 0; }
            // Setting true ORs in the X bit and false masks out only that bit, so the Y and Z
            // supports are left as they were; SupportY and SupportZ follow the same pattern.
            set
            {
                if (value)
                    SupportType |= BOUNDARYCONDITIONS.X;
                else
                    SupportType &= ~(BOUNDARYCONDITIONS.X);
            }
        }
        public bool SupportY
        {
            get { return (SupportType & BOUNDARYCONDITIONS.Y) != 0; }
            set
            {
                if (value)
                    SupportType |= BOUNDARYCONDITIONS.Y;
                else
                    SupportType &= ~(BOUNDARYCONDITIONS.Y);
            }
        }
        public bool SupportZ
        {
            get { return (SupportType & BOUNDARYCONDITIONS.Z) != 0; }
            set
            {
                if (value)
                    SupportType |= BOUNDARYCONDITIONS.Z;
                else
                    SupportType &= ~(BOUNDARYCONDITIONS.Z);
            }
        }

        public override CGeometrica.CVector CentrePoint
        {
            get { return p; }
        }
  
        public double Temp;
        public ReactionData3D Reactions;

        /// <summary>
        /// Adds to the existing load rather than replacing it, so two calls with (0, 0, -5) leave z
        /// at -10.
        /// </summary>
        public void AddLoad(double _x, double _y, double _z)
        {
            AppliedLoad.x += _x;
            AppliedLoad.y += _y;
            AppliedLoad.z += _z;
        }

        public CVector ReactionForce
        {
            get
            {
                if (Reactions != null)
                    return Reactions.Force;
                return CVector.Origin;
            }
        }
    }

    public class StressLine3D
    {
        public void Clear()
        {
            Points.Clear();
        }
        public LinkedList<StressLine3DPoint> Points = new LinkedList<StressLine3DPoint>();
        public int Direction;
        public double TotalStress;
    }

	public class StatSystemBasis
	{
        public StatProgressForm LogForm;
        public Thread LogThread;

        public double DeadLoadFactor = 1.0;
        public List<LoadCase> LoadCases  = new List<LoadCase>();
        public int CurrentLoadCase;
        public LOADCASERUNTYPE LoadCaseRunType;
        public bool Interrupt;
        public TimeSpan AnalysisTimeInterval = TimeSpan.Zero;
        public DateTime AnalysisStartTime = DateTime.Now;
        public DateTime AnalysisEndTime = DateTime.Now;

        public TimeSpan OptTimeInterval = TimeSpan.Zero;
        public DateTime OptStartTime = DateTime.Now;
        public DateTime OptEndTime = DateTime.Now;
        private int OptRemainingSteps;

        public virtual void ResetLoadsAndSupports()
        {
        }


        public virtual void Clear()
        {
        }

        public void LogThreadStart()
        {
            LogForm = new StatProgressForm();
            LogForm.FormClosing += new FormClosingEventHandler(LogForm_FormClosing);
            LogForm.Show();
            // Runs the message loop on this thread until the form closes, so the window stays
            // responsive while the solver works on another thread.
            System.Windows.Forms.Application.Run(this.LogForm);
        }

        /// <summary>
        /// Does nothing if a window already exists. WinForms needs the window's thread to be STA.
        /// </summary>
        public virtual void LaunhProgressWindow()
        {
            if (LogForm != null)
                return;
            LogThread = new Thread(new ThreadStart(LogThreadStart));
            LogThread.SetApartmentState(ApartmentState.STA);
            LogThread.Start();
        }

        void LogForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Solver code can poll Interrupt to stop once the user closes the progress window.
            // Clearing both references lets LaunhProgressWindow open a new window later.
            Interrupt = true;

            LogForm = null;
            LogThread = null;
        }

        public virtual void StartAnalysis()
        {
            Interrupt = false;

            if (LogForm != null)
                LogForm.SolverStart(this.AnalysisTimeInterval);

            AnalysisStartTime = DateTime.Now;

            // An out-of-range index, such as a negative one or any index when the list is empty,
            // skips applying loads.
            if (CurrentLoadCase >= 0 && CurrentLoadCase < LoadCases.Count)
                LoadCases[CurrentLoadCase].Apply(this, true);
        }

        public virtual void EndAnalysis(int errorCode)
        {
            AnalysisEndTime = DateTime.Now;
            AnalysisTimeInterval = AnalysisEndTime - AnalysisStartTime;

            if (LogForm != null)
            {
                LogForm.SolverEnd();
                // Any nonzero code is logged as an error; only zero reports the completion time.
                if (errorCode != 0)
                    LogForm.AppendLineToLog(" Error " + errorCode.ToString());
                else
                    LogForm.AppendLineToLog(" Complete in " + AnalysisTimeInterval.ToString());
            }

            // Runs on every analysis end, whether or not an optimization is in progress.
            OptRemainingSteps--;
        }

        public virtual void StartOptimization(int steps)
        {
            Interrupt = false;
            if (LogForm != null)
                LogForm.OptimizationStart(steps, AnalysisTimeInterval);

            OptStartTime = DateTime.Now;
            OptRemainingSteps = steps;
        }

        public virtual void EndOptimization()
        {
            OptEndTime = DateTime.Now;
            // Measures only from the last StartOptimization call to this one.
            OptTimeInterval = OptEndTime - OptStartTime;

            if (LogForm != null)
            {
                LogForm.OptimizationEnd();
                LogForm.AppendLineToLog( " OptTime :" + OptTimeInterval.ToString());
            }
        }
	}
}
