using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using CSerializer;
using MonolithLib;
using System.Windows;
using System.Reflection;
using System.IO;
using System.Globalization;

namespace MonolithCore
{
    /// <summary>
    /// Base-class for a setting that may be tweaked by the ML-Style class. 
    /// Should be inherited by classes that encapsulate styling that 
    /// can be exposed to the user.
    /// </summary>
    public class MLStyleBase : VObjectNotifySerializeBase
    {
        /// <summary>
        /// The name of the setting. This name should appear on
        /// the tweak UI if the user has tweaking enabled.
        /// </summary>
        protected string name = "";

        /// <summary>
        /// The basic setting constructor must pass the setting name.
        /// </summary>
        /// <param name="_name">Name of the setting</param>
        public MLStyleBase( string _name )
        {
            name = _name;
        }

        /// <summary>
        /// Settings can have names. Each ML-Style MLStyleBase generaly
        /// has an internal name separate from the property name. 
        /// </summary>
        public string Name
        {
            get { return name; }
            set { 
                    name = value;
                    NotifyPropertyChanged( "Name" );
                }
        }

        /// <summary>
        /// The base setting has no colour of its own and returns plain white; colour-bearing
        /// subclasses override this.
        /// </summary>
        public virtual Brush Brush
        {
            get { return Brushes.White; }
        }

        /// <summary>
        /// This method allows settings to be tied in
        /// the ML style class.
        /// </summary>
        /// <param name="style"></param>
        public virtual void RegisterWithStyle( MLStyle style )
        {
            // The default registers the setting itself; composite settings override this to
            // register their parts instead.
            style.Settings.Add( this );
        }

        /// <summary>
        /// Writes C# source for a backing field and a read-only property, with the field named by
        /// lower-casing the first letter of the property name, e.g. "SideBarBG" gives "sideBarBG".
        /// An empty property name would throw here.
        /// </summary>
        public virtual void WriteString( string propname, StreamWriter w )
        {
            StringBuilder bk = new StringBuilder(propname);
            bk[0] = Char.ToLower(propname[0]);
            string fieldname = bk.ToString();
            string typename = this.GetType().Name;
            
             // The setting's name is written inside quotes without escaping, so a name holding a
             // quote or backslash would produce broken source.
             w.WriteLine("protected {0} {1} = new {0}(\"{2}\", {3});", typename, fieldname, name, WriteCtorParams());
             w.WriteLine("[CFileSerializableAttr]");
             w.WriteLine("public {0} {1}", typename, propname);
             w.WriteLine("{");
             w.WriteLine("get {{ return {0}; }}", fieldname);
             w.WriteLine("}");
        }

        /// <summary>
        /// Returns the constructor arguments that follow the name; the base writes none.
        /// </summary>
        public virtual string WriteCtorParams()
        {
            return "";
        }
    }

    /// <summary>
    /// Color is one of the most basic settings that should be tweakable with ML Style.
    /// Typical colors in the application are the highlight fill of a button, the foreground
    /// color of text in a button, button backgrounds, panel backgrounds and so on. In a simple
    /// UI, these should probably be user-modifiable. This is what ML Style is for.
    /// </summary>
    public class MLStyleColor : MLStyleBase
    {
        /// <summary>
        /// Sets the internal color to something helpful, no transparancy.
        /// </summary>
        [CFileSerializableAttr]
        protected double[] color = { 0, 0, 0, 1 };

        /// <summary>
        /// Constructor takes name and RGBA values ( 0 - 1 ).
        /// </summary>
        public MLStyleColor( string _name, double r, double g, double b, double a ) : 
                base( _name )
        {
            // Components are stored as given, without clamping; out-of-range values are only
            // clamped when converted to a Color.
            color[0] = r;
            color[1] = g;
            color[2] = b;
            color[3] = a;
        }

        public MLStyleColor(string _name, Color c) :
                base(_name)
        {
            // Byte channels are scaled to 0 to 1, e.g. 128 becomes about 0.502.
            color[0] = c.R / 255.0;
            color[1] = c.G / 255.0;
            color[2] = c.B / 255.0;
            color[3] = c.A / 255.0;
        }

        public override string WriteCtorParams()
        {
            // Numbers are written with invariant formatting so the source parses the same in
            // every culture.
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", Red, Green, Blue, Alpha);
        }

