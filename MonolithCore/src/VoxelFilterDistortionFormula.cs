/*
 * Remaps voxels through three editable expressions that give, for each destination voxel, the
 * source position to sample. Before evaluation, Apply sets shared variables for each voxel: world
 * x, y, z; grid-normalized u, v, w in -1..1; radii r and ruv; and the angles theta and phi. The U,
 * V and W evaluators each return a coordinate in -1..1, which is rescaled to 0..1 and used to
 * sample the source. The sampled values land in a temporary channel that is then composited into
 * the destination. V and W are constructed from U and variables are registered only on U, so
 * serialization and the parameter list both go through U. Choosing a preset overwrites all three
 * expressions, and any expression or variable change reruns the filter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using CSerializer;
using MonolithLib;
using WPFControlExtensions;
namespace MonolithCore {
    public class VoxelFilterDistortionFormula : VoxelFilterDistortion {
        private Evaluator                expressionEvaluatorU;
        private Evaluator                expressionEvaluatorV;
        private Evaluator                expressionEvaluatorW;
        /// <summary>
        /// Last preset chosen in the combo box; setting it copies that preset's formulas into the
        /// evaluators.
        /// </summary>
        private DistortionFormula        mFormulaPreset;

        /// <summary>
        /// Variables must be registered before Build. The defaults "u", "v" and "w" make a fresh
        /// filter sample each voxel at its own normalized position: u = -1 becomes (−1 + 1) * 0.5 =
        /// 0.
        /// </summary>
        public VoxelFilterDistortionFormula() {
            ExpressionEvaluatorU = new Evaluator();
            ExpressionEvaluatorV = new Evaluator(ExpressionEvaluatorU);
            ExpressionEvaluatorW = new Evaluator(ExpressionEvaluatorU);

            ExpressionEvaluatorU.AddVariable("x", this, false);
            ExpressionEvaluatorU.AddVariable("y", this, false);
            ExpressionEvaluatorU.AddVariable("z", this, false);
            ExpressionEvaluatorU.AddVariable("u", this, false);
            ExpressionEvaluatorU.AddVariable("v", this, false);
            ExpressionEvaluatorU.AddVariable("w", this, false);
            ExpressionEvaluatorU.AddVariable("r", this, false);
            ExpressionEvaluatorU.AddVariable("ruv", this, false);
            ExpressionEvaluatorU.AddVariable("phi", this, false);
            ExpressionEvaluatorU.AddVariable("theta", this, false);
            ExpressionEvaluatorU.Build("u");
            ExpressionEvaluatorV.Build("v");
            ExpressionEvaluatorW.Build("w");
            // All three evaluators share one handler, so editing any expression or variable
            // triggers FilterUpdate.
            ExpressionEvaluatorU.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ExpressionEvaluator_PropertyChanged);
            ExpressionEvaluatorV.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ExpressionEvaluator_PropertyChanged);
            ExpressionEvaluatorW.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ExpressionEvaluator_PropertyChanged);
        }
        /// <summary>
        /// Other property changes on an evaluator are ignored and do not rerun the filter.
        /// </summary>
        private void ExpressionEvaluator_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "Variable" || e.PropertyName == "Expression")
                FilterUpdate();
        }
        /// <summary>
        /// Removing a new delegate with the same target and method detaches the handler added in
        /// the constructor, because C# delegates compare by target and method.
        /// </summary>
        public override void Clear() {
            ExpressionEvaluatorU.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ExpressionEvaluator_PropertyChanged);
            ExpressionEvaluatorV.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ExpressionEvaluator_PropertyChanged);
            ExpressionEvaluatorW.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ExpressionEvaluator_PropertyChanged);
            base.Clear();
        }
        public override Guid GUID {
            get {
                return new Guid("{AF11D91A-F193-4ACC-B6B4-CA55C59D6D64}");
            }
        }


        public Evaluator ExpressionEvaluatorU {
            get { return expressionEvaluatorU; }
            set {
                expressionEvaluatorU = value;
                NotifyPropertyChanged("ExpressionEvaluatorU");
            }
        }

        public Evaluator ExpressionEvaluatorV {
            get { return expressionEvaluatorV; }
            set {
                expressionEvaluatorV = value;
                NotifyPropertyChanged("ExpressionEvaluatorV");
            }
        }

        public Evaluator ExpressionEvaluatorW {
            get { return expressionEvaluatorW; }
            set {
                expressionEvaluatorW = value;
                NotifyPropertyChanged("ExpressionEvaluatorW");
            }
        }

        public override bool AppearsInUI {
            get { return true; }
        }
        public override string TypeName {
            get { return "Distortion"; }
        }
        public override string Description {
            get { return "function based distortion filter"; }
        }
        public override string CategoryName {
            get { return TOOLCATEGORIES.DISTORT; }
        }

        /// <summary>
        /// Stores the three expressions as tokens, plus a "Variables" group holding the values of
        /// U's variables that are not orphaned and have UI.
        /// </summary>
        public override void Serialize(CSerializer.CRasterFileChunkGroup _parent) {
            base.Serialize(_parent);
            _parent.AddToken("ExpressionU", ExpressionEvaluatorU.Expression);
            _parent.AddToken("ExpressionV", ExpressionEvaluatorV.Expression);
            _parent.AddToken("ExpressionW", ExpressionEvaluatorW.Expression);

            CRasterFileChunkGroup variablesGroup = _parent.AddGroup("Variables");
            foreach (EVVariableDef evv in ExpressionEvaluatorU.Variables.Values) {
                if (!evv.IsOrphan && evv.HasUI) {
                    variablesGroup.AddToken(evv.Name, evv.Value);
                }
            }
        }
        /// <summary>
        /// Reads the same token names and expects the "Variables" group. Expressions are assigned
        /// first, so the loop walks whatever variables U holds after those assignments.
        /// </summary>
        public override void DeSerialize(CSerializer.CRasterFileChunkGroup _parent) {
            base.DeSerialize(_parent);
            ExpressionEvaluatorU.Expression = _parent.GetDataByName<string>("ExpressionU");
            ExpressionEvaluatorV.Expression = _parent.GetDataByName<string>("ExpressionV");
            ExpressionEvaluatorW.Expression = _parent.GetDataByName<string>("ExpressionW");


            CRasterFileChunkGroup variablesGroup = _parent.GetGroup("Variables");
            foreach (EVVariableDef evv in ExpressionEvaluatorU.Variables.Values) {
                if (!evv.IsOrphan && evv.HasUI) {
                    evv.Value = variablesGroup.GetDataByName<double>(evv.Name);
                }
            }
        }
        /// <summary>
        /// Adds three expression boxes, one bound to each evaluator's Expression. It then opens a
        /// right-aligned row with two pop-out panels: one lists U's variables as parameters and one
        /// offers presets.
        /// </summary>
        public override bool BuildUI(UICreationContext uiContext) {
            base.BuildUI(uiContext);

            TextBox tbFunctionU = uiContext.AddTextBoxEditableCommit(ExpressionEvaluatorU.Expression, "", "Expression", ExpressionEvaluatorU, BindingMode.TwoWay, null);
            tbFunctionU.Background = new SolidColorBrush(Color.FromArgb(255, 105, 161, 209));
            // Freezing makes the brush immutable, as WPF allows for Freezable objects.
            tbFunctionU.Background.Freeze();
            tbFunctionU.MinHeight = 50;
            tbFunctionU.Width = 150;
            tbFunctionU.TextWrapping = TextWrapping.Wrap;
      

            TextBox tbFunctionV = uiContext.AddTextBoxEditableCommit(ExpressionEvaluatorV.Expression, "", "Expression", ExpressionEvaluatorV, BindingMode.TwoWay, null);
            tbFunctionV.Background = new SolidColorBrush(Color.FromArgb(255, 105, 161, 209));
            tbFunctionV.Background.Freeze();
            tbFunctionV.MinHeight = 50;
            tbFunctionV.Width = 150;
            tbFunctionV.TextWrapping = TextWrapping.Wrap;
 

            TextBox tbFunctionW = uiContext.AddTextBoxEditableCommit(ExpressionEvaluatorW.Expression, "", "Expression", ExpressionEvaluatorW, BindingMode.TwoWay, null);
            tbFunctionW.Background = new SolidColorBrush(Color.FromArgb(255, 105, 161, 209));
            tbFunctionW.Background.Freeze();
            tbFunctionW.MinHeight = 50;
            tbFunctionW.Width = 150;
            tbFunctionW.TextWrapping = TextWrapping.Wrap;


            StackPanel panelHorizontal = uiContext.PushHorizontalStackPanel(false);
            panelHorizontal.HorizontalAlignment = HorizontalAlignment.Right; 
            uiContext.PushPopButtonPanel("π", null, false);
            uiContext.AddTextBlock("formula parameters", "", "", null, BindingMode.TwoWay, null);
            ItemsControl itemsControl1 = uiContext.AddItemsControl(ExpressionEvaluatorU.OVariables, false, "OVariables", ExpressionEvaluatorU, BindingMode.TwoWay, null);
            itemsControl1.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            uiContext.PopPanel();
 
            uiContext.PushPopButtonPanel("f(r)", null, false);
            uiContext.AddTextBlock("formula presets", "", "", null, BindingMode.TwoWay, null);
            // OneWayToSource lets the combo box push the selection into FormulaPreset without
            // being driven back from it.
            uiContext.AddComboBox(null, DistortionFormula.Formulas, "", "FormulaPreset", uiContext.CurrentDataContext, BindingMode.OneWayToSource, null);
            uiContext.PopPanel();




            // Closes the horizontal row opened by PushHorizontalStackPanel; the two pop-out panels
            // were already closed.
            uiContext.PopPanel();
            return true;
        }

        public DistortionFormula FormulaPreset {
            get { return mFormulaPreset; }
            set {
                mFormulaPreset = value;
                // A null preset is stored but leaves the current expressions unchanged.
                if (value != null) {
                    ExpressionEvaluatorU.Expression = value.FormulaU;
                    ExpressionEvaluatorV.Expression = value.FormulaV;
                    ExpressionEvaluatorW.Expression = value.FormulaW;
                }
                NotifyPropertyChanged("FormulaPreset");
            }
        }

        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f) {
            if (_dst == null || _src == null) {
                return;
            }

            // The returned definitions are the handles the voxel loop writes before each
            // evaluation.
            EVVariableDef varX = ExpressionEvaluatorU.AddVariable("x", this, false);
            EVVariableDef varY = ExpressionEvaluatorU.AddVariable("y", this, false);
            EVVariableDef varZ = ExpressionEvaluatorU.AddVariable("z", this, false);
            EVVariableDef varU = ExpressionEvaluatorU.AddVariable("u", this, false);
            EVVariableDef varV = ExpressionEvaluatorU.AddVariable("v", this, false);
            EVVariableDef varW = ExpressionEvaluatorU.AddVariable("w", this, false);
            EVVariableDef varR = ExpressionEvaluatorU.AddVariable("r", this, false);
            EVVariableDef varRUV = ExpressionEvaluatorU.AddVariable("ruv", this, false);
            EVVariableDef varPhi = ExpressionEvaluatorU.AddVariable("phi", this, false);
            EVVariableDef varTheta = ExpressionEvaluatorU.AddVariable("theta", this, false);

            double dddx = 1.0 / (_dst.Rz - 1);
            double dddy = 1.0 / (_dst.Ry - 1);
            double dddz = 1.0 / (_dst.Rx - 1);

            double[] outputData = _dst.Data;
            double[] srcData = _src.Data;
            // A null composition function falls back to a plain copy.
            VoxelCompositionFunction compositionFunction = _f == null ? VoxelCompositionFunction.Copy : _f;

            // Results go to a temporary channel taken from _dst and are only composited once every
            // voxel has been sampled.
            VoxelChannel distorted = GetTempChannel(_dst);
            double[] distortedData = distorted.Data;

            // u, v and w cover the fixed range -1 to 1 across the grid, whatever the world extent.
            // A resolution of 1 on an axis gives a zero step, so that axis stays at its minimum.
            double min_U = -1;
            double min_V = -1;
            double min_W = -1;
            double max_U = 1;
            double max_V = 1;
            double max_W = 1;

            // Step across -1..1 per voxel. With Rx = 5, du = 0.5 and u takes -1, -0.5, 0, 0.5, 1.
            // With a resolution of 1 the step is 0.
            double du = _dst.Rx > 1 ? (max_U - min_U) / (_dst.Rx - 1) : 0;
            double dv = _dst.Ry > 1 ? (max_V - min_V) / (_dst.Ry - 1) : 0;
            double dw = _dst.Rz > 1 ? (max_W - min_W) / (_dst.Rz - 1) : 0;

            // id advances x fastest, then y, then z, matching the data layout, so it equals
            // k*Rx*Ry + j*Rx + i.
            int id = 0;
            for (int k = 0; k < _dst.Rz; k++) {
                // World position comes from the channel origin plus index times spacing.
                varZ.Value = _dst.Z0 + k * _dst.DDZ;
                varW.Value = min_W + k * dw;
                for (int j = 0; j < _dst.Ry; j++) {
                    varY.Value = _dst.Y0 + j * _dst.DDY;
                    varV.Value = min_V + j * dv;
                    for (int i = 0; i < _dst.Rx; i++) {
                        varX.Value = _dst.X0 + i * _dst.DDX;
                        varU.Value = min_U + i * du;

                        // r measures distance in world units from the world origin; ruv measures
                        // the same in normalized units from the grid centre.
                        varR.Value = Math.Sqrt(varX.Value * varX.Value + varY.Value * varY.Value + varZ.Value * varZ.Value);
                        varRUV.Value = Math.Sqrt(varU.Value * varU.Value + varV.Value * varV.Value + varW.Value * varW.Value);

                        // Atan2 returns -π..π, and negatives are shifted into 0..2π. For u = 0 and
                        // v = -1 the angle is -π/2, stored as 3π/2.
                        varTheta.Value = Math.Atan2(varV.Value, varU.Value);
                        if (varTheta.Value < 0)
                            varTheta.Value += Math.PI * 2.0;
                        // Elevation asin(w / ruv) lies in -π/2..π/2. A voxel with ruv of 0 gets 0,
                        // which avoids dividing by zero.
                        if (varRUV.Value == 0)
                            varPhi.Value = 0;
                        else
                            varPhi.Value = Math.Asin(varW.Value / varRUV.Value);

                        // All three expressions see the same variable values for this voxel.
                        double uValue = ExpressionEvaluatorU.Evaluate();
                        double vValue = ExpressionEvaluatorV.Evaluate();
                        double wValue = ExpressionEvaluatorW.Evaluate();

                        // Maps -1..1 onto the 0..1 range that normalized sampling takes; a result
                        // of 0.5 samples at 0.75.
                        distortedData[id] = _src.GetDataAtNormalizedCoordinates((uValue + 1.0) * 0.5, (vValue + 1.0) * 0.5, (wValue + 1.0) * 0.5);
                        id++;
                    }
                }
            }

            // The mask value is passed to the composition as a third argument per voxel.
            if (_mask != null) {
                double[] maskData = _mask.Data;
                for (int i = 0; i < _dst.RTotal; i++) {
                    outputData[i] = compositionFunction.Apply(distortedData[i], outputData[i], maskData[i]);
                }
            }
            else {
                for (int i = 0; i < _dst.RTotal; i++) {
                    outputData[i] = compositionFunction.Apply(distortedData[i], outputData[i]);
                }
            }

            // Listeners are told the destination changed only after compositing finishes.
            _dst.VoxelsChanged();
        }

        public override System.Windows.Media.Imaging.BitmapImage Icon {
            get { return WPFHelper.GetImageFromResource("Resources/tool_formuladistort.png", "MonolithCore"); }
        }

    }
}
