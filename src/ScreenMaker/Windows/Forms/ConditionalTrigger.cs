namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using DRAVEVIO.Robotics.ScreenMaker.Base;
  using DRAVEVIO.Robotics.Tps.Windows.Forms;

  /// <summary>
  /// ConditionTrigger.
  /// </summary>
  public class ConditionalTrigger : Component, IBindableComponent, INotifyPropertyChanged, ISupportInitialize, IScreenActivation
  {
    #region private fields
    /// <summary>
    /// Enumeration for possible conditions.
    /// </summary>
    public enum Conditions
    {
      /// <summary>
      /// Condition AND
      /// </summary>
      AND,

      /// <summary>
      /// Condition OR.
      /// </summary>
      OR,

      /// <summary>
      /// Condition XOR.
      /// </summary>
      XOR,

      /// <summary>
      /// Not equal.
      /// </summary>
      NOTEQUAL,

      /// <summary>
      /// Equal.
      /// </summary>
      EQUAL,

      /// <summary>
      /// Greater.
      /// </summary>
      GREATER,

      /// <summary>
      /// Lesser.
      /// </summary>
      LESSER
    }

    /// <summary>
    /// Holds the value of the left-hand-side.
    /// </summary>
    private object m_value_LHS;

    /// <summary>
    /// Holds the value of the right-hand-side.
    /// </summary>
    private object m_value_RHS;

    /// <summary>
    /// Holds the component enable/disable state.
    /// </summary>
    private bool m_enabled;

    /// <summary>
    /// Holds the value.
    /// </summary>
    private bool m_value;

    /// <summary>
    /// Holds the initialization state.
    /// </summary>
    private bool _initialization;

    /// <summary>
    /// Holds the BindingContext of the component.
    /// </summary>
    private BindingContext m_context;

    /// <summary>
    /// Holds the BindingCollection of the component.
    /// </summary>
    private ControlBindingsCollection m_bindingCollection;

    /// <summary>
    /// Holds whether this instance has left the reference count.
    /// </summary>
    private bool m_disposed;

    /// <summary>
    /// Holds the emtpy control to help invokation.
    /// </summary>
    private static TpsControl m_dummyControl;

    /// <summary>
    /// Holds the reference count.
    /// </summary>
    private static int _refCount;

    /// <summary>
    /// Holds the reference object.
    /// Not cool to lock on a number!
    /// </summary>
    private static object _refCountObj = _refCount;
    #endregion

    /// <summary>
    /// Occurs when [trigger].
    /// </summary>
    public event EventHandler ConditionTrigger;

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Initializes the <see cref="ConditionalTrigger"/> class.
    /// </summary>
    static ConditionalTrigger()
    {
      m_dummyControl = null;
      _refCount = 0;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConditionalTrigger"/> class.
    /// </summary>
    public ConditionalTrigger()
    {
      // Both sides start as the boxed integer 0, but the setters store strings, so after the first
      // change a side holds text. Value starts true.
      this.m_value_LHS = 0;
      this.m_value_RHS = 0;
      this.m_value = true;
      this.m_enabled = true;
      this._initialization = false;
      this.m_context = new BindingContext();
      this.m_bindingCollection = new ControlBindingsCollection(this);

      // All instances share one hidden control, used only to marshal ConditionTrigger onto the
      // thread that created it. The live-instance count decides when it is created and disposed.
      // The lock object is a boxed copy of the counter fixed at type load, so it stays the same
      // object as the int changes.
      lock (_refCountObj)
      {
        if (_refCount++ <= 0 && m_dummyControl == null)
        {
          m_dummyControl = new TpsControl();
          // The instanciation of m_dummyControl will not work correctly
          // under these conditions if this line is commented out!!!
          if (Environment.OSVersion.Platform != PlatformID.WinCE)
          {
            // Reading Handle creates the window handle now, on the constructing thread.
            // InvokeRequired and Invoke need an existing handle to know which thread owns the
            // control.
            IntPtr handle = m_dummyControl.Handle;
          }
        }
      }
    }

    /// <summary>
    /// Gets the component's databinding
    /// </summary>
    public BindingContext BindingContext
    {
      get { return this.m_context; }
      set { this.m_context = value; }
    }

    /// <summary>
    /// Gets the data bindings.
    /// </summary>
    public ControlBindingsCollection DataBindings
    {
      get { return this.m_bindingCollection; }
    }

    /// <summary>
    /// https://github.com/dotnet/coding-guidelines/blob/master/cs/dispose.md
    /// </summary>
    /// <param name="disposing">TRUE if explicity called</param>
    protected override void Dispose(bool disposing)
    {
      // A second Dispose of the same instance leaves the count alone.
      if (disposing && !m_disposed)
      {
        m_disposed = true;
        // Free other state (managed objects).
        lock (_refCountObj)
        {
          // The last instance disposed also disposes the shared control; the next construction
          // creates a new one.
          if (--_refCount <= 0)
          {
            m_dummyControl.Dispose();
            m_dummyControl = null;
          }
        }
      }
      base.Dispose(disposing);
    }

    #region IBindableComponent_Members

    /// <summary>
    /// Gets/Sets the value.
    /// </summary>
    public bool Enabled
    {
      get
      {
        return this.m_enabled;
      }

      set
      {
        string newValue = HelperConverter.ConvertStringFromRAB(value);
        this.m_enabled = bool.Parse(newValue);
      }
    }

    /// <summary>
    /// Indicates the operation between the two variables
    /// </summary>
    public Conditions Condition
    {
      get
      {
        return this.condition;
      }

      set
      {
        this.condition = value;
      }
    }

    /// <summary>
    /// Indicates the result of an operatio (AND or OR) between the 
    /// Binded variables.
    /// </summary>
    public bool Value
    {
      get
      {
        return this.m_value;
      }

      set
      {
        this.m_value = value;
      }
    }

    /// <summary>
    /// Gets/Sets the value of the left-hand-side
    /// </summary>
    public object LHS
    {
      get
      {
        return this.m_value_LHS;
      }

      set
      {
        // The incoming value is kept as its unquoted string: a quoted 5 is stored as the text 5.
        // Null or an empty string is ignored and never clears a side.
        string newValue = HelperConverter.ConvertStringFromRAB(value);
        string value_str = HelperConverter.GetStringValue(this.m_value_LHS);

        // Text equal to the current side raises nothing and does not re-evaluate.
        if ((newValue != value_str) && (newValue != string.Empty))
        {
          this.m_value_LHS = newValue;

          if (this.PropertyChanged != null)
          {
            this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("LHS"));
          }

          // Evaluation runs only when enabled and outside BeginInit/EndInit. EndInit does not
          // evaluate, so values set during initialization are first evaluated on the next change
          // or on Activate.
          if (this.Enabled && !this._initialization)
          {
            this.Execute();
          }
        }
      }
    }

    /// <summary>
    /// Gets/Sets the value of the right-hand-side
    /// </summary>
    public object RHS
    {
      get
      {
        return this.m_value_RHS;
      }

      set
      {
        string newValue = HelperConverter.ConvertStringFromRAB(value);
        string value_str = HelperConverter.GetStringValue(this.m_value_RHS);

        if ((newValue != value_str) && (newValue != string.Empty))
        {
          this.m_value_RHS = newValue;

          if (this.PropertyChanged != null)
          {
            this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("RHS"));
          }

          if (this.Enabled && !this._initialization)
          {
            this.Execute();
          }
        }
      }
    }

    /// <summary>
    /// Holds the condition.
    /// </summary>
    private Conditions condition = Conditions.AND;

    /// <summary>
    /// Raises the <see cref="E:Trigger"/> event.
    /// </summary>
    /// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void OnConditionTrigger(object sender, EventArgs e)
    {
      if (this.ConditionTrigger != null)
      {
        // Raised on the shared control's thread. Invoke blocks the caller until the handlers
        // finish there.
        if (m_dummyControl.InvokeRequired)
        {
          m_dummyControl.Invoke(new EventHandler(this.OnConditionTrigger), new object[] { sender, e });
          return;
        }

        this.ConditionTrigger(sender, e);
      }
    }

    /// <summary>
    /// Determines whether the specified val is num.
    /// </summary>
    /// <param name="val">The val.</param>
    /// <returns><c>true</c> if the specified val is num; otherwise, <c>false</c>.</returns>
    private bool IsNum(object val)
    {
      try
      {
        // Double.Parse uses the current culture. Only FormatException counts as not a number;
        // other exceptions, such as OverflowException for "1e400", reach the caller.
        Double.Parse(val.ToString());
      }
      catch (System.FormatException)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Parses the logical.
    /// </summary>
    /// <param name="val">The val.</param>
    /// <returns><c>true</c> if the specified val is logical; otherwise, <c>false</c>.</returns>
    private bool ParseLogical(object val)
    {
      // Only "0" and any casing of "false" are false; any other text, e.g. "2", is true. Execute
      // calls IsLogical first, so such text never gets here from there.
      if ((val.ToString() == "0") || (val.ToString().Equals("FALSE", StringComparison.OrdinalIgnoreCase)))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Determines whether the specified val is logical.
    /// </summary>
    /// <param name="val">The val.</param>
    /// <returns><c>true</c> if the specified val is logical; otherwise, <c>false</c>.</returns>
    private bool IsLogical(object val)
    {
      // Accepts exactly "1", "0" and any casing of true or false. Text such as " 1" or "yes" is
      // rejected.
      if (val.ToString() == "1" || val.ToString() == "0" || val.ToString().Equals("FALSE", StringComparison.OrdinalIgnoreCase) || val.ToString().Equals("TRUE", StringComparison.OrdinalIgnoreCase))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Executes the action base on the conditions.
    /// </summary>
    private void Execute()
    {
      if (this._initialization)
      {
        return;
      }

      bool LHSbool = false;
      bool RHSbool = false;

      double LHSnum = 0;
      double RHSnum = 0;

      // For AND, OR and XOR both sides must be logical. Otherwise Execute returns without writing
      // a result or raising the event.
      if (this.condition == Conditions.AND || this.condition == Conditions.OR || this.condition == Conditions.XOR)
      {
        if (IsLogical(this.RHS))
        {
          RHSbool = ParseLogical(this.RHS);
        }
        else
        {
          return;
        }

        if (this.IsLogical(this.LHS))
        {
          LHSbool = ParseLogical(this.LHS);
        }
        else
        {
          return;
        }
      }

      // GREATER and LESSER need both sides numeric and compare as numbers, so "3.5" is less than
      // "10". EQUAL and NOTEQUAL compare text, so "1.0" and "1" are not equal.
      if (this.condition == Conditions.LESSER || this.condition == Conditions.GREATER)
      {
        if (IsNum(this.RHS))
        {
          RHSnum = Double.Parse(this.RHS.ToString());
        }
        else
        {
          return;
        }

        if (IsNum(this.LHS))
        {
          LHSnum = Double.Parse(this.LHS.ToString());
        }
        else
        {
          return;
        }
      }

      // A true result writes true and raises ConditionTrigger on every evaluation, even if the
      // result was already true. A false result writes false and raises nothing.
      switch (this.condition)
      {
        case Conditions.AND:
          {
            if (LHSbool && RHSbool)
            {
              this.SetValue(true);
              this.OnConditionTrigger(this, new EventArgs());
            }
            else
            {
              this.SetValue(false);
            }

            break;
          }

        case Conditions.OR:
          {
            if ((LHSbool || RHSbool))
            {
              this.SetValue(true);
              this.OnConditionTrigger(this, new EventArgs());
            }
            else
            {
              this.SetValue(false);
            }

            break;
          }

        case Conditions.XOR:
          {
            if ((LHSbool ^ RHSbool))
            {
              this.SetValue(true);
              this.OnConditionTrigger(this, new EventArgs());
            }
            else
            {
              this.SetValue(false);
            }

            break;
          }

        case Conditions.NOTEQUAL:
          {
            if (this.LHS.ToString() != this.RHS.ToString())
            {
              this.SetValue(true);
              this.OnConditionTrigger(this, new EventArgs());
            }
            else
            {
              this.SetValue(false);
            }

            break;
          }

        case Conditions.EQUAL:
          {
            if (this.LHS.ToString() == this.RHS.ToString())
            {
              this.SetValue(true);
              this.OnConditionTrigger(this, new EventArgs());
            }
            else
            {
              this.SetValue(false);
            }

            break;
          }

        case Conditions.GREATER:
          {
            if (LHSnum > RHSnum)
            {
              this.SetValue(true);
              this.OnConditionTrigger(this, new EventArgs());
            }
            else
            {
              this.SetValue(false);
            }

            break;
          }

        case Conditions.LESSER:
          {
            if (LHSnum < RHSnum)
            {
              this.SetValue(true);
              this.OnConditionTrigger(this, new EventArgs());
            }
            else
            {
              this.SetValue(false);
            }

            break;
          }

        default:
          break;
      }
    }

    /// <summary>
    /// Sets the value.
    /// </summary>
    /// <param name="val">if set to <c>true</c> [val].</param>
    private void SetValue(bool val)
    {
      // The result goes to whatever the "Value" binding points at; m_value is not changed here.
      Binding binding = this.DataBindings["Value"];

      if (binding != null)
      {
        if (!binding.IsBinding)
        {
          // A suspended binding is resumed first so the write reaches the source.
          binding.BindingManagerBase.ResumeBinding();
        }

        // Position -1 means there is no current item, so nothing is written.
        if (binding.BindingManagerBase.Position != -1)
        {
          // Dispatch is by simple type name. RAPID data objects and application variables receive
          // "True" or "False", a signal receives 1 or 0, and any other type receives nothing.
          if (binding.BindingManagerBase.Current.GetType().Name.Equals("RapidDataObject", StringComparison.InvariantCulture))
          {
            DataBinding.RapidDataObject objValue = binding.BindingManagerBase.Current as DataBinding.RapidDataObject;
            objValue.Value = val.ToString();
          }
          else if (binding.BindingManagerBase.Current.GetType().Name.Equals("ApplicationVariable", StringComparison.InvariantCulture))
          {
            ApplicationVariable objValue = binding.BindingManagerBase.Current as ApplicationVariable;
            objValue.Value = val.ToString();
          }
          else if (binding.BindingManagerBase.Current.GetType().Name.Equals("SignalObject", StringComparison.InvariantCulture))
          {
            DataBinding.SignalObject objValue = binding.BindingManagerBase.Current as DataBinding.SignalObject;
            if (val)
            {
              objValue.Value = 1;
            }
            else
            {
              objValue.Value = 0;
            }
          }
        }
      }
    }

    #endregion

    /// <summary>
    /// Begins the init.
    /// </summary>
    public void BeginInit()
    {
      // While initializing, the LHS and RHS setters store values but do not evaluate.
      this._initialization = true;
    }

    /// <summary>
    /// Ends the init.
    /// </summary>
    public void EndInit()
    {
      this._initialization = false;
    }

    #region IScreenActivation Members

    /// <summary>
    /// Activated by script.
    /// </summary>
    public void Activate()
    {
      // Evaluates once with the current sides, so the bound Value matches them when the screen is
      // shown.
      this.Execute();
    }

    /// <summary>
    /// Deactivated by script.
    /// </summary>
    public void Deactivate()
    {
    }
    #endregion
  }
}