        /// <summary>
        /// Rounds to the nearest byte and clamps to 0 to 255, e.g. 0.5 gives 128 and 1.2 gives 255.
        /// </summary>
        private byte getComponent(double d)
        {
            int i = (int)(d * 255 + 0.5);
            if (i < 0)
                return 0;
            if (i > 255)
                return 255;
            return (byte)i;
        }
        
        //Gets the color as a .NET Color object
        public System.Windows.Media.Color Color
        {
            get { 
                return System.Windows.Media.Color.FromArgb(
                    getComponent(Alpha),
                    getComponent(Red),
                    getComponent(Green),
                    getComponent(Blue));
            }
            // Each channel setter raises its own change notices, so assigning a Color raises four
            // rounds of Color notifications.
            set {
                Red = value.R / 255.0;
                Green = value.G / 255.0;
                Blue = value.B / 255.0;
                Alpha = value.A / 255.0;
            }
        }

        /// <summary>
        /// Returns the live array, so writing into it changes the colour without raising any
        /// notification.
        /// </summary>
        public double[] ColorArray { get { return color; } }

        //red/green/blue/alpha 0-1 
        public double Red
        {
            get { return color[0]; }
            // ColorChanged runs before the channel notice, so subclasses rebuild derived brushes
            // and pens before listeners see the new channel.
            set { color[0] = value; ColorChanged(); NotifyPropertyChanged("Red"); }
        }
        public double Green
        {
            get { return color[1]; }
            set { color[1] = value; ColorChanged(); NotifyPropertyChanged("Green"); }
        }
        public double Blue
        {
            get { return color[2]; }
            set { color[2] = value; ColorChanged(); NotifyPropertyChanged("Blue"); }
        }
        public double Alpha
        {
            get { return color[3]; }
            set { color[3] = value; ColorChanged(); NotifyPropertyChanged("Alpha"); }
        }

        /// <summary>
        /// Subclasses override this to rebuild cached brushes or pens; overrides must call the base
        /// so Color is still reported.
        /// </summary>
        public virtual void ColorChanged()
        {
            NotifyPropertyChanged("Color");
        }

        /// <summary>
        /// Returns a brush from the color.
        /// </summary>
        /// <returns></returns>
        public Brush GetBrush()
        {
            // Each call makes a new frozen brush, which is immutable and can be shared across
            // threads.
            Brush b = new SolidColorBrush(this.Color);
            b.Freeze();
            return b;
        }

        /// <summary>
        /// Returns a pen of thickness "w" from the color.
        /// </summary>
        /// <param name="w">Thickness for new pen</param>
        /// <returns></returns>
        public Pen GetPen( double w )
        {
            // The pen and its brush are both frozen, so neither can be changed after creation.
            Pen p = new Pen(GetBrush(), w);
            p.Freeze();
            return p;
        }

        /// <summary>
        /// If the DeSerialize is called on this object, 
        /// it will notify the value change from the
        /// setup in the double-constructor. This allows
        /// controls bound to the color to pick up changes.
        /// 
        /// The DeSerialize() methods are used by all pieces of
        /// ML Style.
        /// </summary>
        /// <param name="_parent"></param>
        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            // Deserialization writes the array directly and bypasses the setters, so every channel
            // and the derived values are announced here.
            base.DeSerialize(_parent);
            NotifyPropertyChanged("Red");
            NotifyPropertyChanged("Green");
            NotifyPropertyChanged("Blue");
            NotifyPropertyChanged("Alpha");
            ColorChanged();

        }

