/*
 * Models one 3D beam or truss member between two nodes for a linear static finite element
 * analysis. Calc builds the member's local frame and undeflected length from the node positions.
 * BuildStiffnessMatrix writes the member's 12x12 stiffness in global axes from that frame and the
 * cross-section properties. After the system is solved, RecoverForces turns the nodal
 * displacements and rotations into end forces, end moments, virtual work and a peak stress, and
 * the result properties cache these through NewResultsAvailable. The interpolation methods give
 * deflections, forces and stress at a fraction t along the member and at points of the section,
 * and the load methods convert self weight plus AppliedLinearLoad into nodal loads.
 */
using System;
using CGeometrica;

namespace SyneRia
{
	/// <summary>
	/// Algorithm class for a finite element beam in 3D
	/// </summary>
	public class StatBeam:StatElementBasis
	{
		//Private Data
		public CCoordSystem Csys = new CCoordSystem();
		private CVector upv;							//Up-vector
		private double l0;								//Undeflected length
		private CVector f0;							//Forces at node 0
		private CVector m0;							//Moment at node 0
		private CVector m1;							//Moment at node 1
		private double mmm;							//Maximum bending moment
		private double s;								//Maximum stress (normal)
		/// <summary>
		/// Virtual work cached by RecoverForces and returned by VirtualWork.
		/// </summary>
		private double vw;

		public bool UseUpVector;						//If true, use up-vector to determine orientation of local Y axis
		public StatSystem FEsysem;						//Pointer to FE analysis class
		public StatNode Node0;							//Pointer to first node
		public StatNode Node1;							//Pointer to second node
		public StatCrossSection CrossSection;			//Pointer to section

		public CVector AppliedLinearLoad = CVector.Origin;	//Constant linear load
		public double StiffnessMultiplier = 1.0;		// EI multiplier
		public double Temp = 1.0;						//Just for post analysis i+j node temp
		public double Temp2 = 1.0;						//Just for post analysis j+ node temp
		public bool NewResultsAvailable = true;
		public bool IsTruss;							//Pin connections, axial force only
		/// <summary>
		/// Scratch values shared by every StatBeam instance; BuildStiffnessMatrix and RecoverForces
		/// assign those they read before reading them, so no state carries between calls or between
		/// beams.
		/// </summary>
		private static double EA;
		private static double EIzz;
		private static double EIyy;
		private static double GJ;
		private static double ra;
		private static double rx;
		private static double ry, ry2, ry3;
		private static double rz, rz2, rz3;
		private static double li2, li3;
		private static double li;

		/// <summary>
		/// Constructors leave the frame and l0 unset unless an up-vector is given, so Calc must be
		/// called once both nodes exist and before the stiffness or any result is used.
		/// </summary>
		public StatBeam(StatSystem _feSystem)
		{
			FEsysem    = _feSystem;
			UseUpVector = false;
		}
		public StatBeam(StatNode _n0,StatNode _n1,StatSystem _feSystem)
		{
			FEsysem    = _feSystem;
			Node0      = _n0;
			Node1      = _n1;
			UseUpVector = false;
		}
		public StatBeam(StatNode _n0,StatNode _n1,CVector _upv,StatSystem _feSystem)
		{
			FEsysem    = _feSystem;
			Node0      = _n0;
			Node1      = _n1;
			UseUpVector = true;
			UpVector     = _upv;
		}
		
		/// <summary>
		/// Setting this stores a normalized copy, switches the orientation rule to the up-vector
		/// and rebuilds the frame at once through Calc.
		/// </summary>
		public CVector UpVector
		{
			get{
				return upv;
			}
			set{
				upv = value;
				upv.Normalize();
				UseUpVector = true;
				Calc();
			}
		}
		
		public double Length0
		{
			get{
				return l0;
			}
		}
		
		/// <summary>
		/// Each result property calls RecoverForces while NewResultsAvailable is true;
		/// RecoverForces clears the flag, so later reads return the cached values until the flag is
		/// set true again after a new solution.
		/// </summary>
		public double MaxBendingMoment
		{
			get{
				if(NewResultsAvailable)
				{
					RecoverForces();
				}
				return mmm;
			}
		}
		
		public CVector ForceAtNode0
		{
			get{
				if(NewResultsAvailable)
				{
					RecoverForces();
				}
				return f0;
			}
		}
		
		public CVector ForceAtNode1
		{
			get{
				if(NewResultsAvailable)
				{
					RecoverForces();
				}
				// The node 1 force is the negation of f0, i.e. end forces in balance with no
				// distributed load between the nodes.
				return new CVector(-f0.x,-f0.y,-f0.z);
			}
		}
		
		public CVector MomentAt0
		{
			get{
				if(NewResultsAvailable)
				{
					RecoverForces();
				}
				return m0;
			}
		}
		
		public CVector MomentAt1
		{
			get{
				if(NewResultsAvailable)
				{
					RecoverForces();
				}
				return m1;
			}
		}

		public double MaxStress
		{
			get{
				if(NewResultsAvailable)
				{
					RecoverForces();
				}
				return s;
			}
		}

		public double VirtualWork
		{
			get{
				if(NewResultsAvailable)
				{
					RecoverForces();
				}
				return vw;
			}
		}
		
		/// <summary>
		/// Builds a frame on the deflected chord: origin at node 0's deflected point and X toward
		/// node 1's, with Y and Z taken by cross products against the undeflected Csys.Ez, so the
		/// frame's orientation comes only from the two deflected node points and that reference
		/// axis.
		/// </summary>
		public void GetDeflectedCsys(CCoordSystem _s, double du)
		{
			_s.O = Node0.DeflectedPoint(du);
			_s.Ex = Node1.DeflectedPoint(du) - _s.O;
			_s.Ex.Normalize();
			_s.Ey.Cross(Csys.Ez, _s.Ex);
			_s.Ey.Normalize();
			_s.Ez.Cross(_s.Ex, _s.Ey);
			_s.Ez.Normalize();
		}

