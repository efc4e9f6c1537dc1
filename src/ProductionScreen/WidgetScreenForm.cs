/*
 * Sizes and places a screen form on a grid of widget cells and re-points the data bindings of its
 * controls. The constructor builds a back panel that fills the form, and OnControlAdded then moves
 * most controls added afterwards onto that panel. WidgetSize stores a clamped size in cells and
 * resizes the form and panel in pixels, while WidgetLocation turns the pixel location back into
 * cells. SetupBindings finds bindable fields by reflection and, for each BindingInfo entry, checks
 * on a new Controller that the named signal or RAPID data exists before it changes the matching
 * binding. Afterwards every collected component's bindings are passed to SingleBindingSources.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;

using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
using Panel = DRAVEVIO.Robotics.ScreenMaker.Windows.Forms.Panel;

namespace DRAVEVIO.Robotics.ProductionScreen
{
  /// <summary>
  /// Describes a form's placement in two units: Screen members are in pixels and Widget members are
  /// in grid cells.
  /// </summary>
  public interface IWidgetForm
  {
    string InData
    {
      get;
    }
    Size ScreenSize
    {
      get;
    }
    Size WidgetSize
    {
      get;
      set;
    }
    Point ScreenLocation
    {
      get; // Top left corner
    }
    Point WidgetLocation
    {
      get;
    }
    Point ScreenOffset
    {
      get;
      set;
    }
  }

  public class WidgetScreenForm : ScreenForm, IWidgetForm
  {
    private string _indata = string.Empty; // Local variablel used for InData (has no real purpose)
    private Size _widgetSize;
    private Panel _backPanel;
    /// <summary>
    /// This is only stored and returned here, and nothing in this class reads it.
    /// </summary>
    private Point _screenOffset;

    /// <summary>
    /// Constructor
    /// </summary>
    public WidgetScreenForm()
    {
      this.InitializeComponent();
      // The panel covers the whole form, so it is brought to the top of the z-order among the
      // controls on the form.
      _backPanel.BringToFront();
    }

    /// <summary>
    /// Moves each control that is added to the form, such as those of the derived class's
    /// InitializeComponent, onto the back panel.
    /// </summary>
    protected override void OnControlAdded(ControlEventArgs e)
    {
      base.OnControlAdded(e);
      Control c = e.Control;
      // The command bar, the title panel, the back panel and a screen shown over this one stay on
      // the form. All other controls move onto _backPanel, which stays in front.
      if (_backPanel != null && !(c is CommandBar) && !(c is TpsCtrlTitlePanel) && c != _backPanel && !(c is ScreenForm))
      {
        // Setting Parent takes the control off the form and puts it on the panel. The panel sits
        // at (0,0), so the control keeps the same on-screen position. While InitializeComponent
        // runs, _backPanel is assigned before it is added, and the c != _backPanel check is what
        // keeps the panel itself on the form.
        c.Parent = _backPanel;
      }
    }

    /// <summary>
    /// Initializes the form's components.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.Text = string.Empty;
      this.BackColor = Color.White;

      _backPanel = new Panel();
      _backPanel.Size = this.Size;
      _backPanel.Location = new Point(0, 0);
      _backPanel.BackColor = this.BackColor;
      this.Controls.Add(_backPanel);

      this.TitleBarVisible = false;

      if (this.MainMenu != null && this.MainMenu.CommandBar != null)
      {
        this.MainMenu.CommandBar.Enabled = false;
        this.MainMenu.CommandBar.Visible = false; // Defect #442664
      }

      this.ResumeLayout(false);
    }

#region Public
    public Size ScreenSize
    {
      get
      {
        // Computed from the cell counts rather than from the form's Size, so it gives width cells
        // times WidgetCellWidth by height cells times WidgetCellHeight.
        return new Size(this.WidgetSize.Width * ProductionScreenSettings.WidgetCellWidth, this.WidgetSize.Height * ProductionScreenSettings.WidgetCellHeight);
      }
    }
    public Size WidgetSize
    {
      get
      {
        return _widgetSize;
      }
      set
      {
        // Each dimension is clamped to the range from the minimum to the maximum column or row
        // count. A width of 0 becomes 1, and a width over MaxColumnNumber becomes MaxColumnNumber.
        Size newSize = new Size();
        newSize.Width = value.Width > ProductionScreenSettings.MaxColumnNumber ? ProductionScreenSettings.MaxColumnNumber : value.Width;
        newSize.Width = newSize.Width < ProductionScreenSettings.MinColumnNumber ? ProductionScreenSettings.MinColumnNumber : newSize.Width;
        newSize.Height = value.Height > ProductionScreenSettings.MaxRowNumber ? ProductionScreenSettings.MaxRowNumber : value.Height;
        newSize.Height = newSize.Height < ProductionScreenSettings.MinRowNumber ? ProductionScreenSettings.MinRowNumber : newSize.Height;
        _widgetSize = newSize;
        // Because the stored size is always whole cells, the form's pixel size is always a whole
        // multiple of the cell size. The panel is resized after the form so that it still fills
        // it.
        this.Size = new Size(_widgetSize.Width * ProductionScreenSettings.WidgetCellWidth, _widgetSize.Height * ProductionScreenSettings.WidgetCellHeight);
        _backPanel.Size = this.Size;
      }
    }
    public Point ScreenLocation
    {
      get
      {
        return this.Location;
      }
    }
    public Point WidgetLocation
    {
      get
      {
        Point p = new Point();
        // Integer division truncates, so a form that is not on a cell boundary reports the cell
        // that contains its top left corner. With a cell width of 100, for example, X = 250 gives
        // column 2.
        p.X = this.Location.X / ProductionScreenSettings.WidgetCellWidth;
        p.Y = this.Location.Y / ProductionScreenSettings.WidgetCellHeight;
        return p;
      }
    }
    public Point ScreenOffset
    {
      get
      {
        return _screenOffset;
      } 
      set
      {
        _screenOffset = value;
      }
    }
#endregion Public

    public string InData
    {
      get
      {
        return _indata;
      }
    }
    #region Protected
    /// <summary>
    /// This method is called by the Forms base class whenever dispose was called on a class instance.
    /// See also the MSDN documentation on Idisposable and derived classes.
    /// </summary>
    /// <param name="disposing">true if Dispose has explicitly been called.</param>
    protected override void Dispose(bool disposing)
    {
      // This guard makes a second Dispose call do nothing. The finally block makes sure the base
      // form is disposed even if disposing the panel throws.
      if (!this.IsDisposed)
      {
        try
        {
          if (disposing)
          {
            if (_backPanel != null)
            {
              _backPanel.Dispose();
              _backPanel = null;
            }
          }
        }
        finally
        {
          base.Dispose(disposing);
        }
      }
    }
    #endregion Protected

    public void SetupBindings(List<BindingInfo> infos)
    {
      RebindWidgetScreenFormBindings(infos);
    }

    // Bound the unbound controles on Screens with specified signals.
    private void RebindWidgetScreenFormBindings(List<BindingInfo> bindingInfos)
    {
      // Reads the fields of the runtime type, which is normally the derived screen. Private fields
      // that are declared on base classes are not returned by GetFields, so only the fields the
      // derived screen can see are considered.
      FieldInfo[] fields = this.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
      Dictionary<string, IBindableComponent> components = new Dictionary<string, IBindableComponent>();

      foreach (FieldInfo info in fields)
      {
        object fieldValue = info.GetValue(this);
        // Null fields and fields that are not bindable fail this test and are skipped.
        if (fieldValue is IBindableComponent)
        {
          components.Add(info.Name, fieldValue as IBindableComponent);
        }
      }

      foreach (BindingInfo bi in bindingInfos)
      {
        // PropertyName is expected as "field.Property", for example "button1.Text". Any other
        // shape, and any field name that is not in components, is skipped without an error.
        string[] dstStrs = bi.PropertyName.Split(new char[] { '.' });

        if (dstStrs.Length == 2 && !string.IsNullOrEmpty(dstStrs[0]) && !string.IsNullOrEmpty(dstStrs[1]))
        {
          Binding oldBinding = null;
          Binding newBinding = null;
          if (components.ContainsKey(dstStrs[0]))
          {
            // Only the first binding whose property matches is handled, because each branch ends
            // with a break. Changes to DataBindings are made after this loop, so the collection is
            // not changed while it is being enumerated.
            foreach (Binding bind in components[dstStrs[0]].DataBindings)
            {
              if (bind.PropertyName == dstStrs[1])
              {
                // The type check ignores case, so "signal" and "Signal" both work. The existing
                // binding must already use a SingleBindingSource on a SignalObject; a binding of
                // another kind is left as it is.
                if (bi.BindingType.ToUpper() == "SIGNAL" && bind.DataSource is SingleBindingSource && (bind.DataSource as SingleBindingSource).Data is DRAVEVIO.Robotics.DataBinding.SignalObject)
                {
                  // A fresh Controller is created for each lookup and disposed afterwards. The
                  // remote signal is used only to check that it exists, and the binding uses a new
                  // SignalObject built from the name.
                  using (DRAVEVIO.Robotics.Controllers.Controller ctrl = new DRAVEVIO.Robotics.Controllers.Controller())
                  {
                    try
                    {
                      using (DRAVEVIO.Robotics.Controllers.IOSystemDomain.Signal remoteSignal = ctrl.IOSystem.GetSignal(bi.DataName))
                      {
                        if (remoteSignal != null)
                        {
                          DRAVEVIO.Robotics.DataBinding.SignalObject obj = new DRAVEVIO.Robotics.DataBinding.SignalObject(bi.DataName);
                          SingleBindingSource aSingleBinding = new SingleBindingSource(obj);
                          oldBinding = bind;
                          // The new binding binds the control property to the signal's Value
                          // data member.
                          newBinding = new Binding(dstStrs[1], aSingleBinding, "Value");
                        }
                        else
                        {
                          throw (new WidgetBindingException(bi.DataName, WidgetBindingException.ErrorCodes.BindingSignalNotFound));
                        }

                      }
                    }
                    catch (DRAVEVIO.Robotics.Controllers.GeneralException)
                    {
                      // Controller failures are rethrown with the data name, so the caller can
                      // tell which entry failed.
                      throw (new WidgetBindingException(bi.DataName, WidgetBindingException.ErrorCodes.BindingGeneral));  
                    }
                    break;
                  }
                }
                else if (bi.BindingType.ToUpper() == "RAPID" && bind.DataSource is SingleBindingSource && (bind.DataSource as SingleBindingSource).Data is DRAVEVIO.Robotics.DataBinding.RapidDataObject)
                {
                  // Unlike the signal case, the existing RAPID data object is kept and changed in
                  // place. oldBinding and newBinding stay null, so the binding object itself is
                  // not replaced.
                  DRAVEVIO.Robotics.DataBinding.RapidDataObject obj = (bind.DataSource as SingleBindingSource).Data as DRAVEVIO.Robotics.DataBinding.RapidDataObject;

                  // Backslashes are turned into forward slashes first, so "task\module\var" and
                  // "task/module/var" both split into the three parts task, module and variable.
                  // Any other number of parts, or an empty part, throws.
                  string[] datastr = bi.DataName.Replace('\\', '/').Split(new char[] { '/' });

                  if (datastr.Length != 3 || string.IsNullOrEmpty(datastr[0]) || string.IsNullOrEmpty(datastr[1]) || string.IsNullOrEmpty(datastr[2]))
                  {
                    throw (new WidgetBindingException(bi.DataName, WidgetBindingException.ErrorCodes.BindingParseRapidData));
                  }

                  using (DRAVEVIO.Robotics.Controllers.Controller ctrl = new DRAVEVIO.Robotics.Controllers.Controller())
                  {
                    try
                    {
                      using (DRAVEVIO.Robotics.Controllers.RapidDomain.RapidData remoteData = ctrl.Rapid.GetRapidData(datastr))
                      {
                        if (remoteData != null)
                        {
                          // The object is renamed only after the controller confirms that the
                          // RAPID data exists.
                          obj.TaskName = datastr[0];
                          obj.ModuleName = datastr[1];
                          obj.VariableName = datastr[2];
                        }
                        else
                        {
                          throw (new WidgetBindingException(bi.DataName, WidgetBindingException.ErrorCodes.BindingRapidDataNotFound));
                        }

                      }
                    }
                    catch (DRAVEVIO.Robotics.Controllers.GeneralException)
                    {
                      throw (new WidgetBindingException(bi.DataName, WidgetBindingException.ErrorCodes.BindingGeneral));  
                    }
                    break;
                  }
                }
                else
                {
                  break;
                }
              }
            }

            // Remove comes before Add, so the property is never bound twice at once.
            if (oldBinding != null)
            {
              components[dstStrs[0]].DataBindings.Remove(oldBinding);
            }
            if (newBinding != null)
            {
              components[dstStrs[0]].DataBindings.Add(newBinding);
            }
          }
        }
      }

      // This runs for every bindable component, including those that no BindingInfo entry named.
      foreach (IBindableComponent component in components.Values)
      {
        SingleBindingSources(component.DataBindings, this);
      }
    }
  }
}
