/*
 * Fills a voxel channel from a user-typed formula evaluated at every voxel. The constructor
 * registers twelve named inputs with an Evaluator and starts from the constant expression 0.0. For
 * each voxel, Apply sets those inputs from the world position, a user-chosen u, v, w domain,
 * derived radii and angles, and the current source and destination values, then stores the result
 * in a temporary buffer. The buffer is renormalized by the image renormalization settings before
 * it is composed into the destination. Changes to the expression, its variables, the domain or the
 * renormalization settings call FilterUpdate, and the expression plus its user-facing variable
 * values are written to and read from file chunks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;

using CSerializer;
using CGeometrica;
using MonolithLib;

namespace MonolithCore
{
    public class VoxelFilterFunction : VoxelChannelFilter
    {

        /// <summary>
        /// Created in the constructor and replaced only through the ExpressionEvaluator property.
        /// Clear detaches the change handler from it.
        /// </summary>
        private Evaluator expressionEvaluator = null;
        
        [CFileSerializableAttr]
        protected MonolithLib.CRange3 uvwRange = new MonolithLib.CRange3(-1, 1, -1, 1 ,-1, 1);

        [CFileSerializableAttr]
        protected ValueRangeSettings imageRenormalizationSettings = new ValueRangeSettings(0, 1, ValueRangeSettings.VALUERANGETYPE.MINMAXPREVIEW, true);
        

        public VoxelFilterFunction()
        {
            ExpressionEvaluator = new Evaluator();
            // x, y, z are world coordinates; u, v, w are domain coordinates; r and ruv are radii;
            // d is the destination value; s is the source value; phi and theta are angles. Apply
            // assigns all twelve for every voxel.
            ExpressionEvaluator.AddVariable("x", this, false);
            ExpressionEvaluator.AddVariable("y", this, false);
            ExpressionEvaluator.AddVariable("z", this, false);
            ExpressionEvaluator.AddVariable("u", this, false);
            ExpressionEvaluator.AddVariable("v", this, false);
            ExpressionEvaluator.AddVariable("w", this, false);
            ExpressionEvaluator.AddVariable("r", this, false);
            ExpressionEvaluator.AddVariable("d", this, false);
            ExpressionEvaluator.AddVariable("s", this, false);
            ExpressionEvaluator.AddVariable("ruv", this, false);
            ExpressionEvaluator.AddVariable("phi", this, false);
            ExpressionEvaluator.AddVariable("theta", this, false);
            ExpressionEvaluator.Build("0.0");
            // Subscribed after Build, so building the initial expression does not reach this
            // handler.
            ExpressionEvaluator.PropertyChanged += new PropertyChangedEventHandler(ExpressionEvaluator_PropertyChanged);

            imageRenormalizationSettings.PropertyChanged += new PropertyChangedEventHandler(imageRenormalizationSettings_PropertyChanged);
            uvwRange.PropertyChanged += new PropertyChangedEventHandler(uvwRange_PropertyChanged);
        }

        void uvwRange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FilterUpdate();
        }

        void imageRenormalizationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FilterUpdate();
        }

        void ExpressionEvaluator_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names trigger FilterUpdate. Other evaluator notifications
            // are ignored.
            if (e.PropertyName == "Variable" || e.PropertyName == "Expression")
            FilterUpdate();
        }

        override public void Clear()
        {
            // A new delegate built from the same target and method compares equal, so this removes
            // the handler added in the constructor.
            ExpressionEvaluator.PropertyChanged -= new PropertyChangedEventHandler(ExpressionEvaluator_PropertyChanged);
            base.Clear();
        }

        override public Guid GUID
        {
            get
            {
                return new Guid("{9FCBFB8C-40DB-4FF5-98B4-2BF3A2032799}");
            }
        }

        public Evaluator ExpressionEvaluator
        {
            get { return expressionEvaluator; }
            set
            {
                expressionEvaluator = value;
                NotifyPropertyChanged("ExpressionEvaluator");
            }
        }

        public override bool AppearsInUI
        {
            get { return true; }
        }

        public override string TypeName
        {
            get { return "Function"; }
        }

        public override VoxelCompositionFunction DefaultCompositionFunction
        {
            get { return new VoxelCompositionFunctionCopy(); }
        }

        public override string Description
        {
            get
            {
                return "function based geometry:" + "\n" + " This layer will generate a field defined by a user supplied formula";
            }
        }

        public override string CategoryName
        {
            get
            {
                return TOOLCATEGORIES.GENERATE;
            }
        }
        
        public override void Serialize(CSerializer.CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);

            // The expression is stored as text. Variable values go into a child group named
            // Variables, keyed by variable name.
            _parent.AddToken("Expression", ExpressionEvaluator.Expression);
            CRasterFileChunkGroup vars = _parent.AddGroup("Variables");
            Evaluator v = this.ExpressionEvaluator;
            foreach (EVVariableDef d in v.Variables.Values)
            {
                // Only variables that are not orphaned and have UI are written. DeSerialize
                // applies the same test when reading them back.
                if (d.IsOrphan == false && d.HasUI == true)
                {
                    vars.AddToken(d.Name, d.Value);
                }
            }

        }

        override public void DeSerialize(CSerializer.CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);

            // The expression is restored before the loop below, so the loop walks whatever
            // variable set the evaluator holds after this assignment.
            ExpressionEvaluator.Expression = _parent.GetDataByName<string>("Expression");

            CRasterFileChunkGroup vars = _parent.GetGroup("Variables");
            Evaluator v = this.ExpressionEvaluator;
            foreach (EVVariableDef d in v.Variables.Values)
            {
                if (d.IsOrphan == false && d.HasUI == true)
                {
                    d.Value = vars.GetDataByName<double>(d.Name);
                }
            }
            
        }

        override public bool BuildUI(WPFControlExtensions.UICreationContext uiContext)
        {
            base.BuildUI(uiContext);

            // Bound two-way to the evaluator's Expression, so a committed edit goes straight into
            // the evaluator. The evaluator's Expression change notification then reaches the
            // handler that calls FilterUpdate.
            TextBox textBox = uiContext.AddTextBoxEditableCommit(ExpressionEvaluator.Expression, "", "Expression", ExpressionEvaluator, BindingMode.TwoWay, null);
            textBox.IsTabStop = false;
            textBox.Background = new SolidColorBrush(Color.FromArgb(255, 105, 161, 209)); textBox.Background.Freeze();
            textBox.MinHeight = 150;
            textBox.Width = 200;
            textBox.HorizontalAlignment = HorizontalAlignment.Left;
            textBox.TextWrapping = TextWrapping.Wrap;

            // Every Push below is matched by a PopPanel: one for each of the three button panels,
            // plus the final one that closes this horizontal stack.
            uiContext.PushHorizontalStackPanel(false).HorizontalAlignment = HorizontalAlignment.Right;
            
            uiContext.PushPopButtonPanel("π", null, false);
            uiContext.AddTextBlock("formula parameters", "", "", null, BindingMode.TwoWay, null);
            ItemsControl itemsControl = uiContext.AddItemsControl(ExpressionEvaluator.OVariables, false, "OVariables", ExpressionEvaluator, BindingMode.TwoWay, null);
            itemsControl.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            uiContext.PopPanel();

            uiContext.PushPopButtonPanel("f(r)", null, false);
            uiContext.AddTextBlock("formula presets", "", "", null, BindingMode.TwoWay, null);
            // The binding is one-way to source. Picking a preset writes FormulaPreset, whose
            // setter loads that preset's formula and domain; the combo box never reads the
            // property back.
            uiContext.AddComboBox(null, FunctionFormula.Formulas, "", "FormulaPreset", uiContext.CurrentDataContext, BindingMode.OneWayToSource, null);
            uiContext.PopPanel();

            uiContext.PushPopButtonPanel("dom", null, false);
            uiContext.AddTextBlock("domain bounds", "", "", null, BindingMode.TwoWay, null);
            ContentControl boundsEditor = new ContentControl();
            // The range object itself is the content, so edits go directly to uvwRange and its
            // change handler.
            boundsEditor.Content = uvwRange;
            uiContext.AddControl(boundsEditor);
            uiContext.PopPanel();
            uiContext.PopPanel();

            EvaluatorControl c = new EvaluatorControl();
            c.DataContext = this.ExpressionEvaluator;
            uiContext.AddControl(c);

            ContentControl riSettingsUI = new ContentControl();
            riSettingsUI.Content = imageRenormalizationSettings;
            uiContext.AddControl(riSettingsUI);
            
            return true;
        }

        /// <summary>
        /// Holds the last chosen preset. Choosing a preset copies its formula and domain rather
        /// than linking to them.
        /// </summary>
        private FunctionFormula mFormulaPreset;

        public FunctionFormula FormulaPreset
        {
            get
            {
                return mFormulaPreset;
            }
            set
            {
                mFormulaPreset = value;
                // A null preset is stored, but the expression and domain are left unchanged.
                if (value != null)
                {
                    ExpressionEvaluator.Expression = value.Formula;
                    UVWRange = value.UVWRange;
                }
                NotifyPropertyChanged("FormulaPreset");
            }
        }

        
        public MonolithLib.CRange3 UVWRange
        {
            get
            {
                return uvwRange;
            }
            set
            {
                // Null is ignored. Values are copied into the existing range instance, so the
                // PropertyChanged subscription made in the constructor stays attached to the
                // object in use.
                if (value == null) return;
                uvwRange.Set( value);
            }
        }


        public ValueRangeSettings ImageRenormalizationSettings
        {
            get
            {
                return imageRenormalizationSettings;
            }
        } 

        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null) return;

            // AddVariable returns the definitions for these names, and the loop then writes those
            // definitions directly. The names match the ones registered in the constructor.
            EVVariableDef varX = ExpressionEvaluator.AddVariable("x", this, false);
            EVVariableDef varY = ExpressionEvaluator.AddVariable("y", this, false);
            EVVariableDef varZ = ExpressionEvaluator.AddVariable("z", this, false);
            EVVariableDef varU = ExpressionEvaluator.AddVariable("u", this, false);
            EVVariableDef varV = ExpressionEvaluator.AddVariable("v", this, false);
            EVVariableDef varW = ExpressionEvaluator.AddVariable("w", this, false);
            EVVariableDef varR = ExpressionEvaluator.AddVariable("r", this, false);
            EVVariableDef varD = ExpressionEvaluator.AddVariable("d", this, false);
            EVVariableDef varCurrentValue = ExpressionEvaluator.AddVariable("s", this, false);

            EVVariableDef varRUV = ExpressionEvaluator.AddVariable("ruv", this, false);
            EVVariableDef varAngle1 = ExpressionEvaluator.AddVariable("phi", this, false);
            EVVariableDef varAngle2 = ExpressionEvaluator.AddVariable("theta", this, false);

            double[] dstData = _dst.Data;
            double[] srcData = _src.Data;

            // A null composition function falls back to a copy.
            VoxelCompositionFunction func = _f == null ? VoxelCompositionFunction.Copy : _f;
            // Results go to a separate buffer, so d keeps reading the untouched destination values
            // for the whole loop.
            VoxelChannel valueBuffer = GetTempChannel( _dst );
            double[] valueBufferData = valueBuffer.Data;
            
            double u0 = uvwRange.U.T0;
            double v0 = uvwRange.V.T0;
            double w0 = uvwRange.W.T0;
            double u1 = uvwRange.U.T1;
            double v1 = uvwRange.V.T1;
            double w1 = uvwRange.W.T1;

            // Spacing that maps index 0 to T0 and index R-1 to T1. With R = 5 over [-1, 1], the
            // step is 0.5, giving -1, -0.5, 0, 0.5, 1. A resolution of 1 places its single voxel at T0.
            double dU = (u1 - u0) / Math.Max(1, _dst.Rx - 1);
            double dV = (v1 - v0) / Math.Max(1, _dst.Ry - 1);
            double dW = (w1 - w0) / Math.Max(1, _dst.Rz - 1);
            
            int index = 0;
            // z is outermost and x innermost, so index follows the channel's x-fastest data order.
            for (int k = 0; k < _dst.Rz; k++)
            {
                // World coordinates start at the channel origin and advance by its voxel spacing,
                // independently of the u, v, w domain.
                varZ.Value = _dst.Z0 + k * _dst.DDZ;
                varW.Value = w0 + k * dW;
                for (int j = 0; j < _dst.Ry; j++)
                {
                    varY.Value = _dst.Y0 + j * _dst.DDY;
                    varV.Value = v0 + j * dV;
                    for (int i = 0; i < _dst.Rx; i++)
                    {
                        varX.Value = _dst.X0 + i * _dst.DDX;
                        varU.Value = u0 + i * dU;

                        // r is the distance of the world position from the world origin, while ruv
                        // below measures from the domain origin.
                        varR.Value = Math.Sqrt(varX.Value * varX.Value + varY.Value * varY.Value + varZ.Value * varZ.Value);
                        varRUV.Value = Math.Sqrt(varU.Value * varU.Value + varV.Value * varV.Value + varW.Value * varW.Value);
                        // theta is the angle in the u-v plane, shifted into 0 to 2π. For example,
                        // u = 0, v = -1 gives atan2 = -π/2, which becomes 3π/2.
                        varAngle2.Value = Math.Atan2(varV.Value, varU.Value);
                        if (varAngle2.Value < 0)
                            varAngle2.Value += 2 * Math.PI;

                        // phi is the elevation above the u-v plane, from -π/2 to π/2; u = v = 0, w
                        // = 1 gives asin(1) = π/2. At the domain origin ruv is 0, so phi is set to
                        // 0 instead of dividing by zero.
                        if (varRUV.Value == 0)
                            varAngle1.Value = 0;
                        else
                            varAngle1.Value = Math.Asin(varW.Value / varRUV.Value);

                        // d is the existing destination value and s is the source value at this
                        // same voxel.
                        varD.Value = dstData[index];
                        varCurrentValue.Value = srcData[index];
                        valueBufferData[index] = ExpressionEvaluator.Evaluate();
                        index++;
                    }
                }
            }
            // Renormalization acts on the whole buffer at once, after every voxel has been
            // evaluated and before composition.
            imageRenormalizationSettings.Apply(valueBuffer);

            if (_mask != null)
            {
                double[] maskDataD = _mask.Data;
                for (int j = 0; j < _dst.RTotal; j++)
                {
                    // With a mask, each voxel's mask value is passed as the third argument to the
                    // composition.
                    dstData[j] = func.Apply(valueBufferData[j], dstData[j], maskDataD[j]);
                }
            }
            else
            {
                for (int j = 0; j < _dst.RTotal; j++)
                {
                    dstData[j] = func.Apply(valueBufferData[j], dstData[j]);
                }
            }

            // Signals that the destination data was changed in place.
            _dst.VoxelsChanged();
        }
        public override BitmapImage Icon
        {
            get
            {
                return WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/tool_formulafield.png", "MonolithCore");
            }
        }
    }
}
