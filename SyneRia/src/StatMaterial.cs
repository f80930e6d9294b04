/*
 * Defines structural material records and a static catalogue of preset materials from which new
 * instances are filled. The static constructor builds one Stock entry per material type, then
 * stamps each entry with its index as its type. The constructors, the MaterialType setter and the
 * dummy-material toggle all restore values by copying a Stock entry field by field through CopyOf,
 * which leaves Name and id alone. Em also serves as a flag: a non-positive modulus marks a
 * weight-only material.
 */
using CGeometrica;


using Daltevo;


namespace SyneRia
{
    public class StatMaterial
    {
        /// <summary>
        /// Multiplied by Density in SpecificWeight to turn mass per volume into weight per volume.
        /// </summary>
        public const double c_grav = 9.80665002864;

        /// <summary>
        /// Index of the Stock entry these values came from; CopyOf carries it over, and clearing
        /// the dummy flag reloads the full stock values from it.
        /// </summary>
        private MATERIALTYPES _materialType;
 

        public string Name = "";
        /// <summary>
        /// CopyOf never copies id, so a material built from a stock entry keeps its own.
        /// </summary>
        public int id;

        /// <summary>
        /// Young's modulus in Pa, as labelled by ToString; a value of 0 or below makes
        /// IsPureWeightDummyMaterial true.
        /// </summary>
        public double Em;
        public double Gm;

        public double Density;
        public double Poisson;

  
        public double Price;
        public double YieldStress;


        /// <summary>
        /// No stock entry sets this, so it stays 0 unless assigned, although CopyOf still carries
        /// it.
        /// </summary>
        public double BulkModulus;

        // Thermal Expansion, wrt unit temperature.

        public double alfa = 0;

        // Fibre-reinforced materials
        public double E90 = 0;
        /// <summary>
        /// alfa, E90 and M90 stay 0 in every stock entry; CopyOf copies them anyway.
        /// </summary>
        public double M90 = 0;

    
        /// <summary>
        /// Indexed by (int)MATERIALTYPES. The entries are shared instances, so editing one changes
        /// what every later copy receives, while materials already built hold their own copied
        /// values.
        /// </summary>
        public static StatMaterial[] Stock;



