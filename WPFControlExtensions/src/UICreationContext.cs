/*
 * Builds WPF layouts from code by appending controls to the panel on top of a panel stack, and can
 * bind each new control to a property of the object on top of a parallel data-context stack.
 * Callers push a panel (stack panel, grid, expander content or pop-button child), add controls
 * into it, then pop back to the parent. Neither pop method removes the bottom entry of its stack.
 * Each Add method creates a control, seeds its value, binds it through BindControl when a property
 * path is given, and places it either directly or beside a text label in a two-column grid. Clear
 * resets both stacks to the root panel and default context and empties the root panel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Data;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WPFControlExtensions
{
    // UI context with panel stack etc for generating ui-with-code using chained method calls
    // Adds items to current panel
    public class UICreationContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Handed to every PopButton made by AddPopButton as its TargetPanel; nothing else here
        /// reads it.
        /// </summary>
        public Panel PopTargetPanel;
        Panel uiRootPanel;
        /// <summary>
        /// Setting this raises PropertyChanged but does not touch PanelStack or CurrentPanel; a new
        /// root becomes the stack bottom only when Clear runs.
        /// </summary>
        public Panel UIRootPanel { set { uiRootPanel = value; NotifyPropertyChanged("UIRootPanel"); } get { return uiRootPanel; } }

        /// <summary>
        /// Mirrors the top of DataContextStack and is the binding source whenever an Add call
        /// passes no explicit source.
        /// </summary>
        public object CurrentDataContext;
        /// <summary>
        /// Pushed back as the stack bottom by Clear.
        /// </summary>
        public object DefaultDataContext;
        List<object> DataContextStack = new List<object>();

        /// <summary>
        /// Top of PanelStack and the panel every AddControl call appends to; while it is null,
        /// AddControl drops controls without adding them.
        /// </summary>
        public Panel CurrentPanel;
        List<Panel> PanelStack = new List<Panel>();

        /// <summary>
        /// The given panel becomes both the root and the only stack entry, and the default context
        /// is pushed so CurrentDataContext is set before any Add call.
        /// </summary>
        public UICreationContext(Panel _popTargetPanel, Panel _uiPanel, object _defaultDataContext)
        {
            PopTargetPanel = _popTargetPanel;
            UIRootPanel = _uiPanel;
            PanelStack.Add(_uiPanel);
            CurrentPanel = _uiPanel;
            DefaultDataContext = _defaultDataContext;
            PushDataContext(_defaultDataContext);
        }

        /// <summary>
        /// Both stacks are emptied before being re-seeded, so panels pushed earlier are forgotten;
        /// clearing the root's children removes them from the UI as well.
        /// </summary>
        public void Clear()
        {
            PanelStack.Clear();
            DataContextStack.Clear();
            PanelStack.Add(UIRootPanel);
            CurrentPanel = UIRootPanel;
            PushDataContext(DefaultDataContext);
            UIRootPanel.Children.Clear();
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            // Raises nothing when no handler is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        // generic control-creation stuff

        public Binding BindObjects(object dataContextSrc, string dataContextSrcProperty, System.Windows.DependencyObject controlDest, System.Windows.DependencyProperty controlDestProperty, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            // Uses the given source as is; unlike BindControl it never falls back to
            // CurrentDataContext.
            return WPFHelper.BindObjects(dataContextSrc, dataContextSrcProperty, controlDest, controlDestProperty, _mode, _converter);
        }

        public Binding BindToCurrentContext(string dataContextSrcProperty, System.Windows.DependencyObject controlDest, System.Windows.DependencyProperty controlDestProperty, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            // Reads CurrentDataContext at call time, so a later push or pop does not change this
            // binding.
            return BindObjects(CurrentDataContext, dataContextSrcProperty, controlDest, controlDestProperty, _mode, _converter);
        }

        /// <summary>
        /// With wrapInScrollView the ScrollViewer, not the control, becomes the child of
        /// CurrentPanel, which is why AddControlWithLabelOnLeft looks up the last grid child
        /// instead of the control.
        /// </summary>
        public void AddControl(UIElement control, bool wrapInScrollView = false)
        {
            if (CurrentPanel != null)
            {
                if (wrapInScrollView)
                {
                    ScrollViewer scrollViewer = new ScrollViewer();
                    scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    // The recursive call uses the default of no wrapping, so it simply appends the
                    // viewer to CurrentPanel.
                    AddControl(scrollViewer);
                    scrollViewer.Content = control;
                }
                else
                {
                    CurrentPanel.Children.Add(control);
                }
            }
        }

        /// <summary>
        /// An empty path means no binding; a null source falls back to CurrentDataContext. The Add
        /// methods in this class discard the returned binding.
        /// </summary>
        Binding BindControl(object dataContextSrc, string dataContextSrcProperty, DependencyObject controlDest, System.Windows.DependencyProperty controlDestProperty, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            // bind data context to current data context
            if (dataContextSrcProperty == "")
                return null;    // do not bind

            // Example: AddSlider(0.5, 0, 1, "Gain", "Volume") passes no source, so Slider.Value is
            // bound to Volume on CurrentDataContext.
            object def = dataContextSrc;
            if (def == null)
                def = CurrentDataContext;
            Binding binding = BindObjects(def, dataContextSrcProperty, controlDest, controlDestProperty, _mode, _converter);

            return binding;
        }

        /// <summary>
        /// The literal text is set before binding, so a binding, when made, takes over the Text
        /// property.
        /// </summary>
        public UITextBlockLabel AddTextBlock(string text, string label = "", string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            UITextBlockLabel textBlock = new UITextBlockLabel();
            textBlock.Text = text;
            BindControl(dataContextSrc, dataContextSrcProperty, textBlock, TextBlock.TextProperty, _mode, _converter);
            
            // A non-empty label routes through AddControlWithLabelOnLeft, which calls AddTextBlock
            // without a label, so the two calls do not recurse.
            if (label != "")
                AddControlWithLabelOnLeft(textBlock, label);
            else
                AddControl(textBlock);
            
            return textBlock;
        }

        /// <summary>
        /// Takes no label; the content argument is shown by the check box itself.
        /// </summary>
        public CheckBox AddCheckBox(bool isChecked, object content, string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            CheckBox checkbox = new CheckBox();
            checkbox.IsChecked = isChecked;
            checkbox.Content = content;

            BindControl(dataContextSrc, dataContextSrcProperty, checkbox, CheckBox.IsCheckedProperty, _mode, _converter);

            AddControl(checkbox);
            return checkbox;
        }

        /// <summary>
        /// Same steps as AddCheckBox, binding CheckBox.IsCheckedProperty on the CCheckBox.
        /// </summary>
        public CCheckBox AddCCheckBox(bool isChecked, object content, string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            CCheckBox checkbox = new CCheckBox();
            checkbox.IsChecked = isChecked;
            checkbox.Content = content;

            BindControl(dataContextSrc, dataContextSrcProperty, checkbox, CheckBox.IsCheckedProperty, _mode, _converter);

            AddControl(checkbox);
            return checkbox;
        }

        /// <summary>
        /// A given property path binds ItemsSource, taking over the collection passed in;
        /// wrapInScrollView goes through to AddControl.
        /// </summary>
        public ItemsControl AddItemsControl(IEnumerable itemsSource, bool wrapInScrollView = false, string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            ItemsControl itemsControl = new ItemsControl();
            itemsControl.ItemsSource = itemsSource;

            BindControl(dataContextSrc, dataContextSrcProperty, itemsControl, ItemsControl.ItemsSourceProperty, _mode, _converter);

            AddControl(itemsControl, wrapInScrollView);
            return itemsControl;
        }

        /// <summary>
        /// The label parameter has no default here, but an empty string still means no label.
        /// ItemsSource is set before SelectedItem so the selection can be matched against the
        /// items.
        /// </summary>
        public ComboBox AddComboBox(object selectedItem, IEnumerable itemsSource, string label, string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            ComboBox comboBox = new ComboBox();
            comboBox.ItemsSource = itemsSource;
            comboBox.SelectedItem = selectedItem;

            BindControl(dataContextSrc, dataContextSrcProperty, comboBox, ComboBox.SelectedItemProperty, _mode, _converter);

            if (label != "")
                AddControlWithLabelOnLeft(comboBox, label);
            else
                AddControl(comboBox);
            return comboBox;
        }

        /// <summary>
        /// Paths and items are set before SelectedValue so the value is looked up through
        /// valuePath. Example: valuePath "Id" and displayPath "Name" with selectedValue 3 select
        /// the item whose Id is 3 and show its Name.
        /// </summary>
        public ComboBox AddComboBoxWithValues(object selectedValue, IEnumerable itemsSource, string valuePath = "", string displayPath = "", string label = "", string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            ComboBox comboBox = new ComboBox();
            comboBox.SelectedValuePath = valuePath;
            comboBox.DisplayMemberPath = displayPath;
            comboBox.ItemsSource = itemsSource;
            comboBox.SelectedValue = selectedValue;

            BindControl(dataContextSrc, dataContextSrcProperty, comboBox, ComboBox.SelectedValueProperty, _mode, _converter);

            if (label != "")
                AddControlWithLabelOnLeft(comboBox, label);
            else
                AddControl(comboBox);
            return comboBox;
        }

        /// <summary>
        /// The binding targets Content, so the property path supplies the caption; click handling
        /// is left to the caller on the returned button.
        /// </summary>
        public Button AddButton(object content, string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            Button button = new Button();
            button.Content = content;

            BindControl(dataContextSrc, dataContextSrcProperty, button, Button.ContentProperty, _mode, _converter);

            AddControl(button);
            return button;
        }

        /// <summary>
        /// Text is seeded before binding; with a label the text is right-aligned by
        /// AddControlWithLabelOnLeft.
        /// </summary>
        public TextBox AddTextBoxEditable(string text, string label = "", string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            TextBox textBox = new TextBox();

            textBox.Text = text;

            BindControl(dataContextSrc, dataContextSrcProperty, textBox, TextBox.TextProperty, _mode, _converter);

            if (label != "")
                AddControlWithLabelOnLeft(textBox, label);
            else
                AddControl(textBox);
            return textBox;
        }

        /// <summary>
        /// Same steps as AddTextBoxEditable, binding TextBox.TextProperty on the CTextBoxCommit.
        /// </summary>
        public CTextBoxCommit AddTextBoxEditableCommit(string text, string label = "", string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            CTextBoxCommit textBox = new CTextBoxCommit();

            textBox.Text = text;

            BindControl(dataContextSrc, dataContextSrcProperty, textBox, TextBox.TextProperty, _mode, _converter);

            if (label != "")
                AddControlWithLabelOnLeft(textBox, label);
            else
                AddControl(textBox);
            return textBox;
        }

        /// <summary>
        /// Value is assigned before Minimum and Maximum, so WPF range coercion applies:
        /// AddSlider(5) sets 5 within the default range of 0 to 10, then Maximum = 1 coerces Value
        /// down to 1.
        /// </summary>
        public Slider AddSlider(double value, double minimum = 0, double maximum = 1, string label = "", string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            Slider control = new Slider();
            control.Value = value;
            control.Minimum = minimum;
            control.Maximum = maximum;

            BindControl(dataContextSrc, dataContextSrcProperty, control, Slider.ValueProperty, _mode, _converter);

            if (label != "")
                AddControlWithLabelOnLeft(control, label);
            else
                AddControl(control);
            return control;
        }

        /// <summary>
        /// The label goes into the control's own LabelText rather than a grid, so the control is
        /// always added directly.
        /// </summary>
        public SliderWithText AddSliderWithText(double value, double minimum = 0, double maximum = 1, string label = "", string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            SliderWithText control = new SliderWithText();
            control.Value = value;
            control.Minimum = minimum;
            control.Maximum = maximum;
            control.LabelText = label;

            BindControl(dataContextSrc, dataContextSrcProperty, control, SliderWithText.ValueProperty, _mode, _converter);

            AddControl(control);
            return control;
        }

        /// <summary>
        /// Seeds NValue and, when a path is given, binds NValueProperty.
        /// </summary>
        public CMiniBar AddMiniBar(double value, string label = "", string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            CMiniBar control = new CMiniBar();
            control.NValue = value;

            BindControl(dataContextSrc, dataContextSrcProperty, control, CMiniBar.NValueProperty, _mode, _converter);

            if (label != "")
                AddControlWithLabelOnLeft(control, label);
            else
                AddControl(control);
            return control;
        }

        /// <summary>
        /// Seeds ComputedColor; a given property path binds ColorValueProperty.
        /// </summary>
        public CColorControl AddColorControl(Color color, string label = "", string dataContextSrcProperty = "", object dataContextSrc = null, BindingMode _mode = BindingMode.TwoWay, IValueConverter _converter = null)
        {
            CColorControl control = new CColorControl();
            control.ComputedColor = color;

            BindControl(dataContextSrc, dataContextSrcProperty, control, CColorControl.ColorValueProperty, _mode, _converter);

            if (label != "")
                AddControlWithLabelOnLeft(control, label);
            else
                AddControl(control);
            return control;
        }

        /// <summary>
        /// Pushes a Grid into the current panel so the label and control both land in it, then pops
        /// back, leaving CurrentPanel as it was before the call.
        /// </summary>
        public void AddControlWithLabelOnLeft(UIElement control, string text, bool wrapInScrollView = false)
        {
            Grid grid = PushGrid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // Stretches the control to fill its column of the two equal columns.
            if (control is FrameworkElement)
                (control as FrameworkElement).HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

            // Text-showing controls are right-aligned so their text sits next to the label; other
            // controls keep their own alignment.
            if (control is TextBlock)
                (control as TextBlock).TextAlignment = TextAlignment.Right;
            else if (control is TextBox)
                (control as TextBox).TextAlignment = TextAlignment.Right;
            else if (control is CTextBoxCommit)
                (control as CTextBoxCommit).TextAlignment = TextAlignment.Right;
            else if (control is CTextBox)
                (control as CTextBox).TextAlignment = TextAlignment.Right;
            // Lands in the grid because the grid is now CurrentPanel.
            TextBlock label = AddTextBlock(text);
            Grid.SetColumn(label, 0);
            
            AddControl(control, wrapInScrollView);
            // Sets the column on the last grid child, which is the ScrollViewer when wrapping, so
            // the visible element moves to column 1.
            Grid.SetColumn(grid.Children[grid.Children.Count - 1], 1);
            PopPanel();
        }

        /// <summary>
        /// The child becomes the pop button's Child, not part of CurrentPanel, and is not pushed on
        /// the panel stack; PushPopButtonPanel does that.
        /// </summary>
        public PopButton AddPopButton(object content, UIElement child, bool wrapInScrollView = false)
        {
            PopButton popButton = new PopButton();
            popButton.TargetPanel = PopTargetPanel;
            popButton.Content = content;
            if (wrapInScrollView)
            {
                ScrollViewer scrollViewer = new ScrollViewer();
                scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                popButton.Child = scrollViewer;
                scrollViewer.Content = child;
            }
            else
            {
                popButton.Child = child;
            }
            AddControl(popButton);
            return popButton;
        }

        public void PushDataContext(object newContext)
        {
            DataContextStack.Add(newContext);
            CurrentDataContext = newContext;
        }

        /// <summary>
        /// Returns the context being left. Example: with stack [default, A], the first pop returns
        /// A and makes default current; a second pop returns default and leaves the stack
        /// unchanged.
        /// </summary>
        public object PopDataContext()
        {
            object result = CurrentDataContext;
            if (DataContextStack.Count > 1)
            {
                DataContextStack.RemoveAt(DataContextStack.Count - 1);
                CurrentDataContext = DataContextStack[DataContextStack.Count - 1];
            }
            return result;
        }

        // wrapInScrollView - this is wrong, but it's convenient to do this automatically!
        public Panel PushPanel(Panel newPanel, bool wrapInScrollView = false)
        {
            // When wrapped, the ScrollViewer goes into the parent while newPanel itself becomes
            // current, so later controls land inside the scroll area.
            AddControl(newPanel, wrapInScrollView);
            PanelStack.Add(newPanel);

            CurrentPanel = newPanel;
            return CurrentPanel;
        }

        /// <summary>
        /// The panel is not added to CurrentPanel; it lives inside the pop button, and later Add
        /// calls fill it until PopPanel.
        /// </summary>
        public Panel PushPopButtonPanel(object content, Panel popButtonChildPanel = null, bool wrapInScrollView = false)
        {
            Panel panel = popButtonChildPanel;
            if (panel == null)
                panel = new StackPanel();
            AddPopButton(content, panel, wrapInScrollView);
            PanelStack.Add(panel);

            CurrentPanel = panel;
            return CurrentPanel;
        }

        public StackPanel PushStackPanel(Orientation orientation, bool wrapInScrollView = false)
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = orientation;
            // The cast holds because PushPanel returns the panel it was given.
            return PushPanel(panel, wrapInScrollView) as StackPanel;
        }

        public StackPanel PushHorizontalStackPanel(bool wrapInScrollView = false)
        {
            return PushStackPanel(Orientation.Horizontal, wrapInScrollView);
        }

        public StackPanel PushVerticalStackPanel(bool wrapInScrollView = false)
        {
            return PushStackPanel(Orientation.Vertical, wrapInScrollView);
        }

        /// <summary>
        /// The grid starts without column definitions; callers such as AddControlWithLabelOnLeft
        /// add their own.
        /// </summary>
        public Grid PushGrid(bool wrapInScrollView = false)
        {
            Grid panel = new Grid();
            return PushPanel(panel, wrapInScrollView) as Grid;
        }

        /// <summary>
        /// The expander is added to the current panel, its content panel becomes current, and the
        /// expander is returned, so the caller must call PopPanel afterwards.
        /// </summary>
        public CExpandControl PushExpandControl(object header, Panel contentPanel = null)
        {
            CExpandControl control = new CExpandControl();
            control.HeaderContent = header;
            AddControl(control);

            if (contentPanel == null)
            {
                StackPanel panel = new StackPanel();
                control.ClientContent = panel;
                PanelStack.Add(panel);
                CurrentPanel = panel;
            }
            else
            {
                control.ClientContent = contentPanel;
                PanelStack.Add(contentPanel);
                CurrentPanel = contentPanel;
            }
            return control;
        }


        /// <summary>
        /// The root entry is never removed, so extra pops keep returning the root; popped panels
        /// stay in the UI and are only dropped from the stack.
        /// </summary>
        public Panel PopPanel()
        {
            if (PanelStack.Count > 1)
            {
                PanelStack.RemoveAt(PanelStack.Count - 1);
                CurrentPanel = PanelStack[PanelStack.Count - 1];
            }
            return CurrentPanel;
        }
    }
}