		public override CVector CentrePoint 
		{
			get 
			{
				return CVector.MidPoint(this.P0, this.P1);
			}
		}
		public CVector P0
		{
			get{
				if (this.Node0 != null)
					return this.Node0.p;
				return CVector.Origin;
			}
		}
		public CVector P1
		{
			get{
				if (this.Node1 != null)
					return this.Node1.p;
				return CVector.Origin;
			}
		}

		/// <summary>
		/// Does nothing until both nodes are set; otherwise sets the origin at node 0, the unit X
		/// axis toward node 1 and l0 from the value Normalize returns, then builds Y and Z from the
		/// up-vector or from the default rule below.
		/// </summary>
		public void Calc()
		{
			if(Node0 == null || Node1 == null)
				return;
			Csys.O  = Node0.p;
			Csys.Ex = Node1.p - Node0.p;
			l0 = Csys.Ex.Normalize();
			if(UseUpVector)
			{
				Csys.Ey.Cross(upv,Csys.Ex);
				Csys.Ey.Normalize();
				Csys.Ez.Cross(Csys.Ex,Csys.Ey);
				Csys.Ez.Normalize();
			}else{
				// A member with Ex.z beyond ±0.8 is near vertical, so global Z would lie almost
				// along X and its cross product would be tiny; global ∓X serves as the provisional
				// Z instead. Example: Ex=(0,0,1) gives provisional Ez=(-1,0,0), Ey=(0,1,0) and
				// final Ez=(-1,0,0).
				if(Csys.Ex.z>0.8)
				{
					Csys.Ez.Set(-1.0,0.0,0.0);
				}else if(Csys.Ex.z<-0.8){
					Csys.Ez.Set(1.0,0.0,0.0);
				}else{
					Csys.Ez.Set(0.0,0.0,1.0);
				}
				// Y = Z x X and then Z = X x Y make the frame right-handed and orthonormal even
				// when the provisional Z was not perpendicular to X; for Ex=(1,0,0) this yields
				// Ey=(0,1,0), Ez=(0,0,1).
				Csys.Ey.Cross(Csys.Ez,Csys.Ex);
				Csys.Ey.Normalize();
				Csys.Ez.Cross(Csys.Ex,Csys.Ey);
				Csys.Ez.Normalize();
			}
		}
		