        static StatMaterial()
        {
            // The size must equal the number of entries filled below, because the final loop
            // dereferences every slot from 0 to Length-1.
            Stock = new StatMaterial[13];

            Stock[(int)MATERIALTYPES.GENERIC] = new StatMaterial("Generic");

            Stock[(int)MATERIALTYPES.GENERIC].Em = 1;
            Stock[(int)MATERIALTYPES.GENERIC].Gm = 1;
            Stock[(int)MATERIALTYPES.GENERIC].Density = 1;
            Stock[(int)MATERIALTYPES.GENERIC].Poisson = 0.2;
            Stock[(int)MATERIALTYPES.GENERIC].Price = 1;
            Stock[(int)MATERIALTYPES.GENERIC].YieldStress = 1;

            Stock[(int)MATERIALTYPES.STEEL] = new StatMaterial("Steel");

            Stock[(int)MATERIALTYPES.STEEL].Em = 2.1e11;
            Stock[(int)MATERIALTYPES.STEEL].Gm = 7.6e10;
            Stock[(int)MATERIALTYPES.STEEL].Density = 7800;
            Stock[(int)MATERIALTYPES.STEEL].Poisson = 0.29;
            Stock[(int)MATERIALTYPES.STEEL].Price = 0.5;
            Stock[(int)MATERIALTYPES.STEEL].YieldStress = 2e8;//Pa

            // Differs from Generic only in Poisson (0.3 against 0.2).
            Stock[(int)MATERIALTYPES.UNIT] = new StatMaterial("Unit");

            Stock[(int)MATERIALTYPES.UNIT].Em = 1;
            Stock[(int)MATERIALTYPES.UNIT].Gm = 1;
            Stock[(int)MATERIALTYPES.UNIT].Density = 1;
            Stock[(int)MATERIALTYPES.UNIT].Poisson = 0.3;
            Stock[(int)MATERIALTYPES.UNIT].Price = 1;
            Stock[(int)MATERIALTYPES.UNIT].YieldStress = 1;

            Stock[(int)MATERIALTYPES.HIGHSTRENGTHSTEEL] = new StatMaterial("High Strength Steel[4340]");

            Stock[(int)MATERIALTYPES.HIGHSTRENGTHSTEEL].Em = 2.1e11;
            Stock[(int)MATERIALTYPES.HIGHSTRENGTHSTEEL].Gm = 7.6e10;
            Stock[(int)MATERIALTYPES.HIGHSTRENGTHSTEEL].Density = 7800;
            Stock[(int)MATERIALTYPES.HIGHSTRENGTHSTEEL].Poisson = 0.29;
            Stock[(int)MATERIALTYPES.HIGHSTRENGTHSTEEL].Price = 0.25;
            Stock[(int)MATERIALTYPES.HIGHSTRENGTHSTEEL].YieldStress = 1.24e9;//Pa

            Stock[(int)MATERIALTYPES.STAINLESSSTEEL] = new StatMaterial("Stainless Steel[304]");

            Stock[(int)MATERIALTYPES.STAINLESSSTEEL].Em = 2.1e11;
            Stock[(int)MATERIALTYPES.STAINLESSSTEEL].Gm = 7.6e10;
            Stock[(int)MATERIALTYPES.STAINLESSSTEEL].Density = 7800;
            Stock[(int)MATERIALTYPES.STAINLESSSTEEL].Poisson = 0.28;
            Stock[(int)MATERIALTYPES.STAINLESSSTEEL].Price = 2.7;
            Stock[(int)MATERIALTYPES.STAINLESSSTEEL].YieldStress = 2.4e8;//Pa

            Stock[(int)MATERIALTYPES.CONCRETE] = new StatMaterial("Concrete");

            Stock[(int)MATERIALTYPES.CONCRETE].Em = 4.8e10;
            Stock[(int)MATERIALTYPES.CONCRETE].Gm = 20000000000.0;
            Stock[(int)MATERIALTYPES.CONCRETE].Density = 2549.290008;
            Stock[(int)MATERIALTYPES.CONCRETE].Poisson = 0.2;
            Stock[(int)MATERIALTYPES.CONCRETE].Price = 0.05;
            Stock[(int)MATERIALTYPES.CONCRETE].YieldStress = 2.5e7;//Pa

            Stock[(int)MATERIALTYPES.OAK] = new StatMaterial("Oak");

            Stock[(int)MATERIALTYPES.OAK].Em = 10000000000.0;
            Stock[(int)MATERIALTYPES.OAK].Density = 713.80099996579997;
            Stock[(int)MATERIALTYPES.OAK].Poisson = 0.2;

            // Derives the shear modulus as E/(2(1+ν)): 1e10/(2·1.2) ≈ 4.17e9 Pa. Em and Poisson
            // must be set before this line.
            Stock[(int)MATERIALTYPES.OAK].Gm = 0.5 * Stock[(int)MATERIALTYPES.OAK].Em / (1.0 + Stock[(int)MATERIALTYPES.OAK].Poisson);
            Stock[(int)MATERIALTYPES.OAK].Price = 0;
            Stock[(int)MATERIALTYPES.OAK].YieldStress = 4e7;//Pa

            Stock[(int)MATERIALTYPES.RUBBER] = new StatMaterial("Rubber");

            Stock[(int)MATERIALTYPES.RUBBER].Em = 10000000.0;
            Stock[(int)MATERIALTYPES.RUBBER].Density = 927.941750;
            Stock[(int)MATERIALTYPES.RUBBER].Poisson = 0.48;
            // Entered as a literal that is close to E/(2(1+ν)) = 1e7/2.96 ≈ 3.378e6 Pa.
            Stock[(int)MATERIALTYPES.RUBBER].Gm = 3378380.0;
            Stock[(int)MATERIALTYPES.RUBBER].Price = 0;
            Stock[(int)MATERIALTYPES.RUBBER].YieldStress = 0;//Pa

            Stock[(int)MATERIALTYPES.GRP] = new StatMaterial("GFRP laminate");

            Stock[(int)MATERIALTYPES.GRP].Em = 2.6e10;
            Stock[(int)MATERIALTYPES.GRP].Density = 1800;
            Stock[(int)MATERIALTYPES.GRP].Poisson = 0.28;
            Stock[(int)MATERIALTYPES.GRP].Gm = 10000000000;
            Stock[(int)MATERIALTYPES.GRP].Price = 3.9;
            Stock[(int)MATERIALTYPES.GRP].YieldStress = 1.25e8;

            Stock[(int)MATERIALTYPES.GLASS] = new StatMaterial("Glass");

            Stock[(int)MATERIALTYPES.GLASS].Em = 6.5e10;
            Stock[(int)MATERIALTYPES.GLASS].Density = 2500;
            Stock[(int)MATERIALTYPES.GLASS].Poisson = 0.23;
            Stock[(int)MATERIALTYPES.GLASS].Gm = 2.6e10;
            Stock[(int)MATERIALTYPES.GLASS].Price = 1.35;
            Stock[(int)MATERIALTYPES.GLASS].YieldStress = 3.5e9;//Pa

            Stock[(int)MATERIALTYPES.CARBONFRP] = new StatMaterial("Carbon Fibre Laminate (Graphite)");

            Stock[(int)MATERIALTYPES.CARBONFRP].Em = 1.25e11;
            Stock[(int)MATERIALTYPES.CARBONFRP].Density = 1500;
            Stock[(int)MATERIALTYPES.CARBONFRP].Poisson = 0.28;
            Stock[(int)MATERIALTYPES.CARBONFRP].Gm = 5.3e10;
            Stock[(int)MATERIALTYPES.CARBONFRP].Price = 110.0;
            Stock[(int)MATERIALTYPES.CARBONFRP].YieldStress = 2e8;

           

            Stock[(int)MATERIALTYPES.EPS] = new StatMaterial("EPS ThermoPlastic");

            Stock[(int)MATERIALTYPES.EPS].Em = 3170000;
            Stock[(int)MATERIALTYPES.EPS].Density = 32;
            Stock[(int)MATERIALTYPES.EPS].Poisson = 0.30;
            Stock[(int)MATERIALTYPES.EPS].Gm = 240000;
            Stock[(int)MATERIALTYPES.EPS].Price = 110.0;
            Stock[(int)MATERIALTYPES.EPS].YieldStress = 7e7;


            Stock[(int)MATERIALTYPES.ALUMINUM] = new StatMaterial("Aluminum");

            Stock[(int)MATERIALTYPES.ALUMINUM].Em = 75.5e9;
            Stock[(int)MATERIALTYPES.ALUMINUM].Density = 2800;
            Stock[(int)MATERIALTYPES.ALUMINUM].Poisson = 0.33;
            Stock[(int)MATERIALTYPES.ALUMINUM].Gm = 26e9;
            Stock[(int)MATERIALTYPES.ALUMINUM].Price = 110.0;
            Stock[(int)MATERIALTYPES.ALUMINUM].YieldStress = 2.76e11;

            // The name-only constructor leaves _materialType at the enum default, so each entry is
            // tagged here with the type that indexes it.
            for (int i = 0; i < Stock.Length; i++) Stock[i]._materialType = (MATERIALTYPES)i;
        }


