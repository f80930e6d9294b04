/*
 * Blends two materials into the properties of a mixed material. Density and Poisson ratio are
 * interpolated linearly by the share of material0. The elastic modulus instead uses a weight read
 * from a serialized strength curve at that share, so stiffness can follow a different path than
 * mass. Changes in either material are raised again with a "material0." or "material1." prefix.
 */
using System.ComponentModel;
using CSerializer;
using SyneRia;
using CGeometrica;
using MonolithLib;

namespace MonolithCore
{
    public class MLStatBiMaterial : VObjectNotifySerializeBase
    {
        [CFileSerializableAttr]
        protected ValueInterpolator strengthGraph = new ValueInterpolator("strength", 3, 0.0, 1.0, 0.0, 1.0);
        [CFileSerializableAttr]
        private MLStatMaterial material0 = new MLStatMaterial();
        [CFileSerializableAttr]
        private MLStatMaterial material1 = new MLStatMaterial();

        public MLStatBiMaterial()
        {
            // The three control points get Y values 0, 0.5 and 1 as the starting shape of the
            // editable curve.
            strengthGraph.ControlPoints[0].Y = 0.0;
            strengthGraph.ControlPoints[1].Y = 0.5;
            strengthGraph.ControlPoints[2].Y = 1.0;

            // EGPA is in units scaled by 1e9, so these defaults set E to 1e9 and 4e9.
            material0.EGPA = 1.0;
            material0.Nu = 0.3;
            material0.Density = 1.17;

            material1.EGPA = 4.0;
            material1.Nu = 0.3;
            material1.Density = 1.17;

            material0.PropertyChanged += new PropertyChangedEventHandler(material0_PropertyChanged);
            material1.PropertyChanged += new PropertyChangedEventHandler(material1_PropertyChanged);

        }

        void material0_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("material0." + e.PropertyName);
        }

        void material1_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("material1." + e.PropertyName);
        }

        public ValueInterpolator StrengthGraph
        {
            get { return strengthGraph; }
        }
        

        public MLStatMaterial Material0
        {
            get { return material0; }
        }


        public MLStatMaterial Material1
        {
            get { return material1; }
        }

        public StatMaterial MaterialAtMix(double material0Percentage)
        {
            double strength = strengthGraph.ValueAt(material0Percentage);
            StatMaterial ret = new StatMaterial("o");

            ret.Density = material0.Density * material0Percentage + material1.Density * (1.0 - material0Percentage);
            // For example, if the curve gives 0.25 here, E is 1e9*0.25 + 4e9*0.75 = 3.25e9 with
            // the default materials.
            ret.Em = material0.E * strength + material1.E * (1.0 - strength);
            ret.Poisson = material0.Nu * material0Percentage + material1.Nu * (1.0 - material0Percentage);

            return ret;
        }

        public void Apply(StatCube c)
        {
            // The cube's ratio is the share of material1, so a ratio of 1 gives a material0 share
            // of 0 and the cube takes material1's values.
            double materialPercent = 1.0 - c.inputMaterialRatio;
            double strength = strengthGraph.ValueAt(materialPercent);
            c.MatDensity = material0.Density * materialPercent + material1.Density * (1.0 - materialPercent);
            c.MatElasticModulus = material0.E * strength + material1.E * (1.0 - strength);
            c.MatPoissonRatio = material0.Nu * materialPercent + material1.Nu * (1.0 - materialPercent);
        }

    }
}