		/// <summary>
		/// K is a row-major 12x12 array (144 entries, index row*12+col) with degrees of freedom
		/// ordered as node 0 translations, node 0 rotations, node 1 translations, node 1 rotations;
		/// only the lower triangle (col &lt;= row) is written. With no section or material K is
		/// left untouched, and a pure-weight dummy material zeroes every entry so the member adds
		/// no stiffness.
		/// </summary>
		public void BuildStiffnessMatrix(double[] K)
		{
			if(CrossSection == null || CrossSection.Material ==null)
				return;
			if(CrossSection.Material.IsPureWeightDummyMaterial)
			{
				for(int i=0;i<K.Length;i++)
				{
					K[i] = 0.0;
				}
				return;
			}
			// l0 comes from Calc; if Calc has not run or both nodes coincide, li is not finite.
			li = 1.0/l0;
			EA = CrossSection.Material.Em * CrossSection.Area;
			// Truss branch: only the axial term ra = EA/L times StiffnessMultiplier remains,
			// spread over the translational entries as ra*Ex_i*Ex_j, while all rotational rows and
			// couplings are written as zero.
			if(IsTruss)
			{
				EIzz = 0.0;
				EIyy = 0.0;
				GJ = 0.0;
				li2 = li*li;
				li3 = li * li2;
				ra = EA * li * StiffnessMultiplier;
				rx = 0.0;
				ry = 0.0; ry2= 0.0; ry3=0.0;
				rz = 0.0; rz2 = 0.0; rz3=0.0;

				// Example: E=200, A=0.5, L=2 gives ra=50; along global X, K[0]=50, K[72]=-50 and
				// K[78]=50 with the other translation terms zero.
				K[0]  =  ra * Csys.Ex.x * Csys.Ex.x;
				K[12] =  ra * Csys.Ex.x * Csys.Ex.y;
				K[13] =  ra * Csys.Ex.y * Csys.Ex.y;
				K[24] =  ra * Csys.Ex.x * Csys.Ex.z;
				K[25] =  ra * Csys.Ex.y * Csys.Ex.z;
				K[26] =  ra * Csys.Ex.z * Csys.Ex.z;
				
				K[36] = 0.0;
				K[37] = 0.0;
				K[38] = 0.0;
				K[39] = 0.0;

				K[48] = 0.0;
				K[49] = 0.0;
				K[50] = 0.0;
				K[51] = 0.0;
				K[52] = 0.0;
				
				K[60] = 0.0;
				K[61] = 0.0;
				K[62] = 0.0;
				K[63] = 0.0;
				K[64] = 0.0;
				K[65] = 0.0;

				K[72] = -  ra * Csys.Ex.x * Csys.Ex.x;
				K[73] = -  ra * Csys.Ex.x * Csys.Ex.y;
				K[74] = -  ra * Csys.Ex.x * Csys.Ex.z;
				K[75] =  0;
				K[76] =  0;
				K[77] =  0;
				K[78] =  ra * Csys.Ex.x * Csys.Ex.x;
				
				K[84] = -  ra * Csys.Ex.x * Csys.Ex.y;
				K[85] = -  ra * Csys.Ex.y * Csys.Ex.y;
				K[86] = -  ra * Csys.Ex.y * Csys.Ex.z;
				K[87] =  0;
				K[88] =  0;
				K[89] =  0;
				K[90] =  ra * Csys.Ex.x * Csys.Ex.y;
				K[91] =  ra * Csys.Ex.y * Csys.Ex.y;
				
				K[96] = -  ra * Csys.Ex.x * Csys.Ex.z;
				K[97] = -  ra * Csys.Ex.y * Csys.Ex.z;
				K[98] = -  ra * Csys.Ex.z * Csys.Ex.z;
				K[99] =  0;
				K[100]=  0;
				K[101]=  0;
				K[102]=  ra * Csys.Ex.x * Csys.Ex.z;
				K[103]=  ra * Csys.Ex.y * Csys.Ex.z;
				K[104]=  ra * Csys.Ex.z * Csys.Ex.z;
				
				K[108]=  0;
				K[109]=  0;
				K[110]=  0;
				K[111]=  0;

				K[112]=  0;
				K[113]=  0;
				K[114]=  0;
				K[115]=  0;
				K[116]=  0;
				K[117]=  0;
				
				K[120]=  0;
				K[121]=  0;
				K[122]=  0;
				K[123]=  0;
				K[124]=  0;
				K[125]=  0;
				K[126]=  0;
				K[127]=  0;
				K[128]=  0;
				K[129]=  0;
				K[130]=  0;
				
				K[132]=  0;
				K[133]=  0;
				K[134]=  0;
				K[135]=  0;
				K[136]=  0;
				K[137]=  0;
				K[138]=  0;
				K[139]=  0;
				K[140]=  0;
				K[141]=  0;
				K[142]=  0;
				K[143]=  0;
				return;
			}
			
			// Beam branch: bending about local Y uses EIyy and bending about local Z uses EIzz,
			// while torsion uses G times Jxx; every coefficient is scaled by StiffnessMultiplier.
			EIzz = CrossSection.Material.Em * CrossSection.Izz;
			EIyy = CrossSection.Material.Em * CrossSection.Iyy;
			GJ = CrossSection.Material.Gm * CrossSection.Jxx;
			li2 = li*li;
			li3 = li * li2;
			ra = EA * li * StiffnessMultiplier;
			rx = GJ * li * StiffnessMultiplier;
			// Coefficients: ry=2EI/L, ry2=6EI/L², ry3=12EI/L³ (likewise rz*); diagonal rotational
			// terms use 2*ry=4EI/L and the node 0 to node 1 rotational coupling uses ry=2EI/L.
			ry = 2.0*EIyy*li * StiffnessMultiplier; ry2 = 6.0 * EIyy * li2 * StiffnessMultiplier; ry3=12.0*EIyy*li3 * StiffnessMultiplier;
			rz = 2.0*EIzz*li * StiffnessMultiplier; rz2 = 6.0 * EIzz * li2 * StiffnessMultiplier; rz3=12.0*EIzz*li3 * StiffnessMultiplier;
			// Each translational entry sums the local axial, Y-shear and Z-shear stiffnesses
			// projected to global axes through products of the frame vector components.
			K[0]  =  ra * Csys.Ex.x * Csys.Ex.x + rz3 * Csys.Ey.x * Csys.Ey.x + ry3 * Csys.Ez.x * Csys.Ez.x;
			K[12] =  ra * Csys.Ex.x * Csys.Ex.y + rz3 * Csys.Ey.x * Csys.Ey.y + ry3 * Csys.Ez.x * Csys.Ez.y;
			K[13] =  ra * Csys.Ex.y * Csys.Ex.y + rz3 * Csys.Ey.y * Csys.Ey.y + ry3 * Csys.Ez.y * Csys.Ez.y;
			K[24] =  ra * Csys.Ex.x * Csys.Ex.z + rz3 * Csys.Ey.x * Csys.Ey.z + ry3 * Csys.Ez.x * Csys.Ez.z;
			K[25] =  ra * Csys.Ex.y * Csys.Ex.z + rz3 * Csys.Ey.y * Csys.Ey.z + ry3 * Csys.Ez.y * Csys.Ez.z;
			K[26] =  ra * Csys.Ex.z * Csys.Ex.z + rz3 * Csys.Ey.z * Csys.Ey.z + ry3 * Csys.Ez.z * Csys.Ez.z;
			
			// Translation-rotation coupling entries combine the 6EI/L² terms of both bending
			// planes through products of Ey and Ez components.
			K[36] = - ry2 * Csys.Ey.x * Csys.Ez.x + rz2 * Csys.Ey.x * Csys.Ez.x;
			K[37] =   rz2 * Csys.Ey.y * Csys.Ez.x - ry2 * Csys.Ey.x * Csys.Ez.y;
			K[38] =   rz2 * Csys.Ey.z * Csys.Ez.x - ry2 * Csys.Ey.x * Csys.Ez.z;
			K[39] =   rx * Csys.Ex.x * Csys.Ex.x + 2.0 * (ry * Csys.Ey.x * Csys.Ey.x + rz * Csys.Ez.x * Csys.Ez.x);

			K[48] = - ry2 * Csys.Ey.y * Csys.Ez.x + rz2 * Csys.Ey.x * Csys.Ez.y;
			K[49] = - ry2 * Csys.Ey.y * Csys.Ez.y + rz2 * Csys.Ey.y * Csys.Ez.y;
			K[50] =   rz2 * Csys.Ey.z * Csys.Ez.y - ry2 * Csys.Ey.y * Csys.Ez.z;
			K[51] =   rx * Csys.Ex.x * Csys.Ex.y + 2.0 * (ry * Csys.Ey.x * Csys.Ey.y + rz * Csys.Ez.x * Csys.Ez.y);
			K[52] =   rx * Csys.Ex.y * Csys.Ex.y + 2.0 * (ry * Csys.Ey.y * Csys.Ey.y + rz * Csys.Ez.y * Csys.Ez.y);
			
			K[60] = - ry2 * Csys.Ey.z * Csys.Ez.x + rz2 * Csys.Ey.x * Csys.Ez.z;
			K[61] = - ry2 * Csys.Ey.z * Csys.Ez.y + rz2 * Csys.Ey.y * Csys.Ez.z;
			K[62] = - ry2 * Csys.Ey.z * Csys.Ez.z + rz2 * Csys.Ey.z * Csys.Ez.z;
			K[63] =   rx * Csys.Ex.x * Csys.Ex.z + 2.0 * (ry * Csys.Ey.x * Csys.Ey.z + rz * Csys.Ez.x * Csys.Ez.z);
			K[64] =   rx * Csys.Ex.y * Csys.Ex.z + 2.0 * (ry * Csys.Ey.y * Csys.Ey.z + rz * Csys.Ez.y * Csys.Ez.z);
			K[65] =   rx * Csys.Ex.z * Csys.Ex.z + 2.0 * (ry * Csys.Ey.z * Csys.Ey.z + rz * Csys.Ez.z * Csys.Ez.z);

			// Rows 6 to 8 hold node 1 translations; their first three columns are the negated node
			// 0 terms and the last three repeat the node 0 diagonal block.
			K[72] = -  ra * Csys.Ex.x * Csys.Ex.x - rz3 * Csys.Ey.x * Csys.Ey.x - ry3 * Csys.Ez.x * Csys.Ez.x;
			K[73] = -  ra * Csys.Ex.x * Csys.Ex.y - rz3 * Csys.Ey.x * Csys.Ey.y - ry3 * Csys.Ez.x * Csys.Ez.y;
			K[74] = -  ra * Csys.Ex.x * Csys.Ex.z - rz3 * Csys.Ey.x * Csys.Ey.z - ry3 * Csys.Ez.x * Csys.Ez.z;
			K[75] =  ry2 * Csys.Ey.x * Csys.Ez.x - rz2 * Csys.Ey.x * Csys.Ez.x;
			K[76] =  ry2 * Csys.Ey.y * Csys.Ez.x - rz2 * Csys.Ey.x * Csys.Ez.y;
			K[77] =  ry2 * Csys.Ey.z * Csys.Ez.x - rz2 * Csys.Ey.x * Csys.Ez.z;
			K[78] =  ra * Csys.Ex.x * Csys.Ex.x + rz3 * Csys.Ey.x * Csys.Ey.x + ry3 * Csys.Ez.x * Csys.Ez.x;
			
			K[84] = -  ra * Csys.Ex.x * Csys.Ex.y - rz3 * Csys.Ey.x * Csys.Ey.y - ry3 * Csys.Ez.x * Csys.Ez.y;
			K[85] = -  ra * Csys.Ex.y * Csys.Ex.y - rz3 * Csys.Ey.y * Csys.Ey.y - ry3 * Csys.Ez.y * Csys.Ez.y;
			K[86] = -  ra * Csys.Ex.y * Csys.Ex.z - rz3 * Csys.Ey.y * Csys.Ey.z - ry3 * Csys.Ez.y * Csys.Ez.z;
			K[87] = - rz2 * Csys.Ey.y * Csys.Ez.x + ry2 * Csys.Ey.x * Csys.Ez.y;
			K[88] =   ry2 * Csys.Ey.y * Csys.Ez.y - rz2 * Csys.Ey.y * Csys.Ez.y;
			K[89] =   ry2 * Csys.Ey.z * Csys.Ez.y - rz2 * Csys.Ey.y * Csys.Ez.z;
			K[90] =   ra * Csys.Ex.x * Csys.Ex.y + rz3 * Csys.Ey.x * Csys.Ey.y + ry3 * Csys.Ez.x * Csys.Ez.y;
			K[91] =   ra * Csys.Ex.y * Csys.Ex.y + rz3 * Csys.Ey.y * Csys.Ey.y + ry3 * Csys.Ez.y * Csys.Ez.y;
			
			K[96] = -  ra * Csys.Ex.x * Csys.Ex.z - rz3 * Csys.Ey.x * Csys.Ey.z - ry3 * Csys.Ez.x * Csys.Ez.z;
			K[97] = -  ra * Csys.Ex.y * Csys.Ex.z - rz3 * Csys.Ey.y * Csys.Ey.z - ry3 * Csys.Ez.y * Csys.Ez.z;
			K[98] = -  ra * Csys.Ex.z * Csys.Ex.z - rz3 * Csys.Ey.z * Csys.Ey.z - ry3 * Csys.Ez.z * Csys.Ez.z;
			K[99] = - rz2 * Csys.Ey.z * Csys.Ez.x + ry2 * Csys.Ey.x * Csys.Ez.z;
			K[100]= - rz2 * Csys.Ey.z * Csys.Ez.y + ry2 * Csys.Ey.y * Csys.Ez.z;
			K[101]=   ry2 * Csys.Ey.z * Csys.Ez.z - rz2 * Csys.Ey.z * Csys.Ez.z;
			K[102]=  ra * Csys.Ex.x * Csys.Ex.z + rz3 * Csys.Ey.x * Csys.Ey.z + ry3 * Csys.Ez.x * Csys.Ez.z;
			K[103]=  ra * Csys.Ex.y * Csys.Ex.z + rz3 * Csys.Ey.y * Csys.Ey.z + ry3 * Csys.Ez.y * Csys.Ez.z;
			K[104]=  ra * Csys.Ex.z * Csys.Ex.z + rz3 * Csys.Ey.z * Csys.Ey.z + ry3 * Csys.Ez.z * Csys.Ez.z;
			
			K[108]= -  ry2 * Csys.Ey.x * Csys.Ez.x + rz2 * Csys.Ey.x * Csys.Ez.x;
			K[109]=    rz2 * Csys.Ey.y * Csys.Ez.x - ry2 * Csys.Ey.x * Csys.Ez.y;
			K[110]=    rz2 * Csys.Ey.z * Csys.Ez.x - ry2 * Csys.Ey.x * Csys.Ez.z;
			K[111]= -  rx * Csys.Ex.x * Csys.Ex.x + ry * Csys.Ey.x * Csys.Ey.x + rz * Csys.Ez.x * Csys.Ez.x;

			K[112]=  -  rx * Csys.Ex.x * Csys.Ex.y + ry * Csys.Ey.x * Csys.Ey.y + rz * Csys.Ez.x * Csys.Ez.y;
			K[113]=  -  rx * Csys.Ex.x * Csys.Ex.z + ry * Csys.Ey.x * Csys.Ey.z + rz * Csys.Ez.x * Csys.Ez.z;
			K[114]=    ry2 * Csys.Ey.x * Csys.Ez.x - rz2 * Csys.Ey.x * Csys.Ez.x;
			K[115]= -  rz2 * Csys.Ey.y * Csys.Ez.x + ry2 * Csys.Ey.x * Csys.Ez.y;
			K[116]= -  rz2 * Csys.Ey.z * Csys.Ez.x + ry2 * Csys.Ey.x * Csys.Ez.z;
			K[117]=    rx * Csys.Ex.x * Csys.Ex.x + 2.0 * (ry * Csys.Ey.x * Csys.Ey.x + rz * Csys.Ez.x * Csys.Ez.x);
			
			K[120]= - ry2 * Csys.Ey.y * Csys.Ez.x + rz2 * Csys.Ey.x * Csys.Ez.y;
			K[121]= - ry2 * Csys.Ey.y * Csys.Ez.y + rz2 * Csys.Ey.y * Csys.Ez.y;
			K[122]=   rz2 * Csys.Ey.z * Csys.Ez.y - ry2 * Csys.Ey.y * Csys.Ez.z;
			K[123]= - rx * Csys.Ex.x * Csys.Ex.y + ry * Csys.Ey.x * Csys.Ey.y + rz * Csys.Ez.x * Csys.Ez.y;
			K[124]= - rx * Csys.Ex.y * Csys.Ex.y + ry * Csys.Ey.y * Csys.Ey.y + rz * Csys.Ez.y * Csys.Ez.y;
			K[125]= - rx * Csys.Ex.y * Csys.Ex.z + ry * Csys.Ey.y * Csys.Ey.z + rz * Csys.Ez.y * Csys.Ez.z;
			K[126]=   ry2 * Csys.Ey.y * Csys.Ez.x - rz2 * Csys.Ey.x * Csys.Ez.y;
			K[127]=   ry2 * Csys.Ey.y * Csys.Ez.y - rz2 * Csys.Ey.y * Csys.Ez.y;
			K[128]= - rz2 * Csys.Ey.z * Csys.Ez.y + ry2 * Csys.Ey.y * Csys.Ez.z;
			K[129]=   rx * Csys.Ex.x * Csys.Ex.y + 2.0 * (ry * Csys.Ey.x * Csys.Ey.y + rz * Csys.Ez.x * Csys.Ez.y);
			K[130]=   rx * Csys.Ex.y * Csys.Ex.y + 2.0 * (ry * Csys.Ey.y * Csys.Ey.y + rz * Csys.Ez.y * Csys.Ez.y);
			
			K[132]= - ry2 * Csys.Ey.z * Csys.Ez.x + rz2 * Csys.Ey.x * Csys.Ez.z;
			K[133]= - ry2 * Csys.Ey.z * Csys.Ez.y + rz2 * Csys.Ey.y * Csys.Ez.z;
			K[134]= - ry2 * Csys.Ey.z * Csys.Ez.z + rz2 * Csys.Ey.z * Csys.Ez.z;
			K[135]= - rx * Csys.Ex.x * Csys.Ex.z + ry * Csys.Ey.x * Csys.Ey.z + rz * Csys.Ez.x * Csys.Ez.z;
			K[136]= - rx * Csys.Ex.y * Csys.Ex.z + ry * Csys.Ey.y * Csys.Ey.z + rz * Csys.Ez.y * Csys.Ez.z;
			K[137]= - rx * Csys.Ex.z * Csys.Ex.z + ry * Csys.Ey.z * Csys.Ey.z + rz * Csys.Ez.z * Csys.Ez.z;
			K[138]=   ry2 * Csys.Ey.z * Csys.Ez.x - rz2 * Csys.Ey.x * Csys.Ez.z;
			K[139]=   ry2 * Csys.Ey.z * Csys.Ez.y - rz2 * Csys.Ey.y * Csys.Ez.z;
			K[140]=   ry2 * Csys.Ey.z * Csys.Ez.z - rz2 * Csys.Ey.z * Csys.Ez.z;
			K[141]=   rx * Csys.Ex.x * Csys.Ex.z + 2.0 * (ry * Csys.Ey.x * Csys.Ey.z + rz * Csys.Ez.x * Csys.Ez.z);
			K[142]=   rx * Csys.Ex.y * Csys.Ex.z + 2.0 * (ry * Csys.Ey.y * Csys.Ey.z + rz * Csys.Ez.y * Csys.Ez.z);
			K[143]=   rx * Csys.Ex.z * Csys.Ex.z + 2.0 * (ry * Csys.Ey.z * Csys.Ey.z + rz * Csys.Ez.z * Csys.Ez.z);
		}

