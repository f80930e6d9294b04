/*
 * Collects loads on a structural model and writes them onto a StatSystemBasis only when asked.
 * Each entry subclass keeps one target element plus the values for it, and its Apply pushes those
 * values into that element's own fields. Node entries also set support flags and prescribed
 * motions. LoadCase.Apply can first reset the system, then sets the dead load factor and replays
 * every entry in insertion order. Until Apply runs, the AddLoad overloads touch nothing but the
 * entry list.
 */
using System;
using System.Collections.Generic;

using CGeometrica;

namespace SyneRia
{
    /// <summary>
    /// Base of all entries. The default Apply does nothing, and none of the subclasses shown read
    /// the _sys argument.
    /// </summary>
    class LoadCaseLoad
    {
        public virtual void Apply(StatSystemBasis _sys) { }
    }

    class QuadLoad : LoadCaseLoad
    {
        public StatShellQuad Quad;
        public CVector AppliedAreaLoad;

        public QuadLoad(StatShellQuad q, CVector f)
        {
            Quad = q;
            AppliedAreaLoad = f;
        }

        public override void Apply(StatSystemBasis _sys)
        {

            // Add is called on the quad's existing load rather than assigning it, so several
            // entries aimed at the same quad are combined. LoadCase.Apply with replaceLoads resets
            // loads before this runs.
            Quad.AppliedAreaLoad.Add(AppliedAreaLoad);
            
        }

    }

    class BeamLoad : LoadCaseLoad
    {
        public StatBeam Beam;
        public CVector AppliedLinearLoad = CVector.Origin;

        public BeamLoad(StatBeam b, CVector f)
        {
            Beam = b;
            AppliedLinearLoad = f;
        }

        public override void Apply(StatSystemBasis _sys)
        {

            Beam.AppliedLinearLoad.Add(AppliedLinearLoad);
            

        }

    }

    class NodeLoad : LoadCaseLoad
    {
        public StatNode Node;
        public CVector AppliedLoad;
        /// <summary>
        /// Chooses between merging with and replacing the node's current support flags. It defaults
        /// to true.
        /// </summary>
        public bool AppendSupport = true;
        public CVector AppliedDisplacement = CVector.Origin;
        public CVector AppliedRotation = CVector.Origin;
        public BOUNDARYCONDITIONS SupportType;

        public NodeLoad(StatNode n, CVector f, BOUNDARYCONDITIONS bc, bool _AppendSupport,CVector _AppliedDisplacement,CVector _AppliedRotation)
        {
            Node = n;
            AppliedLoad = f;
            SupportType = bc;
            AppendSupport = _AppendSupport;
            AppliedDisplacement = _AppliedDisplacement;
            AppliedRotation = _AppliedRotation; 
        }

        public override void Apply(StatSystemBasis _sys)
        {

            Node.AppliedLoad.Add(AppliedLoad);

            // With AppendSupport true, flags left by earlier entries stay and this entry's flags
            // are OR-ed in. With false, the node keeps exactly this entry's flags, so the last
            // such entry applied wins.
            if (AppendSupport)
                Node.SupportType |= SupportType;
            else
                Node.SupportType = SupportType;

            // These are assigned rather than accumulated, so the last entry applied to a node
            // decides them. The AddLoad(n, f) overloads pass CVector.Origin here, so entry order
            // matters.
            Node.AppliedDisplacement = AppliedDisplacement;
            Node.AppliedRotation = AppliedRotation;
        }

    }

    class Node2DLoad : LoadCaseLoad
    {
        public StatNode2D Node;
        public CVector2 AppliedLoad;
        public CVector2 Displacement;
        public bool AppendSupport = true;
        public BOUNDARYCONDITIONS SupportType;
        
        public Node2DLoad(StatNode2D n, CVector2 f, BOUNDARYCONDITIONS bc, bool _AppendSupport, CVector2 _Displacement)
        {
            Node = n;
            AppliedLoad = f;
            SupportType = bc;
            AppendSupport = _AppendSupport;
            Displacement = _Displacement;
            
        }

        public override void Apply(StatSystemBasis _sys)
        {

            Node.AppliedLoad.Add(AppliedLoad);

            if (AppendSupport)
                Node.SupportType |= SupportType;
            else
                Node.SupportType = SupportType;

            // This is assigned like the 3D node's displacement, so the last Node2DLoad applied to
            // a node sets it.
            Node.AppliedDisplacement = Displacement;


        }

    }

