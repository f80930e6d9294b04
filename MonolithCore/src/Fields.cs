/*
 * Builds a scalar field in 3D from a set of generators, each of which wraps one geometry object.
 * CFieldCollection.ValueAt calls its composition function's Start, then Append once per generator
 * with that generator's value at the point, then End; the default function sums these values. Each
 * CFieldGenerator turns its distance to its geometry, less a radius, into a value that stays at
 * full strength inside and decays as a Gaussian outside. The decay rate is recomputed whenever
 * Strength or FalloffDistance changes. Geometry types are gathered once by a static constructor
 * and recreated from their GUID during deserialization, and change notifications bubble from
 * geometry to generator to collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;

using CGeometrica;
using CSerializer;
using MonolithLib;

using RenderingGeneric;


namespace MonolithCore
{
    /// <summary>
    /// Accumulator protocol used by CFieldCollection.ValueAt: Start resets, Append is fed one
    /// (value, weight) pair per generator, and End yields the combined result. The base class
    /// ignores its input and End returns 0.0.
    /// </summary>
    public class CFieldCompositionFunction : VObjectNotifySerializeBase
    {
        public virtual void Append(double newval, double weight) { }

        public virtual void Start() { }
        public virtual double End() { return 0.0; }

        /// <summary>
        /// Identifies the composition type; subclasses return their own GUID and TypeName.
        /// </summary>
        public virtual Guid GUID
        {
            get { return new Guid("{369342DC-6E24-4122-B1F8-C6A18B25F6B0}"); }
        }

        public virtual string TypeName
        {
            get { return "Compose"; }
        }

    }

    /// <summary>
    /// Plain sum: Append adds newval to the running total and leaves the weight out, so generator
    /// values of 0.178 and 1.0 give 1.178.
    /// </summary>
    public class CFieldCompositionFunctionSum : CFieldCompositionFunction
    {
        /// <summary>
        /// Running total shared between Start, Append and End; Start must run before the Appends of
        /// each evaluation, or the previous total carries over.
        /// </summary>
        private double s = 0.0;

        public override void Append(double newval, double weight){
            s += newval ;
        }

        public override void Start()
        {
            s = 0.0;
           
        }

        public override double End()
        {
            return s;
        }

        public override Guid GUID
        {
            get { return new Guid("{B2E35434-B8DD-4935-BF20-20956B0FE9ED}"); }
         }

        public override string TypeName
        {
            get { return "Sum"; }
        }
    }

    /// <summary>
    /// Owns a list of field generators and evaluates, renders, serializes and disposes them as a
    /// group.
    /// </summary>
    public class CFieldCollection : VObject3dBase
    {
        protected ObservableCollection<CFieldGenerator> generators = new ObservableCollection<CFieldGenerator>();

        /// <summary>
        /// Fixed to a sum; ValueAt relies on it being non-null.
        /// </summary>
        private CFieldCompositionFunction compositionFunction = new CFieldCompositionFunctionSum();

        public CFieldCollection() { }


        /// <summary>
        /// Exposes the static prototype list so the UI can offer the registered geometry types.
        /// </summary>
        public ObservableCollection<CGeometryObject> GeometryPrototypes
        {
            get { return CGeometryObject.Prototypes; }
        }

        /// <summary>
        /// Tears down every generator: each pass takes the first one, clears its geometry, detaches
        /// it through RemoveGenerator, which takes it out of the list so the loop advances, and
        /// then disposes it.
        /// </summary>
        public virtual void Clear()
        {
            while (Generators.Count != 0)
            {
                CFieldGenerator g = Generators[0];
                g.Clear();
                RemoveGenerator(g);
                g.Dispose();
            }

            // Each pass handles the first node: it detaches the node from its parent, then clears
            // and disposes it where the node supports that.
            while (mNodes.Count != 0)
            {
                IRigidNode node = mNodes[0];
                node.TParent = null;
                if (node is CVisual3dBase)
                (node as CVisual3dBase).Clear();
                if (node is IDisposable)
                (node as IDisposable).Dispose();    
            }
        }

        public ObservableCollection<CFieldGenerator> Generators
        {
            get { return generators; }
        }

        /// <summary>
        /// Factory hook that subclasses can override to supply their own generator type; both
        /// AddGenerator(CGeometryObject) and DeSerialize create generators through it.
        /// </summary>
        public virtual CFieldGenerator InstantiateGenerator()
        {
            return new CFieldGenerator();
        }

        /// <summary>
        /// Quick cons / Add generator Method
        /// </summary>
        public virtual CFieldGenerator AddGenerator(CGeometryObject g){
            // A null geometry adds nothing and yields null.
            if (g == null) return null;
            CFieldGenerator fg = InstantiateGenerator();
            fg.Geometry = g;
            return AddGenerator(fg);
        }

        public CFieldGenerator AddGenerator(CFieldGenerator g)
        {
            if (g == null) return null;
            // A generator already in the list is returned as is, so it is not subscribed twice and
            // raises no notification.
            if (generators.Contains(g)) return g;

            // The collection becomes the generator's parent, and every property change of the
            // generator is forwarded as "GeneratorProperty".
            g.TParent = this;
            g.PropertyChanged += new PropertyChangedEventHandler(g_PropertyChanged);
            generators.Add(g);
            NotifyPropertyChanged("GeneratorProperty");

            return g;
        }

        void g_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("GeneratorProperty");
        }

        public void RemoveGenerator(CFieldGenerator g)
        {
            if (g == null) return;
            if (!generators.Contains(g)) return;

            g.TParent = null;
            // Unsubscribing with a new delegate works because delegates compare equal when target
            // and method match.
            g.PropertyChanged -= new PropertyChangedEventHandler(this.g_PropertyChanged);

            generators.Remove(g);
            NotifyPropertyChanged("GeneratorProperty");

        }

        /// <summary>
        /// Core functionallity, going through all generators and Function of them at point p
        /// compose with respective weight and the Composition Function
        /// </summary>
        public double ValueAt(CVector p)
        {
            // Resets the accumulator before the generators are visited; with no generators the sum
            // is 0.0.
            compositionFunction.Start();

            foreach (CFieldGenerator g in generators)
            {
                // Each generator's value at p is passed along with its Strength as the weight.
                compositionFunction.Append(g.ValueAt(p), g.Strength);
            }

            return compositionFunction.End();
        }

        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);

            // Writes a "Generators" group holding one "g" child group per generator, in list
            // order; DeSerialize reads these children back in the same order.
            CRasterFileChunkGroup gsG = _parent.AddGroup("Generators");
            foreach (CFieldGenerator g in Generators)
             {
                 CFileSerializableAttr.AutoSerialize(g, gsG.AddGroup("g"));
             }
        }

        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {

            base.DeSerialize(_parent);
            
            CRasterFileChunkGroup gsG = _parent.GetGroup("Generators");
            if (gsG != null)
            {
                CFieldGenerator g;
                // Only group children are treated as generators. Each one is created through
                // InstantiateGenerator, filled from its group, and then added so it is parented
                // and subscribed like any other generator.
                foreach (CRasterFileChunkGroup gG in gsG.Children.OfType<CRasterFileChunkGroup>())
                {
                    g = InstantiateGenerator();
                    CFileSerializableAttr.AutoDeSerialize(g, gG);
                    AddGenerator(g);
                }
            }
        }

        public override void Render(RenderingContext rc)
        {
            // Hidden collections draw neither their generators nor their overlays.
            if (!IsVisible) return;

            foreach (CFieldGenerator g in generators)
            {
                g.Render(rc);
            }
        }

        public override void RenderOverlay(MLOverlayManager v, RenderingContext rc)
        {
            if (!IsVisible) return;

            foreach (CFieldGenerator g in generators)
            {
                g.RenderOverlay(v, rc);
            }
        }


        /// <summary>
        /// Guards against disposing twice; the first disposing call clears all generators before
        /// the base class is disposed.
        /// </summary>
        private bool disposed = false;
        protected override void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                Clear();
            }

            disposed = true;
            base.Dispose(disposing);

        }


    }

    /// <summary>
    /// One field source: a geometry object plus a radius, strength, falloff and two profiles that
    /// vary strength and radius along the geometry's parameter t.
    /// </summary>
    public class CFieldGenerator : CVisual3dBaseWithTransform, ICFileSerializable
    {
        /// <summary>
        /// These initializers are superseded in the constructor, where FalloffDistance = 0.4
        /// recomputes falloffInverse and falloffExp.
        /// </summary>
        private string name = "0";

        private double radius = 0.05;
        private bool isHollow = false;

        private double strength = 1.0;

        /// <summary>
        /// falloffInverse is 1 / FalloffDistance; falloffExp is the negative Gaussian coefficient
        /// that ValueAt applies to the squared outside distance.
        /// </summary>
        private double falloffInverse = 10.0;
        private double falloffExp = 10.0;
        private double falloffDistance = 1.4;
        /// <summary>
        /// Field value at FalloffDistance beyond the surface. falloffExp = ln(minex / |strength|) /
        /// FalloffDistance², with |strength| taken as 1 when it is at most minex so the field still
        /// decays. For example, with strength 1 and distance 0.4, falloffExp is -6.908 /
        /// 0.16 ≈ -43.2. The value is then 0.001 at 0.4 and about 0.178 at 0.2.
        /// </summary>
        private const double minex = 0.001;

        [CFileSerializableAttr]
        private ValueInterpolator strengthProfile = new ValueInterpolator(5);

        [CFileSerializableAttr]
        private ValueInterpolator radiusProfile = new ValueInterpolator(5);

        private CGeometryObject geometry;
        /// <summary>
        /// Shared across all instances, so successive generators are named "_0", "_1", and so on.
        /// </summary>
        private static int counter = 0;

        // Quick Related Infra
        CGeometryDistanceQuery dq = new CGeometryDistanceQuery();

        public CFieldGenerator() : base(RenderingContext.TheContext, 1, false)
        {
            // Runs while strength is still 1.0, which sets falloffExp to ln(0.001) / 0.16, about
            // -43.2.
            FalloffDistance = 0.4;
            Name = "_" + counter;
            counter++;

            strengthProfile.YMin = 0.0;
            strengthProfile.YMax = 1.0;
            strengthProfile.XMin = 0.0;
            strengthProfile.XMax = 1.0;

            strengthProfile.SetConstantValue(1.0);
            // Editing either profile raises OnGeneratorChanged and a "Geometry" notification.
            strengthProfile.PropertyChanged += new PropertyChangedEventHandler(Profile_PropertyChanged);

            radiusProfile.YMin = 0.0;
            radiusProfile.YMax = 1.0;
            radiusProfile.XMin = 0.0;
            radiusProfile.XMax = 1.0;

            radiusProfile.SetConstantValue(1.0);
            radiusProfile.PropertyChanged += new PropertyChangedEventHandler(Profile_PropertyChanged);

        }

        void Profile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnGeneratorChanged();
            NotifyPropertyChanged("Geometry");

        }

        [CFileSerializableAttr]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Clears the geometry and then drops it; setting Geometry to null also detaches and
        /// disposes it.
        /// </summary>
        public override void Clear()
        {
            if (Geometry != null)
            {
                Geometry.Clear();
                Geometry = null;
            }

            base.Clear();
        }


        [CFileSerializableAttr]
        public double Radius
        {
            get { return radius; }
            set
            {
                radius = value;
                NotifyPropertyChanged("Radius");
                OnGeneratorChanged();
            }
        }

        [CFileSerializableAttr]
        public double Strength
        {
            get { return strength; }
            // Recomputes falloffExp from the new strength. For example, strength 0.5 with distance
            // 0.4 gives ln(0.002) / 0.16, about -38.8. Strength 0 sets it to 0, and a magnitude of
            // 0.0005 falls into the minex case, giving ln(0.001) / 0.16.
            set
            {
                strength = value;
                if (strength == 0.0) falloffExp = 0.0;
                else if (Math.Abs(strength) <= minex) falloffExp = Math.Log(minex) / (falloffDistance * falloffDistance);
                else falloffExp = Math.Log(Math.Abs(minex / strength)) / (falloffDistance * falloffDistance);
                NotifyPropertyChanged("Strength");
                OnGeneratorChanged();
            }
        }

        [CFileSerializableAttr]
        public double FalloffDistance
        {
            get { return falloffDistance; }
            // Setting a distance of 0 makes falloffInverse infinite and divides by zero in the
            // falloffExp formula.
            set
            {
                falloffDistance = value;
                falloffInverse = 1.0 / falloffDistance;
                if (strength == 0.0) falloffExp = 0.0;
                else if (Math.Abs(strength) <= minex) falloffExp = Math.Log(minex) / (falloffDistance * falloffDistance);
                else falloffExp = Math.Log(Math.Abs(minex / strength)) / (falloffDistance * falloffDistance);
                NotifyPropertyChanged("FalloffDistance");
                OnGeneratorChanged();
            }
        }

        [CFileSerializableAttr]
        public bool IsHollow
        {
            get
            {
                return isHollow;
            }
            set
            {
                isHollow = value;
                NotifyPropertyChanged("IsHollow");
                OnGeneratorChanged();
            }
        }

        /// <summary>
        /// Only getters are exposed; callers edit the profile objects in place, and the
        /// subscriptions made in the constructor pick up the changes.
        /// </summary>
        public ValueInterpolator StrengthProfile
        {
            get { return strengthProfile; }
        }

        public ValueInterpolator RadiusProfile
        {
            get { return radiusProfile; }
        }


        /// Core Functionality, determine value of the field at point p
        public double ValueAt(CVector p)
        {
            // Without geometry the generator contributes nothing.
            if (geometry == null) return 0.0;

            double sstrengthfactor;
            double sfalloffDistanceStrength;
            
            //GeometryAvailable! Calculate
            //Quick Logic to seek best closest as possible
            if (geometry.HasCoordinates)
            {
                dq.p = p;

                geometry.DistanceQuery(dq);

                sstrengthfactor = strength * strengthProfile.ValueAt(dq.t);
                sfalloffDistanceStrength = radius * radiusProfile.ValueAt(dq.t);

                // Solid case: d is reduced by the scaled radius. Hollow case: the shell lies at
                // that radius, so d becomes the distance to the shell. For example, with radius
                // 0.05 and raw distance 0.03, the hollow d is 0.02 and the value is exp(-43.2 *
                // 0.0004), about 0.983.
                if (isHollow) dq.d = Math.Abs(Math.Abs(dq.d) - sfalloffDistanceStrength);
                else dq.d -= sfalloffDistanceStrength;

                // Inside or on the surface the full scaled strength is returned. Outside it decays
                // as exp(falloffExp * d²); for example, strength 1 at d = 0.2 with falloffExp
                // -43.2 gives about 0.178.
                if (dq.d <= 0.0) return sstrengthfactor;
                else return sstrengthfactor * Math.Exp(falloffExp * dq.d * dq.d);
            }

            //No coordinates available, use the plain distance
            else
            {
                // Fallback path that uses the geometry's plain Distance and the unscaled strength
                // and radius, with no profiles applied. CGeometryObjectPoint takes this path
                // because its HasCoordinates is false.
                double ds = this.Distance(p);

                if (isHollow) ds = Math.Abs(Math.Abs(ds) - radius);
                else ds -= radius;

                if (ds <= 0.0) return strength;
                else return strength * Math.Exp(falloffExp * ds * ds);
            }

            
        }

        public CGeometryObject Geometry
        {
            get { return geometry; }
            // The generator owns its geometry. A replaced geometry is unsubscribed, hidden and
            // disposed, and the same instance is ignored so it is not disposed by its own
            // reassignment. A new geometry is parented, subscribed and made visible.
            set
            {
                if (geometry == value) return;
                if (geometry != null)
                {
                    geometry.TParent = null;
					geometry.PropertyChanged -= new PropertyChangedEventHandler(geometry_PropertyChanged);
				    geometry.IsVisible = false;
                    geometry.Dispose();
                }
                geometry = value;
                if (geometry != null)
                {
                    geometry.TParent = this;
					geometry.PropertyChanged += new PropertyChangedEventHandler(geometry_PropertyChanged);
					geometry.IsVisible = true;
			  }

                NotifyPropertyChanged("Geometry");
                OnGeneratorChanged();
            }
        }

        void geometry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the geometry's "GeometryChanged" notification is forwarded, as
            // "GeometryProperty" followed by OnGeneratorChanged.
            if (e.PropertyName == "GeometryChanged")
            {
                NotifyPropertyChanged("GeometryProperty");
                OnGeneratorChanged();
            }
        }

        public virtual CVector ClosestPoint(CVector p)
        {
            if (geometry == null) return CVector.Origin;
            return geometry.ClosestPoint(p);
        }


        public virtual double Distance(CVector p)
        {
             if (geometry == null) return 0.0;
             return geometry.Distance(p);

        }

        public virtual double Distance(CVector p, ref CVector cp)
        {
            if (geometry == null) return 0.0;
            return geometry.Distance(p, ref cp);

        }

        public virtual bool IsInside(CVector p)
        {
            if (geometry == null) return false;
            return geometry.IsInside(p);
        }

        /// <summary>
        /// Overridable notification, empty here, that runs after every property change affecting
        /// the field's shape or value.
        /// </summary>
        public virtual void OnGeneratorChanged() {}

        /// <summary>
        /// Writes the geometry into a "Geometry" group.
        /// </summary>
        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
            CRasterFileChunkGroup gG = _parent.AddGroup("Geometry");
            CFileSerializableAttr.AutoSerialize(Geometry, gG);
       }

        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
            CRasterFileChunkGroup gG = _parent.GetGroup("Geometry");
            
            if (gG != null)
            {
                // Reads the "GUID" token that CGeometryObject.Serialize adds, and recreates the
                // geometry from the matching prototype. An unknown GUID returns null and leaves
                // the current geometry unchanged; a malformed string makes the Guid constructor
                // throw.
                CGeometryObject gtmp =  CGeometryObject.Instantiate(gG.GetDataByName<string>("GUID"));

                if (gtmp != null)
                {
                    CFileSerializableAttr.AutoDeSerialize(gtmp, gG);
                    Geometry = gtmp;
                }
            }

        }

        public override void Render(RenderingContext rc)
        {
            if (!IsVisible || geometry == null) return;
            geometry.Render(rc);
        }

        public override void RenderCore(RenderingContext rc)
        {
            if (geometry != null) geometry.Render(rc);
        }


        public override void RenderForSelection(RenderingContext rc)
        {
        }

        /// <summary>
        /// Visibility follows the geometry when there is one. Without geometry, setting it stores
        /// nothing and only raises the notification.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                if (geometry != null)
                {
                    return geometry.IsVisible;
                }
                else
                {
                    return base.IsVisible;
                }
            }
            set
            {
                if (geometry != null)
                {
                    base.IsVisible = value;
                    geometry.IsVisible = value;
                }

                NotifyPropertyChanged("IsVisible");
            }
        }


        private bool disposed = false;
        /// <summary>
        /// On the first disposing call, clearing Geometry disposes the owned geometry through the
        /// setter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                Geometry = null;
            }

            disposed = true;
            base.Dispose(disposing);

        }

    }

    /// <summary>
    /// Mutable query record: p is the input, and the geometry fills in cp (closest point), d
    /// (signed distance) and t (parameter used by the profiles). A negative d means p is inside.
    /// </summary>
    public class CGeometryDistanceQuery
    {
        public CVector p = default(CVector);
        public CVector cp = default(CVector);
        public double d = 0.0;
        public double t = 1.0;

        public bool IsInside { get { return d < 0.0; } }

    }



    public class CGeometryObject : CGizmoBase, ICFileSerializable
    {
        /// <summary>
        /// This one time at the beginning during init we enumerate all GeometryObjects
        /// to be visible in the UI
        /// </summary>
        static CGeometryObject()
        {
            Prototypes = new ObservableCollection<CGeometryObject>();
            
            GUIDPrototypes = new Dictionary<Guid, CGeometryObject>();
            
            List<CGeometryObject> gn = new List<CGeometryObject>();
            InstanceHelpers.GetInstances<CGeometryObject>(gn, null);
            foreach (CGeometryObject g in gn)
            {
                if (g.IsUIVisible)
                {
                    Prototypes.Add(g);
                    GUIDPrototypes[g.GUID] = g;
                }
            }
        }

        public static ObservableCollection<CGeometryObject> Prototypes;
        public static Dictionary<Guid, CGeometryObject> GUIDPrototypes;

        public static CGeometryObject Instantiate(Guid guid)
        {
            CGeometryObject g;
            // Returns null for a GUID with no registered prototype.
            if (!GUIDPrototypes.TryGetValue(guid, out g)) return null;
            return g.Create();
        }

        public static CGeometryObject Instantiate(string guid)
        {
            return Instantiate(new Guid(guid));
        }
        

        public CGeometryObject Create()
        {
            // Creates a new object of the prototype's runtime type, which needs a public
            // parameterless constructor; the prototype's state is not copied.
            return (CGeometryObject)Activator.CreateInstance(this.GetType());
        }

        public CGeometryObject() : base(RenderingContext.TheContext, 1, false)
        {
            // Geometry starts hidden; CFieldGenerator makes it visible when it adopts it.
            IsVisible = false;
        }

        public virtual bool IsUIVisible
        {
            get { return false; }
        }

        public virtual Guid GUID
        {
            get { return new Guid("{B9E768A1-EBF5-40E7-A65C-8F8ABDA8D46F}"); }
        }

        public virtual string  TypeName
        {
            get { return "Geometry"; }
        }

        //// Optional
        /// <returns>returns true if if the closest point makes sense, i.e. you can query 'CVector'the ClosestPoint()  or CGeometryDistanceQuery.cp for a closest point on an object</returns>
        public virtual bool HasCoordinates
        {
            get { return false; }
        }

        /// <summary>
        /// General Object interface for fast distance calculation, returns value of 't'
        /// </summary>
        public virtual void DistanceQuery(CGeometryDistanceQuery q)
        {
            q.cp = q.p;
            q.t = 1.0;
            q.d = 0.0;
        }

        public virtual CVector ClosestPoint(CVector p)
        {
            return p;
        }


        /// <summary>
        /// With the default ClosestPoint returning p itself, this distance is 0.
        /// </summary>
        public virtual double Distance(CVector p)
        {
            return p.DistanceTo(ClosestPoint(p));

        }

        public virtual double Distance(CVector p, ref CVector cp)
        {
            cp.Set(ClosestPoint(p));
            return p.DistanceTo(cp);

        }

        public virtual bool IsInside(CVector p)
        {
            return false;
        }

        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
            // Writes the type GUID that CFieldGenerator.DeSerialize uses to pick the prototype.
            _parent.AddToken("GUID", GUID.ToString());
        }

        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
        }

        [CFileSerializableAttr]
        public override bool IsVisible
        {
            get
            {
                return base.IsVisible;
            }
            set
            {
                base.IsVisible = value;
            }
        }

    }

    /// <summary>
    /// Single-point geometry whose position is the gizmo's OffsetLocal.
    /// </summary>
    public class CGeometryObjectPoint : CGeometryObject
    {
        public override Guid GUID
        {
            get { return new Guid("{197B9CC9-FACF-435B-8652-1FBD2FDDA486}"); }
        }

        public override string TypeName
        {
            get { return "Point"; }
        }

        public override bool IsUIVisible
        {
            get { return true; }
        }

        public CGeometryObjectPoint()
        {
            // Disables manipulator dragging for points, and re-raises offset changes as
            // point-coordinate and "GeometryChanged" notifications so owning generators update.
            canDragManipulators = false;
            PropertyChanged += new PropertyChangedEventHandler(CGeometryObjectPoint_PropertyChanged);
        }

        void CGeometryObjectPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           // Only OffsetLocal changes affect the point; other notifications are ignored.
           if (e.PropertyName != "OffsetLocal" ) return;

            NotifyPropertyChanged("P");
            NotifyPropertyChanged("X");
            NotifyPropertyChanged("Y");
            NotifyPropertyChanged("Z");
            NotifyPropertyChanged("GeometryChanged");
        }

        [CFileSerializableAttr]
        public CVector P
        {
            get { return OffsetLocal; }
            set { OffsetLocal = value; }
        }
        public double X { get { return OffsetLocalX; } set { OffsetLocalX = value; } }
        public double Y { get { return OffsetLocalY; } set { OffsetLocalY = value; } }
        public double Z { get { return OffsetLocalZ; } set { OffsetLocalZ = value; } }

        public override CVector ClosestPoint(CVector p)
        {
            return P;
        }

        /// <summary>
        /// Sets d to the unsigned Euclidean distance to P and t to 1.0, so d is never negative
        /// here.
        /// </summary>
        public override void DistanceQuery(CGeometryDistanceQuery q)
        {
            q.t = 1.0;
            q.cp = P;
            q.d = q.p.DistanceTo(q.cp);
        }


        public override void RenderCore(RenderingContext rc)
        {
            // Draws the point at size 0.03 using the context's grip texture.
            rc.Draw.PointSize(0.03);
            rc.Draw.Point(OffsetLocal, rc.GripTexture );
        }

        public override bool HasCoordinates
        {
            // Returning false sends CFieldGenerator.ValueAt down the plain Distance path, which
            // resolves to the distance from p to P.
            get { return false; }
        }

    }

}