		/// <summary>
		/// Projects each node's global displacement u and rotation r onto the local axes and
		/// applies the local stiffness relations to get node 0 force f0, end moments m0 and m1,
		/// virtual work, peak bending moment and stress. Returns early, leaving NewResultsAvailable
		/// set, when the section or material is missing.
		/// </summary>
		public void RecoverForces()
		{
			CVector p,q,pr,qr;
			if(CrossSection == null || CrossSection.Material == null)
				return;
			if(this.IsTruss)
			{
				EA = CrossSection.Material.Em * CrossSection.Area;
				ra = EA / l0 * StiffnessMultiplier;
				// Truss case: px and qx are the nodes' displacements along the member axis.
				// Example: ra=1000, px=0.002, qx=0 gives f0.x=2 and vw=0.004.
				double px = Csys.Ex.Dot(Node0.u);
				double qx = Csys.Ex.Dot(Node1.u);
				f0.x = ra * px - ra * qx;
				f0.y = 0.0;
				f0.z = 0.0;
				m0.x = 0.0;
				m0.y = 0.0;
				m0.z = 0.0;
				m1.x = 0.0;
				m1.y = 0.0;
				m1.z = 0.0;
				vw = f0.x * px - f0.x * qx;
				mmm = 0.0;
				// Truss stress is the axial force over the area, with no bending part.
				s = f0.x / CrossSection.Area;
				this.NewResultsAvailable = false;
				return;
			}
			EA = CrossSection.Material.Em * CrossSection.Area;
			EIzz = CrossSection.Material.Em * CrossSection.Izz;
			EIyy = CrossSection.Material.Em * CrossSection.Iyy;
			GJ = CrossSection.Material.Gm * CrossSection.Jxx;
			li = 1.0/l0;
			li2 = li*li;
			li3 = li * li2;
			ra = EA*li*StiffnessMultiplier;							
			rx = GJ*li*StiffnessMultiplier;							
			ry = 2.0*EIyy*li*StiffnessMultiplier; ry2 = 6.0*EIyy*li2*StiffnessMultiplier; ry3 = 12.0*EIyy*li3*StiffnessMultiplier;
			rz = 2.0*EIzz*li*StiffnessMultiplier; rz2 = 6.0*EIzz*li2*StiffnessMultiplier; rz3 = 12.0*EIzz*li3*StiffnessMultiplier;
			// p/q are local displacements and pr/qr local rotations at node 0 and node 1, the same
			// frame that BuildStiffnessMatrix used.
			p.x = Csys.Ex.Dot(Node0.u);
			p.y = Csys.Ey.Dot(Node0.u);
			p.z = Csys.Ez.Dot(Node0.u);
			pr.x=Csys.Ex.Dot(Node0.r);
			pr.y=Csys.Ey.Dot(Node0.r);
			pr.z=Csys.Ez.Dot(Node0.r);

			q.x = Csys.Ex.Dot(Node1.u);
			q.y = Csys.Ey.Dot(Node1.u);
			q.z = Csys.Ez.Dot(Node1.u);
			qr.x=Csys.Ex.Dot(Node1.r);
			qr.y=Csys.Ey.Dot(Node1.r);
			qr.z=Csys.Ez.Dot(Node1.r);
			
			// Local end forces at node 0 from the same coefficients as the stiffness matrix.
			f0.x = ra * p.x - ra * q.x;
			f0.y = pr.z*rz2 + qr.z*rz2 + rz3 * p.y - rz3 * q.y;
			f0.z = -pr.y*ry2 - qr.y*ry2 + ry3 * p.z - ry3 * q.z;
			
			// Torsion at the two ends is equal and opposite; bending moments use 4EI/L for the
			// near-end rotation and 2EI/L for the far-end rotation.
			m0.x = pr.x*rx - qr.x*rx;
			m0.y = 2.0*pr.y*ry + qr.y*ry - ry2*p.z + ry2*q.z;
			m0.z = 2.0*pr.z*rz + qr.z*rz + rz2*p.y - rz2*q.y;
			
			m1.x = -m0.x;
			m1.y = pr.y*ry + 2.0*qr.y*ry - ry2*p.z + ry2*q.z;
			m1.z = pr.z*rz + 2.0*qr.z*rz + rz2*p.y - rz2*q.y;

			//Calculate virtual work
			vw = f0 * p - f0 * q + m0 * pr + m1 * qr;
			
			//Calculate maximum bending moment
			double mym0 = Math.Sqrt(m0.y*m0.y+m0.z*m0.z);
			double mym1 = Math.Sqrt(m1.y*m1.y+m1.z*m1.z);
			// mmm is the larger of the two end resultants; for a member with only end loads the
			// bending moment varies linearly, so its peak lies at an end.
			this.mmm = Math.Max(mym0,mym1);
			double normstress = f0.x / CrossSection.Area;
			// Bending stress uses the section's cz distance and Iyy for the resultant moment.
			double bendstress = this.mmm * CrossSection.cz / CrossSection.Iyy;
			// Keeps whichever extreme-fibre value is larger. Example: normstress=10, bendstress=4
			// gives s=14.
			if(normstress + bendstress > normstress - bendstress)
			{
				s = normstress + bendstress;
			}else{
				s = normstress - bendstress;
			}
			this.NewResultsAvailable = false;
		}
		