    /// <summary>
    /// Like NodeLoad but it has no prescribed displacement or rotation, so Apply only adds force
    /// and sets support flags.
    /// </summary>
    class Node3DLoad : LoadCaseLoad
    {
        public StatNode3D Node;
        public CVector AppliedLoad;
        public bool AppendSupport = true;
        public BOUNDARYCONDITIONS SupportType;

        public Node3DLoad(StatNode3D n, CVector f, BOUNDARYCONDITIONS bc, bool _AppendSupport)
        {
            Node = n;
            AppliedLoad = f;
            SupportType = bc;
            AppendSupport = _AppendSupport;
        }

        public override void Apply(StatSystemBasis _sys)
        {

            Node.AppliedLoad.Add(AppliedLoad);
            if (AppendSupport)
                Node.SupportType |= SupportType;
            else
                Node.SupportType = SupportType;

        }

    }

    public class LoadCase
    {

        public double SelfWeightMultiplier = 1.0;
        /// <summary>
        /// Insertion order is kept, and Apply replays entries in that order. This matters for the
        /// assigned fields and non-appending supports above.
        /// </summary>
        List<LoadCaseLoad> Loads = new List<LoadCaseLoad>();

        public string Name = "Load Case";

        public LoadCase(double _SelfWeightMultiplier, String _Name)
        {
            SelfWeightMultiplier = _SelfWeightMultiplier;
            Name = _Name;
        }

        /// <summary>
        /// When replaceLoads is false, the entries are added on top of whatever the system already
        /// holds, including earlier applied cases.
        /// </summary>
        public void Apply(StatSystemBasis _sys, bool replaceLoads)
        {

            if (replaceLoads)
                _sys.ResetLoadsAndSupports();

            // This is set on every call, even without a reset, so the multiplier of the case
            // applied last is the one in effect.
            _sys.DeadLoadFactor = SelfWeightMultiplier;

            foreach (LoadCaseLoad lo in Loads)
                lo.Apply(_sys);

        }

        public void AddLoad(StatShellQuad q, CVector f)
        {
            Loads.Add(new QuadLoad(q, f));
        }

        public void AddLoad(StatBeam b, CVector f)
        {
            Loads.Add(new BeamLoad(b, f));
        }

        public void AddLoad(StatNode n, CVector f, BOUNDARYCONDITIONS bc, bool _AppendSupport)
        {

            Loads.Add(new NodeLoad(n, f, bc, _AppendSupport, CVector.Origin, CVector.Origin));

        }

        public void AddLoad(StatNode2D n, CVector2 f, BOUNDARYCONDITIONS bc, bool _AppendSupport,
            CVector2 Displacement)
        {

            Loads.Add(new Node2DLoad(n, f, bc, _AppendSupport, Displacement));

        }

        public void AddLoad(StatNode3D n, CVector f, BOUNDARYCONDITIONS bc, bool _AppendSupport)
        {

            Loads.Add(new Node3DLoad(n, f, bc, _AppendSupport));

        }

        /// <summary>
        /// Force-only shortcuts. They pass BOUNDARYCONDITIONS.NONE with append set to true, and an
        /// Origin displacement where the entry type has one.
        /// </summary>
        public void AddLoad(StatNode n, CVector f)
        {

            Loads.Add(new NodeLoad(n, f, BOUNDARYCONDITIONS.NONE, true, CVector.Origin, CVector.Origin));

        }

        public void AddLoad(StatNode2D n, CVector2 f)
        {

            Loads.Add(new Node2DLoad(n, f, BOUNDARYCONDITIONS.NONE, true, CVector2.Origin));

        }

        public void AddLoad(StatNode3D n, CVector f)
        {

            Loads.Add(new Node3DLoad(n, f, BOUNDARYCONDITIONS.NONE, true));

        }

        /// <summary>
        /// Support-only shortcuts. They add a zero (Origin) force together with the given flags and
        /// prescribed motion.
        /// </summary>
        public void AddLoad(StatNode n, BOUNDARYCONDITIONS bc, bool _AppendSupport,
            CVector Displacement, CVector Rotation)
        {

            Loads.Add(new NodeLoad(n, CVector.Origin, bc, _AppendSupport, Displacement, Rotation));
        }

        public void AddLoad(StatNode2D n, BOUNDARYCONDITIONS bc, bool _AppendSupport,
            CVector2 Displacement)
        {

            Loads.Add(new Node2DLoad(n, CVector2.Origin, bc, _AppendSupport, Displacement));
        }

        public void AddLoad(StatNode3D n, BOUNDARYCONDITIONS bc, bool _AppendSupport)
        {

            Loads.Add(new Node3DLoad(n, CVector.Origin, bc, _AppendSupport));
        }



    }

}
