/*
 * Code-behind for a WPF panel whose DataContext is expected to be an MLLayerStatica. Each handler
 * first resolves either that layer or its Statica and silently does nothing when the DataContext
 * is something else, then forwards the click to one method there. Per-item buttons and menu
 * entries carry their item in their own DataContext and the collection that owns it in Tag. The
 * sizeBox is seeded from the input image bounds whenever the DataContext changes, and the resize
 * button later applies the edited bounds.
 */
using System.Windows;
using System.Windows.Controls;
using RenderingGeneric;
using CGeometrica;
using Microsoft.Win32;

namespace MonolithCore
{
  /// <summary>
  /// Interaction logic for MLStaticaControl.xaml
  /// </summary>
  public partial class MLStaticaControl : UserControl
  {
    /// <summary>
    /// Editable bounds box, exposed through SizeBox; overwritten on every DataContext change, so
    /// edits are lost when the panel is rebound.
    /// </summary>
    CSizeBox sizeBox = new CSizeBox();

    public MLStaticaControl()
    {
      InitializeComponent();

      // Rebinding the panel to another layer is the only point where sizeBox is refreshed.
      DataContextChanged +=new DependencyPropertyChangedEventHandler(MLStaticaControl_DataContextChanged);
    }

    void MLStaticaControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      // Copies the input image corners, so the box starts at the current volume extent.
      sizeBox.Set(l.InputImage.P0, l.InputImage.P1);
    }

    /// <summary>
    /// Null whenever the DataContext is not an MLLayerStatica; every handler checks for this.
    /// </summary>
    public MLLayerStatica StaticaLayer { get { return DataContext as MLLayerStatica; } }

    public MLStatica Statica
    {
      get
      {
        MLLayerStatica layer = StaticaLayer;
        if (layer == null)
          return null;

        return layer.Statica;
      }
    }

    private void AddLoadCaseButton_Click(object sender, RoutedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      l.LoadCases.AddLoadCase();
    }

    private void LoadCaseDeleteButton_Click(object sender, RoutedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      FrameworkElement fe = sender as FrameworkElement;
      if (fe == null)
        return;

      // Inside a list template the button's DataContext is the load case row it belongs to.
      MLStatLoadCase loadCase = fe.DataContext as MLStatLoadCase;
      if (loadCase == null)
        return;

      l.LoadCases.RemoveLoadCase(loadCase);
    }

    private void GeometryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;
    }

    private void FieldDeleteButton_Click(object sender, RoutedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      FrameworkElement fe = sender as FrameworkElement;
      if (fe == null)
        return;

      // The row's DataContext is the generator to remove.
      CFieldGenerator fg = fe.DataContext as CFieldGenerator;
      if (fg == null)
        return;

      // The owning collection is passed through Tag because the row itself only knows the
      // generator.
      CFieldCollection fc = fe.Tag as CFieldCollection;
      if (fc == null)
        return;
      
      fc.RemoveGenerator( fg );
    }

    private void FieldAddMenuItem_Click(object sender, RoutedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      MenuItem mi = sender as MenuItem;
      if (mi == null)
        return;

      // The menu item is bound to a geometry object, and the generator added is whatever its
      // Create returns.
      CGeometryObject go = mi.DataContext as CGeometryObject;
      if (go == null)
        return;

      CFieldCollection fc = mi.Tag as CFieldCollection;
      if (fc == null)
        return;

      fc.AddGenerator(go.Create());
    }

    private void CreateFromCurrentButton_Click(object sender, RoutedEventArgs e)
    {
      // Pasting, importing, baking and density output are layer operations, so these handlers
      // resolve the layer instead of the Statica.
      MLLayerStatica l = StaticaLayer;
      if (l == null)
        return;

      l.PasteFromCurrent();
    }

    private void RunAnalysisButton_Click(object sender, RoutedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      l.AnalyzeCurrent();
    }

    private void RunOptimizationButton_Click(object sender, RoutedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      // The step count comes from the Statica's own OptimizationSteps setting, not from the panel.
      l.OptimizeShape(l.OptimizationSteps);
    }

    private void ResetButton_Click(object sender, RoutedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      l.Reset(false);
    }

    private void LoadVolButton_Click(object sender, RoutedEventArgs e)
    {
      MLLayerStatica l = StaticaLayer;
      if (l == null)
        return;

      OpenFileDialog dlg = new OpenFileDialog();
      dlg.DefaultExt = ".vol";
      dlg.Filter = "vol Files(*.vol)|*.vol";
      // ShowDialog returns a nullable bool, so comparing with true skips both cancel and null.
      if (dlg.ShowDialog() == true)
      {
        l.Import(dlg.FileName);
      }
    }

    private void GenerateStressLinesButton_Click(object sender, RoutedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      l.UpdateStressLines();
    }

    private void ExportStressLinesButton_Click(object sender, RoutedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      SaveFileDialog dlg = new SaveFileDialog();
      dlg.DefaultExt = ".3dm";
      dlg.Filter = "rhino Files(*.3dm)|*.3dm";
      if (dlg.ShowDialog() == true)
      {
        l.ExportStressLines(dlg.FileName);
      }

    }

    private void AddToCurvesButton_Click(object sender, RoutedEventArgs e)
    {
      MLLayerStatica l = StaticaLayer;
      if (l == null)
        return;

      l.BakeStressLines();
    }

    /// <summary>
    /// Does the same as the run-analysis button.
    /// </summary>
    private void AnalysisNeededButton_Click(object sender, RoutedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      l.AnalyzeCurrent();
    }

    private void OutputDensities_Click(object sender, RoutedEventArgs e)
    {
      MLLayerStatica l = StaticaLayer;
      if (l == null)
        return;

      l.OutputDensities();
    }

    public CSizeBox SizeBox { get { return sizeBox; } }

    private void ResizeButton_Click(object sender, RoutedEventArgs e)
    {
      MLStatica l = Statica;
      if (l == null)
        return;

      // Uses whatever corners the user has edited in sizeBox since the last rebind.
      l.Resize(sizeBox.P0, sizeBox.P1);
    }

  }
}