		public void GetInterpolatedResultsAt(CVector _gravity, double _weightfactor,StatBeamResults _res)
		{
			GetInterpolatedAxisResultsAt(_gravity,_weightfactor,_res);
			GetSectionPointResult(_res);
		}
		
		/// <summary>
		/// Fills _res from its parameter t, where t=0 is node 0 and t=1 is node 1; reads
		/// Node0/Node1 u and r, l0 and the section, so Calc and the solution must come first.
		/// </summary>
		public void GetInterpolatedAxisResultsAt(CVector _gravity, double _weightfactor,StatBeamResults _res)
		{
			CVector p,r;
			// The CVector * CVector products here are dot products, projecting global
			// displacements and rotations onto the local axes.
			p = new CVector(Node0.u * Csys.Ex,Node0.u * Csys.Ey,Node0.u * Csys.Ez);
			r = new CVector(Node0.r * Csys.Ex,Node0.r * Csys.Ey,Node0.r * Csys.Ez);
			CVector q,s;
			q = new CVector(Node1.u * Csys.Ex,Node1.u * Csys.Ey,Node1.u * Csys.Ez);
			s = new CVector(Node1.r * Csys.Ex,Node1.r * Csys.Ey,Node1.r * Csys.Ez);
			CVector ql;

			// The distributed load (global) is projected into local axes and stored in QloadL for
			// the load-dependent terms below.
			GetDistributedLoad(out ql,_gravity,_weightfactor);
			_res.QloadL.Set(ql * Csys.Ex,ql * Csys.Ey,ql * Csys.Ez);

			//Interpolate Local Deflections at t
			double lri0 = 1.0 / this.l0;
			// tm = t-1, so t*tm vanishes at both ends and the load terms add nothing at the nodes.
			double tm = _res.t - 1.0;
			_res.AxisdeflL.x = p.x + _res.t * (q.x - p.x);
			// fa*q/EI is the deflection added by a uniform load on a member with both ends fixed,
			// q t²(1-t)² L⁴/(24 EI); it is zero at t=0 and t=1.
			double fa = l0 * l0 * l0 * l0 * tm * tm * _res.t*_res.t/(24.0*CrossSection.Material.Em*StiffnessMultiplier);
			// The second part is the cubic Hermite shape from the end displacements and rotations;
			// at t=0 it gives p.y and at t=1 it reduces to q.y.
			_res.AxisdeflL.y = fa * _res.QloadL.y/CrossSection.Izz+
				(p.y + _res.t * (l0 * tm * (r.z*tm+s.z*_res.t)+_res.t*(2.0*_res.t-3.0)*(p.y-q.y)));
			_res.AxisdeflL.z = fa * _res.QloadL.z/CrossSection.Iyy+
				(p.z - _res.t * (l0 * tm * (r.y*tm+s.y*_res.t)-_res.t*(2.0*_res.t-3.0)*(p.z-q.z)));

			//Interpolate Local Rotations
			_res.AxisrotL.x = r.x + _res.t * (s.x - r.x);
			// Rotation contribution of the uniform load; t((3-2t)t-1) is zero at both ends. At t=1
			// the Hermite terms reduce to s.y, at t=0 to r.y.
			fa = l0 * l0 * l0 * _res.t * ((3.0-2.0*_res.t)*_res.t-1.0)/(12.0*CrossSection.Material.Em*StiffnessMultiplier);
			_res.AxisrotL.y = fa * _res.QloadL.z/CrossSection.Iyy+
				r.y - 2.0 * _res.t * (2.0 * r.y + s.y) + 
				3.0 * _res.t*_res.t * (r.y+s.y)-
				6.0*tm*_res.t*(p.z-q.z)*lri0;
			_res.AxisrotL.z = -fa * _res.QloadL.y/CrossSection.Izz+
				r.z - 2.0 * _res.t * (2.0*r.z + s.z) + 
				3.0 * _res.t*_res.t * (r.z + s.z) +
				6.0*tm*_res.t*(p.y-q.y)*lri0;

			//Interpolate Axial Force
			_res.ForceL.x = this.CrossSection.Area *
				this.CrossSection.Material.Em *StiffnessMultiplier*
				(q.x-p.x)*lri0;
			fa = 6.0 * this.CrossSection.Material.Em *
				StiffnessMultiplier*
				lri0*lri0*lri0;
			// Shear is the end-value term from the nodal displacements plus a load part linear in
			// t, from -qL/2 at t=0 to +qL/2 at t=1.
			_res.ForceL.y = 0.5 * this.l0 * _res.QloadL.y*(2.0*_res.t-1.0)+fa*
				this.CrossSection.Izz *
				(l0*(r.z+s.z)+2.0*(p.y-q.y));
			_res.ForceL.z = 0.5 * this.l0 * _res.QloadL.z*(2.0*_res.t-1.0)-fa*
				this.CrossSection.Iyy *
				(l0*(r.y+s.y)-2.0*(p.z-q.z));

			_res.MomentL.x = this.CrossSection.Jxx *
				this.CrossSection.Material.Gm *StiffnessMultiplier*
				(s.x-r.x) * lri0;
			// fa is the uniform-load moment shape: at t=0 it is -L²/12 and at t=0.5 it is +L²/24,
			// the fixed-end and midspan values of qL²/12 and qL²/24.
			fa = this.l0 * this.l0 *
				(6.0*_res.t - 1.0 - 6.0*_res.t*_res.t)/12.0;
			double fb = 2.0 * this.CrossSection.Material.Em *
				StiffnessMultiplier*lri0*lri0;
			_res.MomentL.y = fa *_res.QloadL.z + fb *
				this.CrossSection.Iyy *
				(l0*(r.y*(3.0*_res.t-2.0)+s.y*(3.0*_res.t-1.0))+(3.0-6.0*_res.t)*(p.z-q.z));
			_res.MomentL.z = -fa * _res.QloadL.y + fb *
				this.CrossSection.Izz *
				(l0*(r.z*(3.0*_res.t-2.0)+s.z*(3.0*_res.t-1.0))+(6.0*_res.t-3.0)*(p.y-q.y));
			// Absolute value of the dot products of local deflection with force and local rotation
			// with moment.
			_res.VirtualWork =Math.Abs(_res.AxisdeflL * _res.ForceL+_res.AxisrotL* _res.MomentL);
			_res.DeflL = _res.AxisdeflL;
		}

