/*
 * Wraps a voxel-based static structural analysis and density optimization as a scene object: the
 * solver, a StatSystem3D, works in meters while inputs, images and drawing use Rhino inches. Reset
 * rebuilds the solver grid from inputImage. It sizes the grid, drops cubes whose sampled shape
 * falls below inputSolidThreshold, seeds cube densities and material ratios, then reapplies loads,
 * supports, fixed densities and materials. Most setters only raise Need* flags, which CheckUpdates
 * clears from Render and before a solve. Update methods skip their work while a background worker
 * runs, and the completion handlers call CheckUpdates again. Solved node densities and stresses go
 * into resultsImage channels, which the visualizer turns into colorImage for display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CGeometrica;
using SyneRia;
using System.IO;
using Rhino.FileIO;
using Rhino.DocObjects;
using MonolithLib;
using CSerializer;
using RenderingGeneric;
using System.Collections.ObjectModel;
using CFileSerializableAttrAttribute = CSerializer.CFileSerializableAttr;

namespace MonolithCore {
    public class MLStatica : VObject3dBase {
        /// <summary>
        /// Scale from the solver's meters to the scene's inches; 1 m maps to about 39.37 in. Points
        /// taken from statSystem are multiplied by it before they are sampled against the input
        /// image or drawn.
        /// </summary>
        private const double meterToRhinoInches = 39.37007874015748;
        /// <summary>
        /// Inverse of meterToRhinoInches, used in Reset to hand the input box to statSystem in
        /// meters; 10 in becomes 0.254 m.
        /// </summary>
        private const double rhinoInchesToMeters = 0.0254;

        //Voxel images (data)
        public static String DENSITYCHANNEL = "MLStatica.Density";
        public static String VONMISESCHANNEL = "MLStatica.VonMises";
        public static String PSTRESS1CHANNEL = "MLStatica.PStress1";
        public static String PSTRESS2CHANNEL = "MLStatica.PStress2";
        public static String PSTRESS3CHANNEL = "MLStatica.PStress3";
        public static String COMPLIANCECHANNEL = "MLStatica.Compliance";
        /// <summary>
        /// Layout of resultsImage: the channels written by UpdateOutputDensities and
        /// UpdateResultsToImages, plus the material ratio channel.
        /// </summary>
        public static VoxelImageLayout STATLAYOUT = new VoxelImageLayout("MLStatica.Layout",
            new String[]{
                DENSITYCHANNEL, VoxelImageLayout.MATERIALRATIOCHANNEL, PSTRESS1CHANNEL, PSTRESS2CHANNEL, PSTRESS3CHANNEL, VONMISESCHANNEL, COMPLIANCECHANNEL
            });
        [CFileSerializableAttrAttribute]
        protected MLVolumeSprite volumeSprite;
        /// <summary>
        /// Solver state, rebuilt by Reset from the images rather than carried as a serializable
        /// field; DeSerialize calls Reset(true) for that.
        /// </summary>
        protected StatSystem3D statSystem;
        [CFileSerializableAttrAttribute]
        protected MLStatFixedDensityCollection fixedDensities;
        [CFileSerializableAttrAttribute]
        protected MLStatLoadCaseCollection loadCases;
        /// <summary>
        /// When true, UpdateLoads and UpdateSupports apply every load case together and the
        /// optimization is told to use them all; otherwise only CurrentLoadCase is applied.
        /// </summary>
        protected Boolean useAllLoadCases;

        /// <summary>
        /// Set through NeedReset, whose setter calls Reset at once. If a worker is running, Reset
        /// returns early and the flag stays true until CheckUpdates runs Reset later.
        /// </summary>
        protected Boolean needReset;

        /// <summary>
        /// Results summary, filled after each solve; maxStressPoint and maxDeflectionPoint are
        /// stored in scene inches.
        /// </summary>
        [CFileSerializableAttrAttribute]
        protected double maxDeflection;
        [CFileSerializableAttrAttribute]
        protected double maxStress;
        [CFileSerializableAttrAttribute]
        protected double minStress;
        [CFileSerializableAttrAttribute]
        protected double medianStress;
        [CFileSerializableAttrAttribute]
        protected CVector maxStressPoint;
        [CFileSerializableAttrAttribute]
        protected CVector maxDeflectionPoint;
        /// <summary>
        /// Largest applied node load magnitude, computed in UpdateLoads and used in Render to scale
        /// the load arrows.
        /// </summary>
        private double maxLoad;

        /// <summary>
        /// Progress task for the running solve; created in StartWorker and ended in both completion
        /// handlers.
        /// </summary>
        protected MLTask analysisTask;

        public ObservableCollection<MLStatResultsVisualizer> VisualizerPrototypes {
            get { return MLStatResultsVisualizer.SVisualizerPrototypes; }
        }

        //Color image mapping
        [CFileSerializableAttrAttribute]
        private ValueInterpolator redMap = new ValueInterpolator(3);
        [CFileSerializableAttrAttribute]
        private ValueInterpolator greenMap = new ValueInterpolator(3);
        [CFileSerializableAttrAttribute]
        private ValueInterpolator blueMap = new ValueInterpolator(3);
        [CFileSerializableAttrAttribute]
        private ValueInterpolator alphaMap = new ValueInterpolator(3);
        //Results visualizer. Controls how the results are depicted in the color image (which is then rendered)
        protected MLStatResultsVisualizer visualizer = new MLStatResultsVisualizerDensity();

        [CFileSerializableAttrAttribute]
        private VoxelImage inputImage = new VoxelImage(VoxelImageLayout.SHAPE_MATERIALRATIO); //Input image contains the shape channel (how solid at this location is), the density channel (fixed densities at this location) and also the materialratio (which depending on the material (up to three) gives the mix.
        [CFileSerializableAttrAttribute]
        private VoxelImage resultsImage = new VoxelImage(STATLAYOUT); //Results image: Density values obtained at the cube corners and other channels with the analyzed data(stresses), these are obtained automatically from the system, the cube-based data is recovered per nodes.
        /// <summary>
        /// Reset gives it the same node grid as resultsImage, so a voxel index in one names the
        /// same node in the other.
        /// </summary>
        private VoxelImage colorImage = new VoxelImage(VoxelImageLayout.RGBA); //Store the calculated colors (from the selected colour map function given the results) in here, using a "renderer". This color image is then rendered. 
        private VoxelImage colorImage2 = new VoxelImage(VoxelImageLayout.RGBA);//To store the gradient for shading, this is calculated autmatically by the system (as it is dependant on how the densities look

        //The functional dependence of the stiffness in the material based on the volume ratio occupation of each material (up to a maximum of three for now)
        [CFileSerializableAttrAttribute]
        private MLStatBiMaterial biMaterial = new MLStatBiMaterial();
        
        /// <summary>
        /// Cubes whose sampled shape value is below this are removed in Reset; with 0.1, a sample
        /// of 0.05 drops the cube while 0.1 keeps it.
        /// </summary>
        [CFileSerializableAttrAttribute]
        protected double inputSolidThreshold = 0.1;

        /// <summary>
        /// All four update flags start true; each Update method clears its own flag once its work
        /// is done.
        /// </summary>
        protected Boolean needLoadUpdate = true;
        protected Boolean needSupportUpdate = true;
        protected Boolean needDensityUpdate = true;
        protected Boolean needMaterialUpdate = true;

        //The "Shape channel" in the inputImage will determine where there are elementes and where not.
        //We can specify also which channel controls the shape and which the initial density, just in case we want to load data from some other program
        [CFileSerializableAttrAttribute]
        protected string shapeChannel = VoxelImageLayout.SHAPECHANNEL;
        [CFileSerializableAttrAttribute]
        protected string densityChannel = VoxelImageLayout.SHAPECHANNEL; //Initial density guess. By default, we said everything is 100% solid, so take the same as the shape channel.
        [CFileSerializableAttrAttribute]
        protected String materialGradientChannel = VoxelImageLayout.MATERIALRATIOCHANNEL; //The channel that contains the percentage of material 1 and material 2

        /// <summary>
        /// Von Mises values of every present node from the last UpdateResultsToImages, sorted there
        /// to read the minimum and the median.
        /// </summary>
        protected List<double> stresses = new List<double>(); // To get the median

        /// <summary>
        /// Reported through the NeedAnalysis property; raised by any change that makes the last
        /// solve stale and cleared when a solve completes.
        /// </summary>
        protected Boolean needAnalysis = true;

        ///////////////////Settings
        protected int maxResolution = 10; //Controls the resolution of the voxel points. resolution will be given between the bounding box of the downsized result image, by default it is 10: the greaterst axis has 10 divisions.
        /// <summary>
        /// Stored setting only; OptimizeShape takes its own step count as an argument.
        /// </summary>
        [CFileSerializableAttrAttribute]
        protected int optimizationSteps = 3;

        /// <summary>
        /// Stress line settings, bounded by their property setters; stressLinesDt is measured in
        /// element lengths and scaled by statSystem.ElementSize in UpdateStressLines.
        /// </summary>
        protected int stressLinesSeeds = 200;
        protected Boolean stressLines1 = true;
        protected Boolean stressLines2 = true;
        protected Boolean stressLines3 = true;
        protected int stressLinesSteps = 50;
        protected double stressLinesDt = 0.5;
        [CFileSerializableAttrAttribute]
        protected Boolean stressLinesVisible = true;
        [CFileSerializableAttrAttribute]
        protected double stressLinesTransparency = 0.1;
        [CFileSerializableAttrAttribute]
        protected Boolean stressLinesColorByStress = true;
        /// <summary>
        /// Points are in solver meters; RenderStressLines and ExportStressLines scale each point to
        /// inches.
        /// </summary>
        protected List<StressLine3D> stressLines = new List<StressLine3D>();

        /// <summary>
        /// Order matters here: statSystem and both collections must exist before Reset, which uses
        /// statSystem and, through UpdateLoads and UpdateSupports, loadCases. The default maps have
        /// three control points each: red 0, 0.4, 1; green 0, 1, 0; blue 1, 0.6, 0.3; alpha 0, 0.5,
        /// 1.
        /// </summary>
        public MLStatica() : base() {
            //Default visualizer
            redMap.ControlPoints[0].Y = 0;
            redMap.ControlPoints[1].Y = 0.4;
            redMap.ControlPoints[2].Y = 1;

            greenMap.ControlPoints[0].Y = 0;
            greenMap.ControlPoints[1].Y = 1;
            greenMap.ControlPoints[2].Y = 0;

            blueMap.ControlPoints[0].Y = 1;
            blueMap.ControlPoints[1].Y = 0.6;
            blueMap.ControlPoints[2].Y = 0.3;

            alphaMap.ControlPoints[0].Y = 0;
            alphaMap.ControlPoints[1].Y = 0.5;
            alphaMap.ControlPoints[2].Y = 1;

            // Any edit to a colour map recolours at once through UpdateColorImage.
            redMap.PropertyChanged += colorMap_PropertyChanged;
            greenMap.PropertyChanged += colorMap_PropertyChanged;
            blueMap.PropertyChanged += colorMap_PropertyChanged;
            alphaMap.PropertyChanged += colorMap_PropertyChanged;

            //Make instance of objects in the session (lists)
            statSystem = new StatSystem3D();

            this.fixedDensities = new MLStatFixedDensityCollection(this);
            this.fixedDensities.TParent = this;

            this.loadCases = new MLStatLoadCaseCollection(this);
            this.loadCases.TParent = this;

            // Default input box is 41 voxels per axis spanning -1 to 1 on each axis, with the
            // whole shape channel set to 1 so every cube passes the threshold in Reset.
            inputImage.SetDimensions(41, 41, 41, -1, -1, -1, 1, 1, 1);
            inputImage.GetChannel(VoxelImageLayout.SHAPECHANNEL).Fill(1);


            volumeSprite = new MLVolumeSprite(colorImage);
            volumeSprite.SetImage(1, colorImage2);
            volumeSprite.IsoValue1 = 0.1;

            // Reset runs before any load case is added; the case added next is made current so
            // that later UpdateLoads and UpdateSupports calls have one to apply.
            Reset();

            loadCases.AddLoadCase();
            loadCases.CurrentLoadCase = loadCases.LoadCases[0];

            // Subscribed last, so material edits only raise NeedMaterialUpdate, and
            // UpdateMaterials applies them on the next CheckUpdates.
            biMaterial.PropertyChanged += biMaterial_PropertyChanged;
        }

        private void biMaterial_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            this.NeedMaterialUpdate = true;
        }

        private void colorMap_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            UpdateColorImage();
        }

        public ValueInterpolator RedMap { get { return redMap; } }
        public ValueInterpolator GreenMap { get { return greenMap; } }
        public ValueInterpolator BlueMap { get { return blueMap; } }
        public ValueInterpolator AlphaMap { get { return alphaMap; } }

        public MLVolumeSprite VolumeSprite { get { return volumeSprite; } }

        /// <summary>
        /// Assigning a visualizer whose TypeName matches the current one does nothing. Otherwise
        /// the stored visualizer is the result of value.Create, not the assigned object itself, and
        /// the colour image is rebuilt and a redraw scheduled.
        /// </summary>
        public MLStatResultsVisualizer Visualizer {
            get { return visualizer; }
            set {
                if (visualizer != null && value != null && visualizer.TypeName == value.TypeName)
                    return;

                visualizer = value.Create<MLStatResultsVisualizer>();
                NotifyPropertyChanged("Visualizer");
                NotifyPropertyChanged("VisualizerGUID");

                UpdateColorImage();
                RenderingContext.SScheduleRedraw();
            }
        }

        /// <summary>
        /// Selects a visualizer by GUID through VoxelObject.Instantiate; Guid.Empty is reported
        /// when none is set.
        /// </summary>
        public Guid VisualizerGUID {
            get {
                if (visualizer != null)
                    return visualizer.GUID;
                return Guid.Empty;
            }
            set {
                if (VisualizerGUID == value)
                    return;

                visualizer = VoxelObject.Instantiate<MLStatResultsVisualizer>(value);
                NotifyPropertyChanged("Visualizer");
                NotifyPropertyChanged("VisualizerGUID");

                UpdateColorImage();
                RenderingContext.SScheduleRedraw(); 
            }
        }

        public ObservableCollection<CGeometryObject> GeometryPrototypes {
            get { return CGeometryObject.Prototypes; }
        }

        public StatSystem3D StatSystem {
            get { return this.statSystem; }
        }

        public VoxelImage InputImage { get { return inputImage; } }
        public VoxelImage ResultsImage { get { return resultsImage; } }
        public VoxelImage ColorImage { get { return colorImage; } }
        public VoxelImage ColorImage2 { get { return colorImage2; } }
        public MLStatBiMaterial BiMaterial { get { return biMaterial; } }
        /// <summary>
        /// Changing the threshold sets NeedReset, which rebuilds the grid at once unless a worker
        /// is running.
        /// </summary>
        public virtual double InputSolidThreshold {
            get { return inputSolidThreshold; }
            set {
                inputSolidThreshold = value;
                NotifyPropertyChanged("InputSolidThreshold");
                NeedReset = true;
            }
        }
        public MLStatFixedDensityCollection FixedDensities { get { return this.fixedDensities; } }
        public MLStatLoadCaseCollection LoadCases { get { return this.loadCases; } }
        /// <summary>
        /// Only marks the analysis stale; the loads and supports already in statSystem stay as they
        /// are until UpdateLoads and UpdateSupports run again.
        /// </summary>
        public Boolean UseAllLoadCases {
            get { return this.useAllLoadCases; }
            set {
                this.useAllLoadCases = value;
                NeedAnalysis = true;
                NotifyPropertyChanged("UseAllLoadCases");
            }
        }

        /// <summary>
        /// This setter and the support, density and material ones only store the flag and, when it
        /// is true, schedule a redraw. The work itself happens in CheckUpdates, which Render
        /// reaches on the next frame.
        /// </summary>
        public Boolean NeedLoadUpdate {
            get { return needLoadUpdate; }
            set {
                needLoadUpdate = value;
                if (needLoadUpdate == true)
                    ScheduleRedraw();
            }
        }
        /// <summary>
        /// Unlike the other flags, setting this true calls Reset directly. Reset sets it false at
        /// its end, and the false branch does nothing more.
        /// </summary>
        public Boolean NeedReset {
            get { return this.needReset; }
            set {
                needReset = value;
                if (needReset == true)
                    Reset();
            }
        }
        public Boolean NeedSupportUpdate {
            get { return needSupportUpdate; }
            set {
                needSupportUpdate = value;
                if (needSupportUpdate == true)
                    ScheduleRedraw();
            }
        }
        public Boolean NeedDensityUpdate {
            get { return needDensityUpdate; }
            set {
                needDensityUpdate = value;
                if (needDensityUpdate == true)
                    ScheduleRedraw();
            }
        }
        public Boolean NeedMaterialUpdate {
            get { return needMaterialUpdate; }
            set {
                needMaterialUpdate = value;
                if (needMaterialUpdate == true)
                    ScheduleRedraw();
            }
        }

        /// <summary>
        /// Name of the inputImage channel sampled in Reset to decide which cubes exist; setting an
        /// unchanged name is ignored, and a new name resets the grid.
        /// </summary>
        public string ShapeChannel {
            get { return shapeChannel; }
            set {
                if (shapeChannel == value)
                    return;
                shapeChannel = value;
                NotifyPropertyChanged("ShapeChannel");
                NeedReset = true;
            }
        }

        /// <summary>
        /// Channel sampled for the starting cube density; a new name resets the grid.
        /// </summary>
        public string DensityChannel {
            get { return densityChannel; }
            set {
                if (densityChannel == value)
                    return;
                densityChannel = value;
                NotifyPropertyChanged("DensityChannel");
                NeedReset = true;
            }
        }

        /// <summary>
        /// Channel sampled for each cube's inputMaterialRatio; a new name resets the grid.
        /// </summary>
        public string MaterialGradientChannel {
            get { return materialGradientChannel; }
            set {
                if (materialGradientChannel == value)
                    return;
                materialGradientChannel = value;
                NotifyPropertyChanged("MaterialGradientChannel");
                NeedReset = true;
            }
        }

        /// <summary>
        /// Sets the input box in scene inches; the reset that follows rebuilds the grid and, with
        /// it, every results image.
        /// </summary>
        public void Resize(CVector p0, CVector p1) {
            inputImage.SetDimensions(p0, p1);
            NeedAnalysis = true;
            NeedReset = true;
        }

        /// <summary>
        /// Rebuilds statSystem from inputImage. With false, cube densities come from
        /// densityChannel; with true, as DeSerialize passes, they come from the saved results
        /// density channel, and only inputDensity is read from the input image. Does nothing while
        /// a worker runs.
        /// </summary>
        public void Reset(bool isDeserializinggetDensitiesFromResults = false) {
            if (working)
                return;

            //Make sure the proportion 1/1 within the dimensions
            var maxD = Math.Max(inputImage.DX, Math.Max(inputImage.DY, inputImage.DZ));
            // The longest side gets maxResolution cubes: a 20 x 10 x 2 in box with maxResolution
            // 10 gives elementSize 2, so resX 10, resY 5 and resZ 1, which is then raised to 2
            // below.
            var elementSize = maxD / maxResolution;

            var resX = (int)Math.Ceiling(inputImage.DX / elementSize);
            var resY = (int)Math.Ceiling(inputImage.DY / elementSize);
            var resZ = (int)Math.Ceiling(inputImage.DZ / elementSize);

            //Minimum resolution of two needed
            if (resX < 2)
                resX = 2;
            if (resY < 2)
                resY = 2;
            if (resZ < 2)
                resZ = 2;

            //Transform the point domain. Can do as it is only scaling and translation, ie, no rotation
            statSystem.SetDimensions(inputImage.P0 * rhinoInchesToMeters, inputImage.P1 * rhinoInchesToMeters, resX);

            //Update our own visual dims
            NotifyPropertyChanged("X0");
            NotifyPropertyChanged("Y0");
            NotifyPropertyChanged("Z0");
            NotifyPropertyChanged("X1");
            NotifyPropertyChanged("Y1");
            NotifyPropertyChanged("Z1");

            //Reset the domain of our system, density and resultsImages
            resultsImage.SetDimensions(NodesRX, NodesRY, NodesRZ, X0, Y0, Z0, X1, Y1, Z1);
            colorImage.SetDimensions(NodesRX, NodesRY, NodesRZ, X0, Y0, Z0, X1, Y1, Z1);
            colorImage2.SetDimensions(NodesRX, NodesRY, NodesRZ, X0, Y0, Z0, X1, Y1, Z1);

            //Make the "shape" in the calculations according to the voxels that are set as on

            //How solid is the material in the shape?
            var shape = inputImage.GetChannel(shapeChannel);
            // Any of these three channels may be missing from inputImage; each is null-checked
            // below, and a missing shape channel keeps every cube.
            var inputDensity = inputImage.GetChannel(densityChannel);
            var materialRatio = inputImage.GetChannel(materialGradientChannel); //How much is material 1, and 2 , and 3 at this channel?
            if (shape != null) {
                //Take the "truly" solid cubes based on the input threshold, I am not 100% sure of using <= instead of <
                var remCubes = new List<int>();
                foreach (var kv in statSystem.Cubes) {
                    double sl = 0;
                    // Cube centres are in meters, so they are scaled to inches before sampling; a
                    // failed sample counts as empty and the cube is dropped.
                    if (!shape.GetDataAtPointTriL(kv.Value.CentrePoint * meterToRhinoInches, out sl) || sl < inputSolidThreshold) {
                        remCubes.Add(kv.Key);
                    }
                }
                statSystem.RemoveCubes(remCubes);
            }

            //Input the densities in the cubes
            if (!isDeserializinggetDensitiesFromResults) {
                // Density and inputDensity both take the sampled starting density, or 0 where the
                // channel is missing or the sample fails; the material ratio uses the same
                // fallback.
                foreach (var kv in statSystem.Cubes) {
                    double dd = 0;
                    if (inputDensity != null && inputDensity.GetDataAtPointTriL(kv.Value.CentrePoint * meterToRhinoInches, out dd)) {
                        kv.Value.Density = dd;
                        kv.Value.inputDensity = dd;
                    }
                    else {
                        kv.Value.Density = 0;
                        kv.Value.inputDensity = 0;
                    }
                    double dm = 0;
                    if (materialRatio != null && materialRatio.GetDataAtPointTriL(kv.Value.CentrePoint * meterToRhinoInches, out dm)) {
                        kv.Value.inputMaterialRatio = dm;
                    }
                    else
                        kv.Value.inputMaterialRatio = 0;
                }
            }
            else {
                //We are loading results, store the results image values as the density
                var densImg = resultsImage.GetChannel(MLStatica.DENSITYCHANNEL);
                // Cube density is read back from the node-based results density channel at the
                // cube centre, so a saved optimized shape returns while inputDensity still follows
                // the input image.
                foreach (var kv in statSystem.Cubes) {
                    double dd = 0;
                    if (inputDensity != null && inputDensity.GetDataAtPointTriL(kv.Value.CentrePoint * meterToRhinoInches, out dd)) {
                        kv.Value.inputDensity = dd;
                    }
                    else {
                        kv.Value.inputDensity = 0;
                    }

                    // dd is reused for the results image sample; where that sample fails the
                    // density is set to zero.
                    if (densImg != null && densImg.GetDataAtPointTriL(kv.Value.CentrePoint * meterToRhinoInches, out dd)) {
                        kv.Value.Density = dd;
                    }
                    else {
                        kv.Value.Density = 0;
                    }
                    double dm = 0;
                    if (materialRatio != null && materialRatio.GetDataAtPointTriL(kv.Value.CentrePoint * meterToRhinoInches, out dm)) {
                        kv.Value.inputMaterialRatio = dm;
                    }
                    else
                        kv.Value.inputMaterialRatio = 0;
                }
            }

            // Cleared before the updates below run; the setter does nothing more on false.
            NeedReset = false;


            // When loading, the density channel is not recomputed here, but UpdateFixedDensities
            // below still writes node densities back into it.
            if (!isDeserializinggetDensitiesFromResults)
                UpdateOutputDensities();
            //Always update loads, supports and fixed densities
            UpdateLoads();
            UpdateSupports();
            UpdateFixedDensities();
            UpdateMaterials();
            //Update our visualizations
            ScheduleRedraw();
        }

        /// <summary>
        /// Has statSystem compute densities at nodes, then writes them into the results density
        /// channel and recolours. The flat index runs i fastest, then j, then k, so node (i, j, k)
        /// lands at i + NodesRX * (j + NodesRY * k); with 11 nodes per axis, node (2, 1, 0) is
        /// entry 13.
        /// </summary>
        public void UpdateOutputDensities() {
            var count = 0;
            this.statSystem.CalculateDensitiesAtNodes();

            var densityChannel = resultsImage.GetChannel(DENSITYCHANNEL);
            var data = densityChannel.Data;
            for (var k = 0; k < NodesRZ; k++)
                for (var j = 0; j < NodesRY; j++)
                    for (var i = 0; i < NodesRX; i++) {
                        //Output density
                        var node = statSystem.GetNode_ijk(i, j, k);
                        // A grid position with no node is written as 0 so every entry of the
                        // channel is set.
                        if (node == null)
                            data[count] = 0;
                        else
                            data[count] = node.Density;
                        count++;
                    }

            // Signals the change before the visualizer reads the image in UpdateColorImage.
            resultsImage.VoxelsChanged();

            UpdateColorImage();
        }

        public double MaxDeflection {
            get { return maxDeflection; }
            set {
                maxDeflection = value;
                NotifyPropertyChanged("MaxDeflection");
                NotifyPropertyChanged("MaxDeflectionMM");
            }
        }
        /// <summary>
        /// Deflection is in the solver's meters; 0.0042 reads as 4.2 here.
        /// </summary>
        public double MaxDeflectionMM {
            get { return maxDeflection * 1000; }
        }

        public double MaxStress {
            get { return maxStress; }
            set {
                maxStress = value;
                NotifyPropertyChanged("MaxStress");
                NotifyPropertyChanged("MaxStressGPA");
            }
        }

        /// <summary>
        /// Scales by 1e-9, so a stored stress of 2.5e9 reads as 2.5 here; MinStressGPA and
        /// MedianStressGPA do the same.
        /// </summary>
        public double MaxStressGPA { get { return maxStress * 1e-9; } }

        public double MinStress {
            get { return minStress; }
            set {
                minStress = value;
                NotifyPropertyChanged("MinStress");
                NotifyPropertyChanged("MinStressGPA");
            }
        }

        public double MinStressGPA { get { return minStress * 1e-9; } }

        public double MedianStress {
            get { return medianStress; }
            set {
                medianStress = value;
                NotifyPropertyChanged("MedianStress");
                NotifyPropertyChanged("MedianStressGPA");
            }
        }

        public double MedianStressGPA { get { return medianStress * 1e-9; } }

        public CVector MaxStressPoint { get { return maxStressPoint; } }
        public CVector MaxDeflectionPoint { get { return maxDeflectionPoint; } }

        /// <summary>
        /// Copies per-node stresses into the results channels in the same i-fastest order as
        /// UpdateOutputDensities and collects the summary values; called from both completion
        /// handlers after a solve.
        /// </summary>
        public void UpdateResultsToImages() {
            var count = 0;

            statSystem.RecoverNodeStresses();

            //Ref to results images
            //Data is same as density, but x coord changes first
            var vonMisesChan = resultsImage.GetChannel(VONMISESCHANNEL);
            var stress1Chan = resultsImage.GetChannel(PSTRESS1CHANNEL);
            var stress2Chan = resultsImage.GetChannel(PSTRESS2CHANNEL);
            var stress3Chan = resultsImage.GetChannel(PSTRESS3CHANNEL);

            var vonMisesData = vonMisesChan.Data;
            var stress1Data = stress1Chan.Data;
            var stress2Data = stress2Chan.Data;
            var stress3Data = stress3Chan.Data;

            stresses.Clear();

            maxStressPoint = inputImage.P0; //Create a non-null value, will be max p at the end

            // maxS starts at 0, so maxStressPoint only moves off inputImage.P0 for a positive von
            // Mises value; maxPl starts at -1, so the first present node always sets
            // maxDeflectionPoint, even with zero displacement.
            var maxS = 0.0;
            var maxPl = -1.0;
            for (var k = 0; k < NodesRZ; k++)
                for (var j = 0; j < NodesRY; j++)
                    for (var i = 0; i < NodesRX; i++) {
                        var node = statSystem.GetNode_ijk(i, j, k);
                        if (node == null) {
                            vonMisesData[count] = 0;
                            stress1Data[count] = 0;
                            stress2Data[count] = 0;
                            stress3Data[count] = 0;
                        }
                        else {
                            // Squared lengths are compared, which picks the same node as comparing
                            // lengths without a square root.
                            var def = node.u.LengthSquared;
                            if (def > maxPl) {
                                maxPl = def;
                                maxDeflectionPoint = node.p * meterToRhinoInches;
                            }
                            vonMisesData[count] = node.VonMisesStress;
                            stress1Data[count] = node.Stress.EigenVal1;
                            stress2Data[count] = node.Stress.EigenVal2;
                            stress3Data[count] = node.Stress.EigenVal3;

                            if (maxS < vonMisesData[count]) {
                                maxS = vonMisesData[count];
                                maxStressPoint = node.p * meterToRhinoInches;
                            }

                            // Only present nodes join the list, so the zeros written for empty
                            // positions do not pull the minimum or the median down.
                            stresses.Add(vonMisesData[count]);
                        }

                        count++;
                    }

            // After sorting, index Count / 2 is the middle value: 5 values give index 2, and 4
            // values also give index 2, the upper of the two middle ones.
            stresses.Sort();

            var minS = stresses[0];

            MinStress = minS;
            MaxStress = maxS;
            MedianStress = stresses[stresses.Count / 2];
            // The point properties have no setters, so their change is announced here.
            NotifyPropertyChanged("MaxStressPoint");
            NotifyPropertyChanged("MaxDeflectionPoint");

            resultsImage.VoxelsChanged();

            UpdateColorImage();
        }

        /// <summary>
        /// Recolouring is handed to the visualizer, which receives this whole object; with no
        /// visualizer the colour images keep their last contents.
        /// </summary>
        public void UpdateColorImage() {
            if (visualizer != null)
                visualizer.Update(this);
        }

        /// <summary>
        /// Clears and reapplies node loads from the load cases, then finds the largest load
        /// magnitude. Skipped while a worker runs, which leaves needLoadUpdate set so a later
        /// CheckUpdates retries.
        /// </summary>
        public void UpdateLoads() {
            if (working)
                return;

            statSystem.ClearNodeLoads();

            if (useAllLoadCases)
                loadCases.ApplyLoadsAll(this);
            else if (loadCases.CurrentLoadCase != null)
                loadCases.CurrentLoadCase.ApplyLoads(this);

            // Squared magnitudes are compared and one square root taken at the end; loads (3, 4,
            // 0) and (1, 0, 0) give a maxLoad of 5.
            maxLoad = 0;
            foreach (var pair in statSystem.Nodes) {
                var f2 = pair.Value.AppliedLoad.LengthSquared;
                if (maxLoad < f2)
                    maxLoad = f2;
            }
            maxLoad = Math.Sqrt(maxLoad);

            NeedAnalysis = true;
            NeedLoadUpdate = false;
        }

        /// <summary>
        /// Clears and reapplies node supports the same way UpdateLoads handles loads, and is
        /// skipped the same way while a worker runs.
        /// </summary>
        public void UpdateSupports() {
            if (working)
                return;

            statSystem.ClearNodeSupports();

            if (useAllLoadCases)
                loadCases.ApplySupportsAll(this);
            else if (loadCases.CurrentLoadCase != null)
                loadCases.CurrentLoadCase.ApplySupports(this);

            NeedAnalysis = true;
            NeedSupportUpdate = false;
        }

        /// <summary>
        /// Clears every fixed flag, lets the collection fix densities again, calls
        /// CapDensitiesToMinimum, and rewrites the results density channel so the display shows the
        /// fixed values.
        /// </summary>
        public void UpdateFixedDensities() {
            if (working)
                return;


            statSystem.UnfixAllDensities();

            fixedDensities.Apply(this);
            statSystem.CapDensitiesToMinimum();
            UpdateOutputDensities();

            NeedAnalysis = true;
            NeedDensityUpdate = false;
        }

        /// <summary>
        /// Passes every cube to biMaterial.Apply, after Reset has stored each cube's
        /// inputMaterialRatio.
        /// </summary>
        public void UpdateMaterials() {
            if (working)
                return;

            foreach (var pair in statSystem.Cubes) {
                biMaterial.Apply(pair.Value);
            }

            NeedAnalysis = true;
            NeedMaterialUpdate = false;
        }

        /// <summary>
        /// Copies the given image into inputImage and rebuilds the grid from it; the passed image
        /// itself is not stored.
        /// </summary>
        public void BuildFromVoxelImage(VoxelImage image) {
            image.CloneTo(inputImage);
            NeedAnalysis = true;
            NeedReset = true;
        }

        public void ScheduleRedraw() {
            RenderingContext.SScheduleRedraw();
        }

        /// <summary>
        /// A grid of N cubes along an axis has N + 1 nodes, so 10 cubes give 11. Reset sizes
        /// resultsImage and both colour images with these counts, so node (i, j, k) is voxel (i, j,
        /// k) in each.
        /// </summary>
        public int NodesRX { get { return statSystem.ResolutionX + 1; } }
        public int NodesRY { get { return statSystem.ResolutionY + 1; } }
        public int NodesRZ { get { return statSystem.ResolutionZ + 1; } }

        public int CubesRX { get { return statSystem.ResolutionX; } }
        public int CubesRY { get { return statSystem.ResolutionY; } }
        public int CubesRZ { get { return statSystem.ResolutionZ; } }

        /// <summary>
        /// Solver box corners converted to inches; Reset uses them as the bounds of the results and
        /// colour images.
        /// </summary>
        public double X0 { get { return statSystem.MinPoint.x * meterToRhinoInches; } }
        public double Y0 { get { return statSystem.MinPoint.y * meterToRhinoInches; } }
        public double Z0 { get { return statSystem.MinPoint.z * meterToRhinoInches; } }

        public double X1 { get { return statSystem.MaxPoint.x * meterToRhinoInches; } }
        public double Y1 { get { return statSystem.MaxPoint.y * meterToRhinoInches; } }
        public double Z1 { get { return statSystem.MaxPoint.z * meterToRhinoInches; } }

        public MLTask AnalysisTask {
            get { return analysisTask; }
            set {
                analysisTask = value;
                NotifyPropertyChanged("AnalysisTask");
            }
        }
        /// <summary>
        /// Notifies only on a real change; setting it does not start a solve.
        /// </summary>
        public Boolean NeedAnalysis {
            get { return needAnalysis; }
            set {
                if (needAnalysis == value)
                    return;

                needAnalysis = value;
                NotifyPropertyChanged("NeedAnalysis");
            }
        }
        /// <summary>
        /// Guards Reset and every Update method; set true in StartWorker and false in the
        /// completion handlers, including their error branches.
        /// </summary>
        public Boolean Working {
            get { return working; }
            set {
                if (working == value)
                    return;
                working = value;
                NotifyPropertyChanged("Working");
            }
        }

        protected Boolean working;

        [CFileSerializableAttrAttribute]
        public int MaxResolution {
            get { return maxResolution; }
            set {
                // Values outside 2 to 200 are ignored, so the longest axis always gets at least
                // two cubes; an accepted value rebuilds the grid.
                if (maxResolution == value || value < 2 || value > 200)
                    return;
                maxResolution = value;
                NotifyPropertyChanged("MaxResolution");
                NeedReset = true;
            }
        }
        /// <summary>
        /// These three settings live in statSystem; changing them does not mark the analysis stale.
        /// </summary>
        [CFileSerializableAttrAttribute]
        public double Penalization {
            get { return statSystem.OptPenalizationFactor; }
            set {
                if (Penalization == value)
                    return;
                statSystem.OptPenalizationFactor = value;
                NotifyPropertyChanged("Penalization");
            }
        }
        [CFileSerializableAttrAttribute]
        public double MinimumAllowedDensity {
            get { return statSystem.OptMinimumAllowedDensity; }
            set {
                if (MinimumAllowedDensity == value)
                    return;
                statSystem.OptMinimumAllowedDensity = value;
                NotifyPropertyChanged("MinimumAllowedDensity");
            }
        }
        [CFileSerializableAttrAttribute]
        public double TargetPercentage {
            get { return statSystem.OptTargetDensityPercent; }
            set {
                if (TargetPercentage == value)
                    return;
                statSystem.OptTargetDensityPercent = value;
                NotifyPropertyChanged("TargetPercentage");
            }
        }
        /// <summary>
        /// No range check; the value is only stored and announced.
        /// </summary>
        public int OptimizationSteps {
            get { return optimizationSteps; }
            set { optimizationSteps = value;
                NotifyPropertyChanged("OptimizationSteps");
            }
        }

        ////////////////////////////////

        [CFileSerializableAttrAttribute]
        public int StressLinesSeeds {
            get { return stressLinesSeeds; }
            set {
                // Counts outside 0 to 20000 are ignored; 0 seeds produce no lines.
                if (stressLinesSeeds == value || value < 0 || value > 20000)
                    return;
                stressLinesSeeds = value;
                NotifyPropertyChanged("StressLinesSeeds");
            }
        }
        [CFileSerializableAttrAttribute]
        public Boolean StressLines1 {
            get { return stressLines1; }
            set {
                if (stressLines1 == value)
                    return;
                stressLines1 = value;
                NotifyPropertyChanged("StressLines1");
            }
        }
        [CFileSerializableAttrAttribute]
        public Boolean StressLines2 {
            get { return stressLines2; }
            set {
                if (stressLines2 == value)
                    return;
                stressLines2 = value;
                NotifyPropertyChanged("StressLines2");
            }
        }
        [CFileSerializableAttrAttribute]
        public Boolean StressLines3 {
            get { return stressLines3; }
            set {
                if (stressLines3 == value)
                    return;
                stressLines3 = value;
                NotifyPropertyChanged("StressLines3");
            }
        }
        [CFileSerializableAttrAttribute]
        public int StressLinesSteps {
            get { return stressLinesSteps; }
            set {
                // Steps outside 2 to 2000 are ignored.
                if (stressLinesSteps == value || value < 2 || value > 2000)
                    return;
                stressLinesSteps = value;
                NotifyPropertyChanged("StressLinesSteps");
            }
        }
        [CFileSerializableAttrAttribute]
        public double StressLinesDt {
            get { return stressLinesDt; }
            set {
                // Steps outside 0.001 to 20000 are ignored; with 0.5 and an element size of 0.05
                // m, each trace step is 0.025 m.
                if (stressLinesDt == value || value < 0.001 || value > 20000)
                    return;
                stressLinesDt = value;
                NotifyPropertyChanged("StressLinesDt");
            }
        }
        /// <summary>
        /// This option and the next two only affect drawing, so they schedule a redraw without
        /// retracing the lines.
        /// </summary>
        public Boolean StressLinesVisible {
            get { return stressLinesVisible; }
            set {
                if (stressLinesVisible == value)
                    return;
                stressLinesVisible = value;
                NotifyPropertyChanged("StressLinesVisible");
                RenderingContext.SScheduleRedraw();
            }
        }
        public double StressLinesTransparency {
            get { return stressLinesTransparency; }
            set {
                if (stressLinesTransparency == value)
                    return;
                stressLinesTransparency = value;
                NotifyPropertyChanged("StressLinesTransparency");
                RenderingContext.SScheduleRedraw();
            }
        }
        public Boolean StressLinesColorByStress {
            get { return stressLinesColorByStress; }
            set {
                if (stressLinesColorByStress == value)
                    return;
                stressLinesColorByStress = value;
                NotifyPropertyChanged("StressLinesColorByStress");
                RenderingContext.SScheduleRedraw();
            }
        }

        /// <summary>
        /// Picks stressLinesSeeds random cubes, with repeats, and jitters each centre by up to half
        /// an element on each axis. It traces both ways along each enabled direction, so one seed
        /// gives up to six lines. Traces with fewer than two points are dropped, and all work is in
        /// solver meters.
        /// </summary>
        public void UpdateStressLines() { 
            //Generate seeds from the densitymap and built stress lines
            var seeds = new List<CVector>();
            foreach (var c in statSystem.Cubes) {
                seeds.Add(c.Value.CentrePoint);
            }

            // A new Random on each call, so the seeds differ from one run to the next.
            var r = new Random();
            stressLines.Clear();

            var dt = stressLinesDt * statSystem.ElementSize;

            for (var i = 0; i < stressLinesSeeds; i++) {
                // r.Next() is never negative, so the remainder is a valid index into seeds.
                var seed = seeds[r.Next() % seeds.Count];
                seed.x += (r.NextDouble() - 0.5) * statSystem.ElementSize;
                seed.y += (r.NextDouble() - 0.5) * statSystem.ElementSize;
                seed.z += (r.NextDouble() - 0.5) * statSystem.ElementSize;

                        if (stressLines1) {
                            // The second argument, 0, 1 or 2, selects which of the three
                            // directions is traced; a negative dt traces the opposite way from the
                            // same seed.
                            var sl = statSystem.GetStressLine(seed, 0, dt, stressLinesSteps);
                            if (sl.Points.Count > 1)
                                stressLines.Add(sl);
                            sl = statSystem.GetStressLine(seed, 0, -dt, stressLinesSteps);
                            if (sl.Points.Count > 1)
                                stressLines.Add(sl);
                        }

                        if (stressLines2) {
                            var sl = statSystem.GetStressLine(seed, 1, dt, stressLinesSteps);
                            if (sl.Points.Count > 1)
                                stressLines.Add(sl);
                            sl = statSystem.GetStressLine(seed, 1, -dt, stressLinesSteps);
                            if (sl.Points.Count > 1)
                                stressLines.Add(sl);
                        }

                        if (stressLines3) {
                            var sl = statSystem.GetStressLine(seed, 2, dt, stressLinesSteps);
                            if (sl.Points.Count > 1)
                                stressLines.Add(sl);
                            sl = statSystem.GetStressLine(seed, 2, -dt, stressLinesSteps);
                            if (sl.Points.Count > 1)
                                stressLines.Add(sl);
                        }

            } //Next seed

            RenderingContext.SScheduleRedraw();
        }

        public void RenderStressLines(RenderingContext rc) {
            if (!stressLinesVisible)
                return;

            rc.DisableTexture();
            rc.Draw.Color(0, 0, 0, stressLinesTransparency);
            // Depth test is off so the lines stay visible through the volume.
            rc.DepthTest = false;

            if (stressLinesColorByStress) {
            foreach (var sl in stressLines) {
                rc.Draw.BeginPolyline();
                foreach (var p in sl.Points) {

                        // Each vertex is coloured by the sign of its ps value, red when negative
                        // and cyan otherwise, with the chosen transparency as alpha.
                        if (p.ps < 0)
                            rc.Draw.Color(1.0, 0.0, 0.0, stressLinesTransparency);
                        else
                            rc.Draw.Color(0, 1, 1, stressLinesTransparency);

                    rc.Draw.Vertex(p.p * meterToRhinoInches);
                }
                rc.Draw.End();
            } //Next
            } else {
                foreach (var sl in stressLines) {
                    rc.Draw.BeginPolyline();
                    foreach (var p in sl.Points) {
                        rc.Draw.Vertex(p.p * meterToRhinoInches);
                    }
                    rc.Draw.End();
                }
            }
        }


        /// <summary>
        /// Writes the current stress lines to a .3dm file as polylines in inches, one layer per
        /// direction.
        /// </summary>
        public void ExportStressLines(string filename) {
            var f3dm = new File3dm();
            if (f3dm == null)
                return;

            var s1 = new Rhino.DocObjects.Layer();
            s1.Name = "stress1";
            var s2 = new Rhino.DocObjects.Layer();
            s2.Name = "stress2";
            var s3 = new Rhino.DocObjects.Layer();
            s3.Name = "stress3";

            // Indices are read before adding, so the three new layers take count, count + 1 and
            // count + 2.
            var l1 = f3dm.Layers.Count;
            var l2 = f3dm.Layers.Count + 1;
            var l3 = f3dm.Layers.Count + 2;
            f3dm.Layers.Add(s1);
            f3dm.Layers.Add(s2);
            f3dm.Layers.Add(s3);
            s1.LayerIndex = l1;
            s2.LayerIndex = l2;
            s3.LayerIndex = l3;

            foreach (var sl in stressLines) {
                var pl = new Rhino.Geometry.Polyline();
                foreach (var p in sl.Points) {
                    pl.Add(p.p.x * meterToRhinoInches, p.p.y * meterToRhinoInches, p.p.z * meterToRhinoInches);
                }
                var attr = new Rhino.DocObjects.ObjectAttributes();
                // Direction 0, 1 or 2 selects the stress1, stress2 or stress3 layer.
                attr.LayerIndex = l1 + sl.Direction;
                f3dm.Objects.AddPolyline(pl, attr);
            } //Next
            f3dm.Polish();
            f3dm.Write(filename,5);
        }

        public List<StressLine3D> StressLines { get { return stressLines; } }

        /// <summary>
        /// Element edge length in scene inches, used in Render to size load arrows and support
        /// crosses.
        /// </summary>
        public double ElementSizeIn {
            get { return statSystem.ElementSize * meterToRhinoInches; }
        }

        /// <summary>
        /// Reset is checked first because it rebuilds the grid and reapplies loads, supports, fixed
        /// densities and materials, which clears those flags so the checks after it skip.
        /// </summary>
        protected void CheckUpdates() {
            if (NeedReset)
                Reset();
            if (needLoadUpdate)
                UpdateLoads();
            if (needSupportUpdate)
                UpdateSupports();
            if (needDensityUpdate)
                UpdateFixedDensities();
            if (needMaterialUpdate)
                UpdateMaterials();
        }

        /// <summary>
        /// Resolves pending updates before drawing, so changes flagged since the last frame appear
        /// now; then draws fixed cubes, loads, supports, stress lines and the extreme points inside
        /// the object's transform.
        /// </summary>
        public override void Render(RenderingContext rc) {
            if (!IsVisible)
                return;
            CheckUpdates();

            ///Rendering
            if (visualizer != null)
                visualizer.Render(this, rc);

            rc.DepthTest = false;
            rc.DisableTexture();
            rc.PushModelMatrix(TCompleteMatrix);
            if (fixedDensities.IsVisible) {
                rc.Draw.Color(1, 0, 0, 1);
                rc.Draw.PointSize(5);
                rc.Draw.BeginPoints();
                foreach (var kv in statSystem.Cubes) {
                    if (kv.Value.IsDensityFixed)
                        rc.Draw.Vertex(kv.Value.CentrePoint * meterToRhinoInches);
                }
                rc.Draw.End();
            }

            // Loads, and supports below, are also drawn when no load case is current.
            if ((loadCases.CurrentLoadCase == null) || loadCases.CurrentLoadCase.Loads.IsVisible) {
                //Render loads and supports
                var maxF = maxLoad;
                // Scales arrows so the largest load is 0.8 element long: with ElementSizeIn 2 and
                // maxLoad 1000 the scale is 0.0016, giving a 1.6 in arrow. With maxLoad 0 the
                // scale stays 0, and the loop skips loads whose squared length is under 1e-8.
                if (maxLoad != 0)
                    maxF = ElementSizeIn * 0.8 / maxF;

                rc.Draw.Color(0.2, 0.5, 1, 0.3);
                rc.Draw.BeginLines();
                foreach (var kv in statSystem.Nodes) {
                    if (kv.Value.AppliedLoad.LengthSquared < 1e-8)
                        continue;

                    rc.Draw.Vertex(kv.Value.CentrePoint * meterToRhinoInches);
                    rc.Draw.Vertex(kv.Value.CentrePoint * meterToRhinoInches + kv.Value.AppliedLoad * maxF);
                }
                rc.Draw.End();
            }

            if ((loadCases.CurrentLoadCase == null) || loadCases.CurrentLoadCase.Supports.IsVisible) {
                rc.Draw.Color(1, 0.3, 0.5, 0.3);
                rc.Draw.BeginLines();
                foreach (var kv in statSystem.Nodes) {
                    var c = kv.Value.p * meterToRhinoInches;
                    // Each supported axis gets a line through the node along that axis, 0.6
                    // element long and centred on it.
                    if (kv.Value.SupportX) {
                        rc.Draw.Vertex(c - CVector.Xaxis * ElementSizeIn * 0.3);
                        rc.Draw.Vertex(c + CVector.Xaxis * ElementSizeIn * 0.3);
                    }
                    if (kv.Value.SupportY) {
                        rc.Draw.Vertex(c - CVector.Yaxis * ElementSizeIn * 0.3);
                        rc.Draw.Vertex(c + CVector.Yaxis * ElementSizeIn * 0.3);
                    }
                    if (kv.Value.SupportZ) {
                        rc.Draw.Vertex(c - CVector.Zaxis * ElementSizeIn * 0.3);
                        rc.Draw.Vertex(c + CVector.Zaxis * ElementSizeIn * 0.3);
                    }
                }
                rc.Draw.End();
            }

            RenderStressLines(rc);

            //Render points of high deformation and stress
            rc.DepthTest = false;
            rc.Draw.Color(0, 0.6, 1, 0.5);
            // Each extreme point gets two sprites, a large translucent one at 5 percent of the box
            // diagonal and a small solid one at 1 percent; the diagonal is in meters, hence the
            // scale to inches.
            rc.Draw.Sprite(maxDeflectionPoint, statSystem.BoxDiagonalLength * 0.05 * meterToRhinoInches, rc.PointTexture);
            rc.Draw.Color(0, 0, 0.5, 0.8);
            rc.Draw.Sprite(maxDeflectionPoint, statSystem.BoxDiagonalLength * 0.01 * meterToRhinoInches, rc.PointTexture);
            rc.Draw.Color(1, 0, 0, 0.5);
            rc.Draw.Sprite(maxStressPoint, statSystem.BoxDiagonalLength * 0.05 * meterToRhinoInches, rc.PointTexture);
            rc.Draw.Color(1, 0, 0, 0.8);
            rc.Draw.Sprite(maxStressPoint, statSystem.BoxDiagonalLength * 0.01 * meterToRhinoInches, rc.PointTexture);



            rc.PopModelMatrix();

            // Drawn after PopModelMatrix, outside the object's transform.
            fixedDensities.Render(rc);
            loadCases.Render(rc);
            rc.DepthTest = true;
        }

        /// <summary>
        /// The visualizer is written separately after the base data under the name Visualizer, and
        /// only when one is set.
        /// </summary>
        public override void Serialize(CRasterFileChunkGroup _parent) {
            base.Serialize(_parent);
            if (visualizer != null)
                VoxelObject.AutoSerialize(_parent, visualizer, "Visualizer");
        }

        public override void DeSerialize(CRasterFileChunkGroup _parent) {
            base.DeSerialize(_parent);
            // Read back under the same name Serialize used.
            visualizer = VoxelObject.AutoDeSerialize<MLStatResultsVisualizer>(_parent, "Visualizer");
            NotifyPropertyChanged("Visualizer");
            //Reset the system with the deserialized data, so far the displacement has not been calculated so do not need to populate the results images
            Reset(true);
        }

        public override void RenderOverlay(MLOverlayManager v, RenderingContext rc) {
            if (!IsVisible)
                return;
            //Render the fixed densities region
            fixedDensities.RenderOverlay(v, rc);
            //Render the load cases
            loadCases.RenderOverlay(v, rc);

            // Labels are rounded to two decimals, so a stress of 1.23456e9 prints as 1.23 GPa.
            rc.Viewport.DrawTextWithBorder("stress : " + Math.Round(MaxStressGPA, 2) + " GPa", maxStressPoint, rc.CurrentCamera);
            rc.Viewport.DrawTextWithBorder("deflection : " + Math.Round(MaxDeflectionMM, 2) + " mm", maxDeflectionPoint, rc.CurrentCamera);
        }

        /// <summary>
        /// Solves the current model on a background worker; pending load, support, density and
        /// material updates are applied first. Does nothing while a solve or an optimization runs.
        /// The task's time estimate is the last solve's duration.
        /// </summary>
        public void AnalyzeCurrent() {
            // One solve, so the estimate is the last solve's duration, at least one second.
            StartWorker("Analysis", 1, AnalysisWorker_DoWork, AnalysisWorker_RunWorkerCompleted, null);
        }

        /// <summary>
        /// Runs steps optimization steps of the densities on a background worker, each a penalized
        /// solve, then a final plain solve; like AnalyzeCurrent otherwise.
        /// </summary>
        public void OptimizeShape(int steps) {
            // Three optimization steps count as four solves for the time estimate.
            StartWorker("Optimization", steps + 1, OptimizationWorker_DoWork, OptimizationWorker_RunWorkerCompleted, steps);
        }

        /// <summary>
        /// The start AnalyzeCurrent and OptimizeShape share; the task's estimate is _solves times
        /// the last solve's duration.
        /// </summary>
        private void StartWorker(string _taskName, int _solves, DoWorkEventHandler _work, RunWorkerCompletedEventHandler _completed, object _argument) {
            if (working)
                return;
            // Pending updates are applied before Working is set, since every Update method returns
            // early once it is.
            CheckUpdates();

            Working = true;
            // With a last solve of 3 s and 4 solves the estimate is 12 s; if the recorded interval
            // is zero, the one-second floor applies.
            AnalysisTask = new MLTask(_taskName, Math.Max(1.0, statSystem.AnalysisTimeInterval.TotalSeconds * _solves));
            AnalysisTask.Start();

            var worker = new BackgroundWorker();
            worker.DoWork += _work;
            worker.RunWorkerCompleted += _completed;
            worker.RunWorkerAsync(_argument);
        }

        private void OptimizationWorker_DoWork(object sender, DoWorkEventArgs e) {
            // The step count is the argument OptimizeShape passed to RunWorkerAsync.
            statSystem.Optimization((int)e.Argument, useAllLoadCases);
        }

        private void AnalysisWorker_DoWork(object sender, DoWorkEventArgs e) {
            // Runs on the worker's thread; the images are only touched later in the completion
            // handler.
            statSystem.SolveSystem();
        }

        private void AnalysisWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs eventArgs) {
            // On error no results are copied and NeedAnalysis stays as it was; the task is closed
            // and updates flagged during the run are applied.
            if (eventArgs.Error != null) {
                Working = false;
                AnalysisTask.End();
                AnalysisTask.Name = "Analysis failed";
                AnalysisTask.Destroy();
                CheckUpdates();
                return;
            }
            // Copies node stresses into the images before NeedAnalysis and Working are cleared.
            UpdateResultsToImages();
            NeedAnalysis = false;
            Working = false;
            AnalysisTask.End();
            AnalysisTask.Name = "Analysis done";
            AnalysisTask.Destroy();
            // Taken from statSystem; UpdateResultsToImages only records where the largest
            // displacement is.
            MaxDeflection = statSystem.MaxDeflection; 
            //Results are ready, check whether we need a new analysis, and update loads supports and densities
            CheckUpdates();
        }

        private void OptimizationWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs eventArgs) {
            if (eventArgs.Error != null) {
                Working = false;
                AnalysisTask.End();
                AnalysisTask.Name = "Optimization failed";
                AnalysisTask.Destroy();
                CheckUpdates();
                return;
            }
            // The optimization changed cube densities, so the node density channel is refreshed
            // before the stresses are copied.
            UpdateOutputDensities();
            UpdateResultsToImages();
            NeedAnalysis = false;
            Working = false;
            AnalysisTask.End();
            AnalysisTask.Name = "Optimization done";
            AnalysisTask.Destroy();

            //Check for changes in supports, loads or densities.
            CheckUpdates();
        }
    }
}