        // Constructors
        public StatMaterial(string _name) { Name = _name; }
        /// <summary>
        /// Copies every stock value, including the type, then sets Name, because CopyOf does not
        /// copy it; id keeps its default.
        /// </summary>
        public StatMaterial(MATERIALTYPES _type, string _name)
        {
            this.CopyOf(StatMaterial.Stock[(int)_type]);
            this.Name = _name;
        }
     

        /// <summary>
        /// Produces, for steel, text such as FEMaterial:[STEEL][E=… Pa, ν=0.29, ρ=7800 kg/m³],
        /// using the current culture's number format.
        /// </summary>
        public override string ToString()
        {
            string acc = "FEMaterial:[" + _materialType.ToString() + "]";

            acc += "[";
            acc += "E="+Em.ToString() + " Pa";
            acc += ", ν=" + Poisson.ToString();            
            acc += ", ρ=" + Density.ToString() + " kg/m³]";
            return acc;
        }

        /// <summary>
        /// Copies the numeric properties and the type by value, so later edits to the source do not
        /// reach this instance; Name and id are not copied.
        /// </summary>
        public void CopyOf(StatMaterial m)
        {
            this.Em = m.Em;
            this.Gm = m.Gm;
            this.Density = m.Density;
            this.Poisson = m.Poisson;
            this.Price = m.Price;
            this.YieldStress = m.YieldStress;
            this.BulkModulus = m.BulkModulus;
            this.alfa = m.alfa;
            this.E90 = m.E90;
            this.M90 = m.M90;
            this._materialType = m._materialType;
        }



        /// <summary>
        /// Setting true changes only Em to -1, so Density and SpecificWeight still hold. Setting
        /// false reloads every stock value for the current type, which discards any custom edits.
        /// </summary>
        public bool IsPureWeightDummyMaterial { get { return Em <= 0; } set
        {
            if (value) this.Em = -1;
            else this.SetType(this._materialType);
        } }

        /// <summary>
        /// Populates the elastic properties of this material given general type.
        /// </summary>
        private void SetType(MATERIALTYPES _type)
        {
            this.CopyOf(StatMaterial.Stock[(int)_type]);
        }

        /// <summary>
        /// Assigns only these six fields, leaving BulkModulus, alfa, E90, M90 and the type as they
        /// were.
        /// </summary>
        private void SetProperties(double _Em_pascal, double _Gm_pascal, double _p_kg_m3, double _poissonratio, double _price, double _yieldstress_pascal)
        {
            Em = _Em_pascal;
            Gm = _Gm_pascal;
            Density = _p_kg_m3;
            Poisson = _poissonratio;
            Price = _price;
            YieldStress = _yieldstress_pascal;
        }

        /// <summary>
        /// Assigning a type, even the current one, overwrites all copied fields with the stock
        /// values; Name is kept.
        /// </summary>
        public MATERIALTYPES MaterialType { get { return _materialType; } set { CopyOf(StatMaterial.Stock[(int)value]); } }


        /// <summary>
        /// Steel: 7800 · 9.80665 ≈ 76 492 N/m³.
        /// </summary>
        public double SpecificWeight { get { return Density * c_grav; } }
    }
}