		public void TransformPointLtoW(CVector _pL, out CVector _pW)
		{
			_pW = this.Csys.LocalToGlobalPoint(_pL);
		}
		public void TransformVectorLtoW(CVector _vL, out CVector _vW)
		{
			_vW = Csys.LocalToGlobalVector(_vL);
		}

		/// <summary>
		/// Builds the local point (t*l0, yL, zL) and adds the deflection scaled by _du.
		/// </summary>
		public void GetPointLocal(double _t, double _yL, double _zL, CVector _deflL, double _du, ref CVector _point)
		{
			_point.Set(_t*l0,_yL,_zL);
			_point.Add(_deflL,_du);
		}
		
		/// <summary>
		/// Local point through GetPointLocal, then mapped to global coordinates through Csys.
		/// </summary>
		public CVector GetPointGlobal(double _t, double _yL, double _zL, CVector _deflL, double _du)
		{
			CVector r;
			r = new CVector();
			this.GetPointLocal(_t,_yL,_zL,_deflL,_du,ref r);
			CVector g;
			TransformPointLtoW(r,out g);
			return g;
		}

		public CVector GetPointGlobal(StatBeamResults _res, double _du)
		{
			return GetPointGlobal(_res.t,_res.yL,_res.zL,_res.DeflL,_du);
		}
		
		
		/// <summary>
		/// Needs ForceL, MomentL, AxisrotL and AxisdeflL already filled by
		/// GetInterpolatedAxisResultsAt, which GetInterpolatedResultsAt calls first.
		/// </summary>
		public void GetSectionPointResult(StatBeamResults _res)
		{
			// Normal stress at section point (yL, zL): N/A + My*z/Iyy - Mz*y/Izz.
			_res.Stress = _res.ForceL.x / this.CrossSection.Area
				+ _res.MomentL.y * _res.zL / CrossSection.Iyy 
				- _res.MomentL.z * _res.yL / CrossSection.Izz;
			CVector curv = new CVector(0.0,_res.yL,_res.zL);
			// The point's deflection is the axis rotation crossed with its offset (0, yL, zL) plus
			// the axis deflection, a small-rotation approximation; this overwrites DeflL.
			_res.DeflL.Cross(_res.AxisrotL,curv);
			_res.DeflL.Add(_res.AxisdeflL);
		}
		