        public override Brush Brush
        {
            get
            {
                return GetBrush();
            }
        }
    }

    /// <summary>
    /// This class implements a tweakable thickness ( margin ),
    /// commonly used to define the thickness of borders, etc.
    /// </summary>
    public class MLStyleThickness : MLStyleBase
    {
        /// <summary>
        /// Internal array of left/top/right/bottom values.
        /// </summary>
        [CFileSerializableAttr]
        protected double[] thickness = new double[4];

        /// <summary>
        /// Sets the initial values and the name of the tweakable thickness.
        /// </summary>
        public MLStyleThickness(string _name, double l, double t, double r, double b) : 
            base(_name)
        {
            thickness[0] = l; thickness[1] = t; thickness[2] = r; thickness[3] = b;
        }

        public MLStyleThickness(string _name, Thickness t) :
            base(_name)
        {
            thickness[0] = t.Left; thickness[1] = t.Top; thickness[2] = t.Right; thickness[3] = t.Bottom;
        }

        public override string WriteCtorParams()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", Left, Top, Right, Bottom);
        }


        /// <summary>
        /// Gets the tweakable thickness as a .NET object.
        /// </summary>
        public Thickness Thickness
        {
            get
            {
                // A fresh Thickness is built on every read, so changing the returned value does
                // not alter the setting.
                return new Thickness(thickness[0], thickness[1],
                        thickness[2], thickness[3]);
            }
            set
            {
                Left = value.Left;
                Top = value.Top;
                Right = value.Right;
                Bottom = value.Bottom;
            }
        }

        //Thickness sides...
        public double Left
        {
            get { return thickness[0]; }
            set { thickness[0] = value; ThicknessChanged(); NotifyPropertyChanged("Left"); }
        }
        public double Top
        {
            get { return thickness[1]; }
            set { thickness[1] = value; ThicknessChanged(); NotifyPropertyChanged("Top"); }
        }
        public double Right
        {
            get { return thickness[2]; }
            set { thickness[2] = value; ThicknessChanged(); NotifyPropertyChanged("Right"); }
        }
        public double Bottom
        {
            get { return thickness[3]; }
            set { thickness[3] = value; ThicknessChanged(); NotifyPropertyChanged("Bottom"); }
        }

        public virtual void ThicknessChanged()
        {
            NotifyPropertyChanged("Thickness");
        }

        /// <summary>
        /// Signal property changes and continue normal
        /// deserialization.
        /// </summary>
        /// <param name="_parent"></param>
        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            // The array is filled without the setters running, so each side and the whole
            // thickness are announced afterwards.
            base.DeSerialize(_parent);

            NotifyPropertyChanged("Left");
            NotifyPropertyChanged("Top");
            NotifyPropertyChanged("Right");
            NotifyPropertyChanged("Bottom");
            ThicknessChanged();
        }
    }


    /// <summary>
    /// Tweakable corners are commonly used for border-radius in WPF.
    /// </summary>
    public class MLStyleCorners : MLStyleBase
    {
        /// <summary>
        /// Clockwise corner style.
        /// </summary>
        [CFileSerializableAttr]
        protected double[] corners = new double[4];

        /// <summary>
        /// Sets tweakable corner settings and name.
        /// </summary>
        public MLStyleCorners(string _name, double tl, double tr, double br, double bl) : 
            base(_name)
        {
            corners[0] = tl;
            corners[1] = tr;
            corners[2] = br;
            corners[3] = bl;
        }

        public MLStyleCorners(string _name, CornerRadius r) :
            base(_name)
        {
            corners[0] = r.TopLeft;
            corners[1] = r.TopRight;
            corners[2] = r.BottomRight;
            corners[3] = r.BottomLeft;
        }

        public override string WriteCtorParams()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", TopLeft, TopRight, BottomRight, BottomLeft);
        }

        //CornerRadius or border-radius ... .
        public CornerRadius Corners
        {
            get { return new CornerRadius(corners[0], corners[1], corners[2], corners[3]); }
            set
            {
                TopLeft = value.TopLeft;
                TopRight = value.TopRight;
                BottomRight = value.BottomRight;
                BottomLeft = value.BottomLeft;
            }
        }

        //Individual accessors ...
        public double TopLeft
        {
            get { return corners[0]; }
            set { corners[0] = value; CornersChanged(); NotifyPropertyChanged("TopLeft"); }
        }
        public double TopRight
        {
            get { return corners[1]; }
            set { corners[1] = value; CornersChanged(); NotifyPropertyChanged("TopRight"); }
        }
        public double BottomRight
        {
            get { return corners[2]; }
            set { corners[2] = value; CornersChanged(); NotifyPropertyChanged("BottomRight"); }
        }
        public double BottomLeft
        {
            get { return corners[3]; }
            set { corners[3] = value; CornersChanged(); NotifyPropertyChanged("BottomLeft"); }
        }

        public virtual void CornersChanged()
        {
            NotifyPropertyChanged("Corners");
        }
        
        /// <summary>
        /// Signal property changes and continue normal
        /// deserialization.
        /// </summary>
        /// <param name="_parent"></param>
        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            // As with thickness, the stored values change without setters, so notices are raised
            // here.
            base.DeSerialize(_parent);
            NotifyPropertyChanged("TopLeft");
            NotifyPropertyChanged("TopRight");
            NotifyPropertyChanged("BottomRight");
            NotifyPropertyChanged("BottomLeft");
            CornersChanged();
        }
    }

    /// <summary>
    /// Keeps one cached brush, rebuilt whenever the colour changes, so bindings to Brush get the
    /// same instance until a change.
    /// </summary>
    public class MLStyleColorBrush : MLStyleColor
    {
        private Brush brush;

        //Same constructors as base class ...
        public MLStyleColorBrush( string _name, double r, double g, double b, double a ) : 
            base(_name, r,g, b, a ) 
        {
            brush = GetBrush();
        }
        public MLStyleColorBrush(string _name, Color c) :
            base(_name, c) 
        { 
            brush = GetBrush(); 
        }

        public override Brush Brush
        {
	        get
	        {
		         return brush;
	        }
        }

        /// <summary>
        /// ColorChanged is virtual and the base constructor does not call it, so each constructor
        /// here builds the first brush itself.
        /// </summary>
        public override void ColorChanged()
        {
	        base.ColorChanged();
            brush = GetBrush();
            NotifyPropertyChanged("Brush");
        }
    }

    /// <summary>
    /// Adds a cached pen built from the colour and a thickness that defaults to 1.
    /// </summary>
    public class MLStyleColorPen : MLStyleColorBrush
    {
        private Pen pen;

        //Thicknesss of pen -
        [CFileSerializableAttr]
        private double thickness = 1;

        //Same constructors as base class ...
        public MLStyleColorPen( string _name, double r, double g, double b, double a ) : 
            base(_name,r,g, b, a) 
        { 
            // The field initialiser has already set thickness to 1 before this body runs.
            pen = GetPen(thickness); 
        }
        public MLStyleColorPen(string _name, Color c) : 
            base(_name,c) 
        { 
            pen = GetPen(thickness); 
        }

        public double Thickness
        {
            get { return thickness; }
            // Changing thickness rebuilds the pen, so Pen is announced before Thickness.
            set 
            { 
                thickness = value; 
                pen = GetPen(thickness);
                NotifyPropertyChanged("Pen");
                NotifyPropertyChanged("Thickness");
            }
        }

        public Pen Pen
        {
            get { return pen; }
        }

        /// <summary>
        /// Recalculates the pen and sends notifications.
        /// </summary>
        public override void ColorChanged()
        {
	        // Calling the base first rebuilds the brush, then the pen takes the current colour.
	        base.ColorChanged();
            pen = GetPen(thickness);
            NotifyPropertyChanged("Pen");
        }
    }

    /// <summary>
    /// MLStyle Frame is a tweakable frame with fill and border settings.
    /// </summary>
    public class MLStyleFrame : MLStyleBase
    {
        /// <summary>
        /// Private color/thickness.
        /// </summary>
        [CFileSerializableAttr]
        protected MLStyleColorBrush fill;
        [CFileSerializableAttr]
        protected MLStyleColorBrush border;
        [CFileSerializableAttr]
        protected MLStyleThickness borderThickness;

        //Constructor needs fill color, border color and border thickness.
        //Node that the style constructors always add the data type onto the name string.
        public MLStyleFrame(string _name, double rf, double gf, double bf, double af,
                   double rb, double gb, double bb, double ab, Thickness t) :
            base(_name)
        {
            // Each part gets the frame name plus a suffix, e.g. "Button" gives "Button fill",
            // "Button border" and "Button thickness".
            fill = new MLStyleColorBrush( _name + " fill", rf, gf, bf, af );
            border = new MLStyleColorBrush( _name + " border", rb, gb, bb, ab );
            borderThickness = new MLStyleThickness( _name + " thickness", t );
        }
        public MLStyleFrame( string _name, Color cf, Color cb, Thickness t ) :
            base( _name )
        {
		    fill = new MLStyleColorBrush( _name + " fill", cf );
		    border = new MLStyleColorBrush( _name + " border", cb);
		    borderThickness = new MLStyleThickness(_name + " thickness", t );
        }

        public override string WriteCtorParams()
        {
            // Produces fill channels, border channels and a Thickness expression in the order the
            // numeric constructor takes them.
            return fill.WriteCtorParams() + ", " + border.WriteCtorParams() + ", new Thickness(" + borderThickness.WriteCtorParams() + ")";
        }

        public MLStyleColorBrush Fill
        {
            get { return fill; }
        }
        public MLStyleColorBrush Border
        {
            get { return border; }
        }
        public MLStyleThickness BorderThickness
        {
            get { return borderThickness; }
        }

        /// <summary>
        /// The frame's own brush is its fill colour.
        /// </summary>
        public override Brush Brush
        {
            get {
                 return fill.Brush;
            }
        }

        /// <summary>
        /// Register fill, border and thickness as tweakable settings.
        /// </summary>
        public override void RegisterWithStyle(MLStyle style)
        {
            style.Settings.Add( fill );
            style.Settings.Add( border );
            style.Settings.Add( borderThickness );
        }
    }
    
    /// <summary>
    /// This class provides a border with tweakable corners for controls.
    /// </summary>
    public class MLStyleBorder : MLStyleFrame
    {
        /// <summary>
        /// Private corners.
        /// </summary>
        [CFileSerializableAttr]
        protected MLStyleCorners borderCorners;

        //Constructor with fill, border and corners.
        public MLStyleBorder(string _name, double rf, double gf, double bf, double af,
                   double rb, double gb, double bb, double ab, Thickness t, CornerRadius r) :
            base(_name, rf, gf, bf, af, rb, gb, bb, ab, t)
        {
            borderCorners = new MLStyleCorners( _name + " corners", r );
        }
        public MLStyleBorder(string _name, Color cf, Color cb, Thickness t, CornerRadius r) :
            base(_name, cf, cb, t)
        {
            borderCorners = new MLStyleCorners(_name + " corners", r);
        }

        public override string WriteCtorParams()
        {
            // Appends the CornerRadius argument so the written call matches the numeric
            // constructor of MLStyleBorder.
            return base.WriteCtorParams() + ", new CornerRadius(" + borderCorners.WriteCtorParams() + ")";
        }

        public MLStyleCorners BorderCorners
        {
            get { return borderCorners; }
        }

        public override void RegisterWithStyle(MLStyle style)
        {
            // The corners are added after fill, border and thickness.
            base.RegisterWithStyle(style);
            style.Settings.Add( borderCorners );
        }
    }

    /// <summary>
    /// Finally the ML Style class has a list of MLStyleBase settings. Each controls
    /// in the application may access these properties. Controls can bind to the
    /// DataContext to automatically pick up style changes.
    /// </summary>
    public class MLStyle : VObjectNotifySerializeBase
    {
        /// <summary>
        /// Completely managed list of settings.
        /// </summary>
        protected List<MLStyleBase> settings = new List<MLStyleBase>();

        #region styles

        //All available tweakable style settings.
        
        //Generic
        protected MLStyleColorBrush layerCompositorBG = new MLStyleColorBrush( "Layer Compositor Background", 0.910208333333333, 0.926875, 0.926875, 1 );

        //Generic
        protected MLStyleColorBrush sideBarBG = new MLStyleColorBrush( "Side-Bar Background", 0.760208333333333, 0.810208333333333, 0.843541666666667, 1 );
        protected MLStyleColorBrush toolSideBarBG = new MLStyleColorBrush("Tool Side-Bar Background", 0.760208333333333, 0.810208333333333, 0.843541666666667, 1);
        protected MLStyleColorBrush toolIconColor = new MLStyleColorBrush( "Tool Icon", 0, 0, 0, 0.626875000000001 );
        protected MLStyleColorBrush toolIconColorHL = new MLStyleColorBrush( "Tool Icon Highlight", 1, 0.310208333333333, 0, 1 );
        protected MLStyleColorBrush toolBarTextBrush = new MLStyleColorBrush( "ToolBar Text", 0, 0, 0, 1 );
        protected MLStyleColorBrush layerPanelBG = new MLStyleColorBrush( "Layer Panel BackGround", 0.760208333333333, 0.810208333333333, 0.843541666666667, 1 );

        //Background of gesture panel.
        protected MLStyleColorBrush viewportBG = new MLStyleColorBrush( "Viewport Background", 0.85, 0.85, 0.85, 1 );
        protected MLStyleColorBrush windowBG = new MLStyleColorBrush("Window Background", 0.85, 0.85, 0.85, 1);
        protected MLStyleColorBrush activeText = new MLStyleColorBrush( "Editable Text", 1, 1, 1, 1 );
        protected MLStyleColorBrush labelText = new MLStyleColorBrush("Label Text", 0.3, 0.3, 0.3, 1);
        protected MLStyleColorBrush checkBoxBG = new MLStyleColorBrush("CheckBox Background", 1, 1, 1, 1);

        //Buttons
        protected MLStyleBorder button = new MLStyleBorder( "Button", 
            1, 1, 1, 1, 0, 0, 0, 0, 
            new Thickness(0, 0, 0, 0),
            new CornerRadius(2, 2, 2, 2));
        protected MLStyleColorBrush buttonFG = new MLStyleColorBrush("Button Text", 0, 0, 0, 1);

        //Menus
        protected MLStyleBorder menu = new MLStyleBorder( "Menu",
            1, 1, 1, 1, 0, 0, 0, 0, 
            new Thickness(0, 0, 0, 0),
            new CornerRadius(0, 0, 0, 0));
        protected MLStyleColorBrush highlight = new MLStyleColorBrush( "Highlight", 1, 0.48, 0.4, 0.7 );
        protected MLStyleColorBrush listBG = new MLStyleColorBrush( "List Background", 1, 1, 1, 0.4 );

        //Tooltip
        protected MLStyleBorder tooltip = new MLStyleBorder( "Tooltip",
            1, 0.48, 0.4, 0.7, 0, 0, 0, 1, 
            new Thickness(1, 1, 1, 1),
            new CornerRadius(15, 15, 15, 15));
        #endregion

        //Constructor runs reflection to register setting code-level definitions to the
        //settings list. Note that this linking happens based on the implementation of
        //RegisterWithStyle() in each subclass. RegisterWithStyle() may add additional things.
        public MLStyle()
        {
            // Only public properties whose type derives from MLStyleBase are registered; field
            // initialisers have already run, so every property returns a setting.
            Type t = typeof(MLStyle);
            PropertyInfo[] pins = t.GetProperties();
            // Registration order follows the order reflection returns properties in, which the
            // runtime does not guarantee.
            foreach (PropertyInfo pin in pins)
            {
                if (pin.PropertyType.IsSubclassOf(typeof(MLStyleBase)))
                {
                    MLStyleBase fb = pin.GetValue(this, null) as MLStyleBase;
                    if( fb != null )
                    {
                        fb.RegisterWithStyle(this);
                    }
                }
            }
        }

        //Gets the list of settings for binding, adding and manipulation.
        public List<MLStyleBase> Settings
        {
            get { return settings; }
        }

        public void WriteHelperFile( string _fname )
        {
            // The writer is closed only at the end, so an exception while writing leaves the file
            // open.
            StreamWriter w = new StreamWriter( _fname );
           
            Type t = typeof(MLStyle);
            PropertyInfo[] pins = t.GetProperties();
            foreach (PropertyInfo pin in pins)
            {
                if (pin.PropertyType.IsSubclassOf(typeof(MLStyleBase)))
                {
                    MLStyleBase fb = pin.GetValue(this, null) as MLStyleBase;
                    if (fb != null)
                    {
                        // The property name is passed so the written field and property names
                        // match this class.
                        fb.WriteString(pin.Name, w);
                    }
                }
            }

            w.Close();
        }

        //Convenience accessors for properties.
        [CFileSerializableAttr]
        public MLStyleColorBrush LayerCompositorBG { get { return layerCompositorBG; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush SideBarBG { get { return sideBarBG; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush ToolSideBarBG { get { return toolSideBarBG; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush ToolIconColor { get { return toolIconColor; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush ToolIconColorHL { get { return toolIconColorHL; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush ToolBarTextBrush { get { return toolBarTextBrush; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush LayerPanelBG { get { return layerPanelBG; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush ViewportBG { get { return viewportBG; } }
        [CFileSerializableAttr]  
        public MLStyleColorBrush WindowBG { get { return windowBG; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush ActiveText { get { return activeText; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush LabelText { get { return labelText; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush CheckBoxBG { get { return checkBoxBG; } }
        [CFileSerializableAttr]
        public MLStyleBorder Button { get { return button; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush ButtonFG { get { return buttonFG; } }
        [CFileSerializableAttr]
        public MLStyleBorder Menu { get { return menu; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush Highlight { get { return highlight; } }
        [CFileSerializableAttr]
        public MLStyleColorBrush ListBG { get { return listBG; } }
        [CFileSerializableAttr]
        public MLStyleBorder Tooltip { get { return tooltip; } }
    }
}
