namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;

	/// <summary>
  /// ActionTrigger.
	/// </summary>
  public class ActionTrigger : Component, IBindableComponent, INotifyPropertyChanged, ISupportInitialize
	{
    #region private fields
		/// <summary>
		/// Holds the component value.
		/// </summary>
    private object m_value;

    /// <summary>
    /// Holds the component enable/disable state.
    /// </summary>
    private bool m_enabled;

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
		public event EventHandler Trigger;

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Initializes the <see cref="ActionTrigger"/> class.
		/// </summary>
		static ActionTrigger()
		{
			m_dummyControl = null;
			_refCount = 0;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionTrigger"/> class.
		/// </summary>
    public ActionTrigger()
		{
      // Starts as the boxed integer 0. Later values are stored as given, not as strings.
      this.m_value = 0;
      this.m_enabled = true;
			this._initialization = false;
			this.m_context = new BindingContext();
      this.m_bindingCollection = new ControlBindingsCollection(this);

			lock (_refCountObj)
			{
        // One hidden control is shared by all instances for marshalling Trigger, created by the
        // first instance and counted under the lock.
        if (_refCount++ <= 0 && m_dummyControl == null)
				{
					m_dummyControl = new TpsControl();
          // The instanciation of m_dummyControl will not work correctly
          // under these conditions if this line is commented out!!!
          if (Environment.OSVersion.Platform != PlatformID.WinCE)
          {
            // Reading Handle creates the window handle on this thread so InvokeRequired and Invoke
            // can tell which thread owns the control.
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
          // The last disposed instance disposes the shared control.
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
        this.m_enabled = value;
      }
    }

		/// <summary>
		/// Gets/Sets the value.
		/// </summary>
    public object Value
    {
      get
      {
        return this.m_value;
      }

      set
      {
        // Change is judged on the unquoted string form, but the original object is what gets
        // stored.
        string newValue = HelperConverter.ConvertStringFromRAB(value);

        string value_str = HelperConverter.GetStringValue(this.m_value);

        // Only when the stored value is a bool and the new text parses as a bool are both strings
        // lowercased. A stored true prints "True", so an incoming "true" then counts as no change.
        if (this.m_value != null && this.m_value is bool)
        {
          try
          {
            bool.Parse(newValue); // only if the type is a boolean then ignore the case sensitive!
            newValue = newValue.ToLower();
            value_str = value_str.ToLower();
          }
          catch
          {
          }
        }

        // Null or empty input is ignored. If a string is stored over a bool, later values are no
        // longer compared case-insensitively.
        if ((newValue != value_str) && (newValue != string.Empty))
        {
          this.m_value = value;

          if (this.PropertyChanged != null)
          {
            this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Value"));
          }

          // Trigger fires on every accepted change while enabled and outside initialization.
          if (this.Enabled && !this._initialization)
          {
            this.OnTrigger(this, new EventArgs());
          }
        }
      }
    }

		/// <summary>
		/// Raises the <see cref="E:Trigger"/> event.
		/// </summary>
		/// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnTrigger(object sender, EventArgs e)
		{
			if (this.Trigger != null)
			{
				// Raised on the shared control's thread; Invoke blocks the caller until the
				// handlers return.
				if (m_dummyControl.InvokeRequired)
				{
					m_dummyControl.Invoke(new EventHandler(this.OnTrigger), new object[] { sender, e });
					return;
				}

				this.Trigger(sender, e);
			}
		}

		#endregion

		/// <summary>
		/// Begins the init.
		/// </summary>
		public void BeginInit()
		{
			this._initialization = true;
		}

		/// <summary>
		/// Ends the init.
		/// </summary>
		public void EndInit()
		{
			this._initialization = false;
		}
	}
}