		/// <summary>
		/// Without a section the load is zero; otherwise self weight per unit length (area times
		/// specific weight times _weightfactor) is added along _gravity to AppliedLinearLoad.
		/// Example: area 0.01, specific weight 78.5, factor 1, gravity (0,0,-1) adds (0,0,-0.785).
		/// </summary>
		public void GetDistributedLoad(out CVector _dq, CVector _gravity, double _weightfactor)
		{
			if(this.CrossSection == null)
			{
				_dq = CVector.Origin;
				return;
			}
			_dq = this.AppliedLinearLoad;
			_dq.Add(_gravity,this.CrossSection.Area * this.CrossSection.Material.SpecificWeight * _weightfactor);
		}

		/// <summary>
		/// Gives fixed-end nodal loads for the uniform load: half the total force qL/2 at each node
		/// and end moments of magnitude L²/12 times the load.
		/// </summary>
		public void GenerateEquivalentLoads(ref CVector _fq0, ref CVector _rq0,
			ref CVector _fq1, ref CVector _rq1, CVector _gravity, double _weightfactor)
		{
			CVector _q;
			GetDistributedLoad(out _q,_gravity,_weightfactor);
			_fq0 = _q;
			_fq0.Scale(0.5 * l0);
			_fq1 = _fq0;
			// For the orthonormal right-handed frame from Calc, Ey_i*Ez_j - Ey_j*Ez_i equals a
			// component of Ex, so these sums equal Ex x q; only the part of q across the axis
			// makes moment.
			_rq0.x = _q.y * Csys.Ey.y * Csys.Ez.x +
				_q.z * Csys.Ey.z*Csys.Ez.x -
				_q.y * Csys.Ey.x *Csys.Ez.y -
				_q.z * Csys.Ey.x * Csys.Ez.z;
			_rq0.y = -_q.x * Csys.Ey.y*Csys.Ez.x +
				_q.x *Csys.Ey.x * Csys.Ez.y +
				_q.z * Csys.Ey.z * Csys.Ez.y -
				_q.z * Csys.Ey.y * Csys.Ez.z;
			_rq0.z = -_q.x * Csys.Ey.z * Csys.Ez.x -
				_q.y * Csys.Ey.z * Csys.Ez.y +
				_q.x * Csys.Ey.x * Csys.Ez.z +
				_q.y * Csys.Ey.y * Csys.Ez.z;
			_rq0.Scale(l0 * l0/12.0);
			// The node 1 moment is the reverse of the node 0 moment, as for fixed ends under a
			// uniform load.
			_rq1.ReverseOf(_rq0);
		}

		/// <summary>
		/// Zero without a section; otherwise area times specific weight times l0, scaled by
		/// StiffnessMultiplier.
		/// </summary>
		public double Weight
		{
			get{
				if(this.CrossSection == null)
					return 0.0;
				return CrossSection.Area * CrossSection.Material.SpecificWeight * this.l0 * StiffnessMultiplier;
			}
		}
	}

}
