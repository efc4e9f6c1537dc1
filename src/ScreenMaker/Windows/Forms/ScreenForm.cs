using System;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.ProductionScreen;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.ScreenMaker.Base;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers;
using String = System.String;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    /// <summary>
    /// Base class for all generated ScreenMaker Screens.
    /// </summary>
    public class ScreenForm : TpsForm, ITpsViewSetup, ITpsViewActivation
    {
        #region Data members
        /// <summary>
        /// Flag indicating if this is the currently active window.
        /// </summary>
        private bool _activeWnd;
        /// <summary>
        /// Flag indicating if this is the main window.
        /// </summary>
        private bool _mainScreen;
        /// <summary>
        /// Flag indicating if we want to close to main
        /// </summary>
        private bool _closingToMain;
        /// <summary>
        /// Different services provided to the application.
        /// </summary>
        private IScreenServices _services;
        /// <summary>
        /// Different services provided by the request screen.
        /// </summary>
        private ITpsViewLaunchServices _iTpsSite;
        /// <summary>
        /// Collection of binding sources.
        /// </summary>
        private List<BindingSource> _sources;
        /// <summary>
        /// Collection of child controls.
        /// </summary>
        private List<IBindableComponent> _childs;

        /// <summary>
        /// static methodInfo.
        /// </summary>
        private static MethodInfo _initMethod = null;
        /// <summary>
        /// static fieldInfo.
        /// </summary>
        private static FieldInfo _rapidDataField = null;
        /// <summary>
        /// static fieldInfo.
        /// </summary>
        private static FieldInfo _signalDataField = null;

        /// <summary>
        /// Flag indicating if the screen instance is kept after closing.
        /// </summary>
        internal bool _reuseScreenInstance;
        /// <summary>
        /// Collection of the data bindings of the widget child controls.
        /// </summary>
        private List<ControlBindingsCollection> widgetChildControlsBindingCollection;
        /// <summary>
        /// Field names of the widgets, keyed by widget.
        /// </summary>
        private Dictionary<string, string[]> _widgetElements;

        #endregion Data members.


        #region Public Properties and Events

        /// <summary>
        /// Event signalled when the screen gets active.
        /// </summary>
        public event EventHandler ScreenActive;

        #endregion Public Properties and Events


        #region Contructors

        /// <summary>
        /// Creates a new <see cref="ScreenForm"/> instance.
        /// </summary>
        public ScreenForm()
        {
            InitializeComponent();
            _activeWnd = false;
            _mainScreen = false;
            _closingToMain = false;
            _sources = new List<BindingSource>();
            _childs = new List<IBindableComponent>();
            _reuseScreenInstance = false;
            //Workaround for palette resource clash with default form. Set BackColor to White
            this.BackColor = Color.White;
        }

        /// <summary>
        /// Provides access to the Screen Services of the form.
        /// </summary>
        protected IScreenServices ScreenServices
        {
            get { return _services; }
        }

        /// <summary>
        /// This property is used the masking the prodcution screens which makes 
        /// an instance of current screen whether reusable or not
        /// 
        /// By default it is "false"
        /// </summary>
        protected bool ReuseScreenInstance
        {
            get
            {
                return _reuseScreenInstance;
            }
            set
            {
                _reuseScreenInstance = value;
            }
        }

        #endregion Contructors


        #region Member Methods

        /// <summary>
        /// Initialize some member attributes
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ScreenForm
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.BackColor = Color.LightGray;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Initalize Child Control bindings.
        /// </summary>
        private void InitChildControlBindings()
        {
            foreach (IBindableComponent child in _childs)
            {
                //special treatment for list boxes and combo boxes.
                ArrayBindingSource arrayBindingSource = null;
                if (child is DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox)
                {
                    arrayBindingSource = ((DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox)child).DataSource as ArrayBindingSource;
                }
                else if (child is DRAVEVIO.Robotics.Tps.Windows.Forms.ListBox)
                {
                    arrayBindingSource = ((DRAVEVIO.Robotics.Tps.Windows.Forms.ListBox)child).DataSource as ArrayBindingSource;
                }
                // List and combo box array sources are collected so they are disposed with the
                // other sources on uninstall.
                if (arrayBindingSource != null)
                {
                    _sources.Add(arrayBindingSource);
                }
                Type childType = child.GetType().BaseType;
                //Bind widget elements with user defined Unique Name
                if (childType == typeof(WidgetForm))
                {
                    WidgetForm basewidgetForm = (WidgetForm)child;
                    FieldInfo[] widgetFields = basewidgetForm.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    List<string> widgetFieldsInfo = new List<string>();
                    // The dictionary is recreated for every widget child, so it only ever holds
                    // the widget currently being processed; ChangeBindingValues reads it for that
                    // same widget right after.
                    _widgetElements = new Dictionary<string, string[]>();
                    foreach (FieldInfo widgetField in widgetFields)
                    {
                        widgetFieldsInfo.Add(widgetField.Name);
                    }
                    if (!_widgetElements.ContainsKey(child.ToString()))
                    {
                        _widgetElements.Add(child.ToString(),widgetFieldsInfo.ToArray());
                    }
                    List<WidgetInfo> wsInformationCollection = new List<WidgetInfo>();

                    // The mapping file is fetched from the controller once per widget child. An
                    // empty path, for a missing file or any failure, leaves the collection empty,
                    // and the widget keeps its designed bindings.
                    string XmlPath = GetXmlPath();
                    using (WidgetParser parseXml = new WidgetParser())
                    {
                        if (XmlPath != string.Empty)
                        {
                            parseXml.CreateFromFile(XmlPath);
                            wsInformationCollection = parseXml.WidgetInfoCollection;
                        }
                    }
                    
                    //Get Child widget's bindings: 
                    ControlBindingsCollection dataBindings = child.DataBindings;
                    // Reset per widget so ChangeBindings and SingleBindingSources see only this
                    // widget's nested bindings.
                    widgetChildControlsBindingCollection = new List<ControlBindingsCollection>();
                    GetWidgetControlBindings(dataBindings, dataBindings.Control.Controls);
                    //GenericScreens logic: Change Widget bindings based on user input and Intallation Phase.
                    ChangeBindingValues(child, wsInformationCollection);

                    for (int i = 0; i < widgetChildControlsBindingCollection.Count; i++)
                    {
                        SingleBindingSources(widgetChildControlsBindingCollection[i], child);
                    }
                }
                else if (!(childType == typeof(WidgetScreenForm)))
                {
                    // WidgetScreenForm children get no bindings hooked up here; every other
                    // non-widget child has its own DataBindings wired directly.
                    SingleBindingSources(child.DataBindings, child);
                }
            }
        }


        /// <summary>
        /// Copies the widget mapping file from the controller's HOME directory and returns the local directory.
        /// </summary>
        /// <returns></returns>
        private string GetXmlPath()
        {
            using (Controller Ctrl = new Controller())
            {
                string homeDirectory = Ctrl.FileSystem.GetEnvironmentVariableValue("HOME");
                bool xmlExists = false;
                try
                {
                    string remoteFilePath = string.Format("{0}/{1}", homeDirectory, "WidgetMappings.xml");
                    xmlExists = Ctrl.FileSystem.Exists(remoteFilePath);
                    // The remote directory is set before GetFile, which takes names relative to
                    // it; the file is copied under the same name into the local directory that is
                    // returned.
                    Ctrl.FileSystem.RemoteDirectory = homeDirectory;
                    string localDirectory = Ctrl.FileSystem.LocalDirectory;
                    if (xmlExists)
                    {
                        Ctrl.FileSystem.GetFile("WidgetMappings.xml", "WidgetMappings.xml");
                       
                        return localDirectory;
                    }
                        
                }
                catch (Exception)
                {

                }
            }
            return string.Empty;
        }

        /// <summary>
        /// this method modify widget properties using xml info. 
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="wiInfo"></param>
        protected void ChangeBindingValues(IBindableComponent ctrl,List<WidgetInfo> wiInfo)
        {
            for (int i = 0; i < wiInfo.Count; i++)
            {
                // A mapping entry applies only when its WidgetType equals the widget's ToString()
                // text and it carries binding info.
                if (wiInfo[i] != null && ((wiInfo[i].WidgetType == ctrl.ToString()) && 
                    (wiInfo[i].WidgetBindInfoCollection != null)))
                {
                    List<string> fieldNames = new List<string>(_widgetElements[ctrl.ToString()]);
                    ChangeBindings(wiInfo[i], fieldNames, ctrl);
                }
            }
        }

        /// <summary>
        /// this method modify widget properties using xml info. 
        /// </summary>
        /// <param name="wiInfo"></param>
        /// <param name="fieldNames"></param>
        /// <param name="widget">The widget that holds the fields.</param>
        private void ChangeBindings(WidgetInfo wiInfo,List<string> fieldNames, IBindableComponent widget)
        {
            
            foreach (BindingInfo info in wiInfo.WidgetBindInfoCollection)
            {
                // Entries with an empty BindingType are ignored; every other entry is tried
                // against every binding of every nested control, and applies to the named field's.
                if (info.BindingType != String.Empty)
                {
                    for (int i = 0; i < widgetChildControlsBindingCollection.Count; i++)
                    {
                        ControlBindingsCollection dataBindings = widgetChildControlsBindingCollection[i];
                        foreach (Binding bind in dataBindings)
                        {
                            ChangeValues(info, bind,fieldNames, widget);
                        }
                    }
                }
            }
        }

        private static void ChangeValues(BindingInfo info, Binding bind,List<string> fieldNames, IBindableComponent widget)
        {
            String propertyName = info.PropertyName;
            // PropertyName has the form "field.property", for example "label1.Text": a binding
            // matches when it is the binding of the control held in the widget's field label1, its
            // PropertyName is Text and its source is a SingleBindingSource. Anything that does not
            // split into exactly two non-empty parts is ignored.
            String[] nameParts = propertyName.Split(new Char[] { '.' });
            if (nameParts.Length == 2 && nameParts[0] != string.Empty && nameParts[1] != string.Empty)
            {
                foreach (String fieldName in fieldNames)
                {
                    if (fieldName == nameParts[0])
                    {
                        SingleBindingSource source = bind.DataSource as SingleBindingSource;
                        FieldInfo field = widget.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (bind.PropertyName == nameParts[1] && source != null && bind.BindableComponent == field.GetValue(widget))
                        {
                            Update(info, source);
                        }
                    }
                }
            }
        }

        private static void Update(BindingInfo info, SingleBindingSource source)
        {
            // BindingType is compared case-insensitively, and the entry only applies when the
            // bound data object has the matching kind.
            if (info.BindingType.ToUpper() == "RAPID" && source.Data is RapidDataObject)
            {
                RapidDataObject rapidObj = source.Data as RapidDataObject;
                // DataName for RAPID data has the form "task/module/variable"; only exactly three
                // non-empty parts are applied, and each part is assigned only when it differs.
                String[] strValues = info.DataName.Split(new Char[] { '/' });

                if (strValues.Length == 3 && strValues[0] != string.Empty && strValues[1] != string.Empty && strValues[2] != string.Empty)
                {
                    if (rapidObj.TaskName != strValues[0])
                    {
                        rapidObj.TaskName = strValues[0];
                    }
                    if (rapidObj.ModuleName != strValues[1])
                    {
                        rapidObj.ModuleName = strValues[1];
                    }
                    if (rapidObj.VariableName != strValues[2])
                    {
                        rapidObj.VariableName = strValues[2];
                    }
                }
            }
            else if (info.BindingType.ToUpper() == "SIGNAL" && source.Data is SignalObject)
            {
                SignalObject sigObj = source.Data as SignalObject;
                // An empty signal name leaves the signal unchanged.
                if (info.DataName != string.Empty && sigObj.Name.ToString() != info.DataName.ToString())
                {
                    sigObj.Name = info.DataName.ToString();
                }
            }
        }

        /// <summary>
        /// Create Binding Source for a given databindings collection.
        /// </summary>
        /// <param name="dataBindings">The given databindings collection.</param>
        /// <param name="ctrl">The given widget.</param>
        protected void SingleBindingSources(ControlBindingsCollection dataBindings, IBindableComponent ctrl)
        {
            // Each binding of the collection is inspected separately; a binding whose source is
            // none of the handled kinds is skipped.
            BindingSource bs = null;
            //hook up all binding to ths same data source.
            foreach (Binding bind in dataBindings)
            {
                bs = bind.DataSource as SingleBindingSource;
                if (bs == null)
                {
                    //look for application variables
                    ApplicationVariableBindingSource abs = bind.DataSource as ApplicationVariableBindingSource;
                    if (abs != null)
                    {
                        IApplicationVariable appVar = null;

                        //GenericScreens: To support user defined widget application variables.
                        Type baseType = ctrl.GetType().BaseType;
                        // Controls inside a WidgetForm resolve application variables from the
                        // widget's own dictionary, others from the screen services. Both use the
                        // dictionary indexer, so an unknown name throws.
                        if (baseType == typeof(WidgetForm))
                        {
                            WidgetForm widgetForm = (WidgetForm)ctrl;

                            Dictionary<string, IApplicationVariable> widgetAppVariables = widgetForm.WidgetAppVariables;
                            appVar = widgetAppVariables[abs.Name];
                        }
                        else
                        {
                            appVar = _services.ApplicationVariables[abs.Name];
                        }

                        abs.SetVariable(appVar);
                        bs = abs;
                    }
                    else
                    {
                        bs = bind.DataSource as ArrayBindingSource;
                    }
                }
                if (bs != null)
                {
                    DataSourceUpdateMode updateMode = DataSourceUpdateMode.OnPropertyChanged;
                    if (bs.DataSource is RapidDataBindingSource)
                    {
                        // The reflection lookups are cached in static fields and shared by all
                        // screens.
                        if (_initMethod == null)
                        {
                            _initMethod = typeof(RapidDataObject).GetMethod("InitRapidDataObject", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        }
                        try
                        {
                            // The data object is initialized through reflection on the first item;
                            // any failure there is reported as an ArgumentException that names the
                            // variable.
                            _initMethod.Invoke(bs[0], null);
                        }
                        catch (Exception e)
                        {
                            throw new ArgumentException(String.Format("Variable '{0}' was not found in the system", bs.ToString()), e);
                        }
                        if (_rapidDataField == null)
                        {
                            _rapidDataField = typeof(RapidDataObject).GetField("_rapidData", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                        }
                        RapidData data = _rapidDataField.GetValue(bs[0]) as RapidData;
                        // RAPID constants are bound one way only, so the control never writes back
                        // to them.
                        if (data.Type == SymbolTypes.Constant)
                        {
                            updateMode = DataSourceUpdateMode.Never;
                        }
                        RapidDataType rdt = data.DataType;
                        try
                        {
                            // String-typed RAPID data gets a Format handler that converts the
                            // controller's string encoding before the control shows it.
                            if (string.Compare(rdt.Name, "string", true) == 0)
                            {
                                bind.Format += new ConvertEventHandler(bind_Format_String);
                            }
                        }
                        finally
                        {
                            // The data type object is disposed even when the name comparison
                            // throws.
                            if (rdt != null)
                            {
                                rdt.Dispose();
                            }
                        }
                    }
                    else if (bs.DataSource is SignalBindingSource)
                    {
                        if (_signalDataField == null)
                        {
                            _signalDataField = typeof(SignalObject).GetField("_signal", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                        }
                        SignalObject data = bs[0] as SignalObject;
                        // Reading the value first makes a missing signal fail before its type is
                        // checked.
                        double val = data.Value;
                        try
                        {
                            DRAVEVIO.Robotics.Controllers.IOSystemDomain.Signal signal = _signalDataField.GetValue(data) as DRAVEVIO.Robotics.Controllers.IOSystemDomain.Signal;
                            // Input signals are bound one way only; only outputs may be written
                            // from the control.
                            if (signal.Type == DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType.AnalogInput || 
                                signal.Type == DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType.GroupInput ||
                                signal.Type == DRAVEVIO.Robotics.Controllers.IOSystemDomain.SignalType.DigitalInput)
                            {
                                updateMode = DataSourceUpdateMode.Never;
                            }
                        }
                        catch (Exception e)
                        {
                            throw new ArgumentException(String.Format("Signal '{0}' was not found in the system", data.Name.ToString()), e);
                        }
                    }
                    // Order matters: the update mode is set before the source is positioned and
                    // resumed, and the source is added to _sources so uninstall disposes it and
                    // activation resumes and refreshes it.
                    bind.DataSourceUpdateMode = updateMode;
                    bs.MoveFirst();
                    _sources.Add(bs);
                    bs.ResumeBinding();
                }
            }
        }

        /// <summary>
        /// Get widget control elements bindings to get appropriate control structure to modify the properties according.
        /// </summary>
        /// <param name="dataBindings"></param>
        /// <param name="ctrl"></param>
        private void GetWidgetControlBindings(ControlBindingsCollection dataBindings, Control.ControlCollection ctrl)
        {
            if (dataBindings.Control != null && dataBindings.Control.Controls != null && dataBindings.Control.Controls.Count > 0)
            {
                for (int i = 0; i < dataBindings.Control.Controls.Count; i++)
                {
                    Control childControl = dataBindings.Control.Controls[i];
                    ControlBindingsCollection ChildControlBindings = childControl.DataBindings;
                    Control.ControlCollection ChildControls = childControl.Controls;
                    // Each control's own bindings are collected, and a control with children is
                    // searched recursively. A Graph also contributes the bindings of each of its
                    // plots.
                    widgetChildControlsBindingCollection.Add(ChildControlBindings);
                    //GetGraphPlotsBinding
                    if (childControl.GetType() == typeof(Graph))
                    {
                        Graph graphForm = childControl as Graph;
                        if (graphForm.Plots != null)
                        {
                            foreach (PlotData plot in graphForm.Plots)
                            {
                                widgetChildControlsBindingCollection.Add(plot.DataBindings);
                            }
                        }
                    }
                    if (ChildControls.Count > 0)
                    {
                        GetWidgetControlBindings(ChildControlBindings, ChildControls);
                    }
                }
            }
        }
        /// <summary>
        /// Make the bbindings to be a two-way. since rapid strings can contain non unicode
        /// characters we want to modify the incoming string before it is binded.
        /// The format event is raised before the update so there is an opportunity to convert the rab string
        /// to a unicode string.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bind_Format_String(object sender, ConvertEventArgs e)
        {
            if (e.DesiredType == typeof(System.String))
            {
               // Only conversions to string are rewritten; other target types pass through
               // unchanged.
               e.Value = SingleBindingSource.ConvertStringFromRAB(e.Value);
            }
        }

        /// <summary>
        /// Gets the controls inside a widget, wherever they sit in it (SetupScreen moves them onto
        /// a back panel).
        /// </summary>
        /// <param name="widget">The widget.</param>
        private static List<Control> GetWidgetControls(Control widget)
        {
            List<Control> controls = new List<Control>();
            foreach (Control ctrl in widget.Controls)
            {
                controls.Add(ctrl);
                controls.AddRange(GetWidgetControls(ctrl));
            }
            return controls;
        }

        /// <summary>
        /// Registers an bindable object (normally der Control) with the screen.
        /// </summary>
        /// <param name="ctrl">The control that should be registered in the screen.</param>
        private void RegisterChild(IBindableComponent ctrl)
        {
            _childs.Add(ctrl);
        }

        #region internal methodes

        /// <summary>
        /// Scans through all Controls to search for Bindable fields that should be installed.
        /// </summary>
        /// <param name="services">The services that should be passed into the <see cref="Controls"/>.</param>
        private void Install_Int(IScreenServices services)
        {
            try
            {
                _services = services;
               
                List<string> typeHierarchy = new List<string>();
                Type baseForm = this.GetType();
                do
                {
                    typeHierarchy.Add(baseForm.ToString());
                    baseForm = baseForm.BaseType;
                } while (baseForm!=typeof(ScreenForm));
                FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (FieldInfo field in fields)
                {
                    // Only fields declared in the derived screen classes whose type can hold an
                    // IBindableComponent are registered; null fields are skipped.
                    if (typeHierarchy.Contains(field.DeclaringType.ToString()) && typeof(IBindableComponent).IsAssignableFrom(field.FieldType))
                    {
                        IBindableComponent child = field.GetValue(this) as IBindableComponent;
                        if (child != null)
                        {
                            RegisterChild(child);
                        }
                    }
                }

                //Install widgets
                foreach (IBindableComponent child in _childs)
                {
                    // Widget installs run before OnInstall and before bindings are built, so
                    // widget application variables exist when SingleBindingSources looks them up.
                    Type baseType = child.GetType().BaseType;
                    if (baseType == typeof(WidgetForm))
                    {
                        WidgetForm baseWidgetForm = (WidgetForm)child;
                        baseWidgetForm.Install(null, null);
                    }
                }
                //Screen's Install.
                OnInstall(services);
                // Bindings are built after OnInstall, so anything OnInstall sets up on the
                // children is in place before sources are resumed.
                InitChildControlBindings();
                MethodInfo createControlMethod = null;
                //OnInstalled calls CreateControl for WP. We want all installs/activations to be done before we call that,
                //for performance reasons.
                if (System.Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                    createControlMethod = this.GetType().GetMethod("CreateControl");
                }
                //widget's install and screen's all childs install.
                foreach (IBindableComponent child in _childs)
                {
                    Type baseType = child.GetType().BaseType;
                    // For a WidgetForm the widget's inner controls are installed, not the widget
                    // itself, which was already installed before OnInstall.
                    if (baseType == typeof(WidgetForm))
                    {
                        List<Control> controls = GetWidgetControls(child.DataBindings.Control);
                        foreach (Control ctrl in controls)
                        {
                            IScreenSetup iss = ctrl as IScreenSetup;
                            if (iss != null)
                            {
                                try
                                {
                                    iss.Install(services);
                                }
                                catch (Exception w)
                                {
                                    // A failing child install is shown and skipped, so the
                                    // remaining children are still installed.
                                    MessageBox.Show(w.ToString(), String.Format("Install of {0} - {1}", ctrl.ToString(), ctrl.ToString()));
                                }
                            }
                        }
                    }
                    else
                    {
                        IScreenSetup iss2 = child as IScreenSetup;
                        if (iss2 != null)
                        {
                            try
                            {
                                iss2.Install(services);
                            }
                            catch (Exception exc)
                            {
                                MessageBox.Show(exc.ToString(), String.Format("Install of {0} - {1}", child.ToString(), child.ToString()));
                            }
                        }
                    }
                    // CreateControl runs per child inside the same loop, directly after that
                    // child's own Install.
                    if (createControlMethod != null)
                    {
                        Control control = child as Control;
                        //moved here for the purpose of WP only, InvokeRequired for Base form (screenForm) needs its parent's Handle to be created first.
                        // This is the downside of virtualization pattern for the assembly. In Desktop, OnInstall of parent calls DoCreateControl for children first and then itself.
                        // But in WP, its not possible, so binding of parent screen's data sources were going into exception.
                        if (control != null)
                        {
                            createControlMethod.Invoke(control, null);
                        }
                    }
                }

                // The screen is marked active only when the whole install succeeded; Activate_Int
                // and DeActivate_Int do nothing to this screen's own sources while the flag is
                // false.
                _activeWnd = true;
            }
            catch (Exception e)
            {
                // The error is shown on the pendant and then rethrown, so the caller still sees
                // the failure.
                GTPUMessageBox.Show(this, null, e.ToString(), String.Format("Installing of {0}", this.Text), MessageBoxIcon.Hand, MessageBoxButtons.OK);
                throw e;
            }
        }

        /// <summary>
        /// calls all <see cref="IScreenSetup.Uninstall()"/> methods of all
        /// children.
        /// </summary>
        private void UnInstall_Int()
        {
            //widget's uninstall and screen's all childs uninstall.
            foreach (IBindableComponent child in _childs)
            {
                Type baseType = child.GetType().BaseType;
                if (baseType == typeof(WidgetForm))
                {
                    List<Control> controls = GetWidgetControls(child.DataBindings.Control);
                    foreach (Control ctrl in controls)
                    {
                        IScreenSetup iss = ctrl as IScreenSetup;
                        if (iss != null)
                        {
                            try
                            {
                                iss.Uninstall();
                            }
                            catch (Exception w)
                            {
                                MessageBox.Show(w.ToString(), String.Format("Uninstall of {0} - {1}", ctrl.ToString(), ctrl.ToString()));
                            }
                        }
                    }
                    continue;
                }
                IScreenSetup iss2 = child as IScreenSetup;
                if (iss2 != null)
                {
                    try
                    {
                        iss2.Uninstall();
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(exc.ToString(), String.Format("Uninstall of {0} - {1}", child.ToString(), child.ToString()));
                    }
                }
            }

            foreach (IBindableComponent child in this.Controls)
            {
                // Embedded ScreenForm controls that are not registered children are uninstalled
                // recursively.
                if ((child is ScreenForm) && !_childs.Contains(child))
                {
                    ((ScreenForm)child).UnInstall_Int();
                }
            }
            //When we close screen (dispose), we need to dispose all binding sources too.
            foreach (BindingSource source in _sources)
            {
                source.Dispose();
            }
            _sources.Clear();
            _childs.Clear();
            _activeWnd = false;
            OnUninstall();
        }

        /// <summary>
        /// calls all <see cref="IScreenActivation.Activate()"/> methods of all
        /// children.
        /// </summary>
        private void Activate_Int()
        {
            // A screen that is not active, for example one with another screen shown above it,
            // passes activation on to embedded ScreenForm controls instead.
            if (_activeWnd)
            {
                try
                {
                    // Sources are resumed and refreshed before OnActivate and child activation, so
                    // handlers see current controller values.
                    foreach (BindingSource source in _sources)
                    {
                        ISuspendable suspend = source as ISuspendable;
                        if (suspend != null)
                        {
                            suspend.ResumeBinding();
                        }
                        source.ResetCurrentItem();
                    }
                    OnActivate();
                    //widget's activate and screen's all childs activate.
                    foreach (IBindableComponent child in _childs)
                    {
                        Type baseType = child.GetType().BaseType;
                        if (baseType == typeof(WidgetForm))
                        {
                            List<Control> controls = GetWidgetControls(child.DataBindings.Control);
                            foreach (Control ctrl in controls)
                            {
                                IScreenActivation isa = ctrl as IScreenActivation;
                                if (isa != null)
                                {
                                    isa.Activate();
                                }
                            }
                            continue;
                        }
                        IScreenActivation isa2 = child as IScreenActivation;
                        if (isa2 != null)
                        {
                            isa2.Activate();
                        }
                    }
                }
                catch (Exception e)
                {
                    GTPUMessageBox.Show(this, null, e.ToString(), String.Format("Activating of {0}", this.Text), MessageBoxIcon.Hand, MessageBoxButtons.OK);
                    throw e;
                }
            }
            else
            {
                foreach (Control child in Controls)
                {
                    if (child is ScreenForm)
                    {
                        ((ScreenForm)child).Activate_Int();
                    }
                }
            }
        }

        /// <summary>
        /// calls all <see cref="IScreenActivation.Deactivate()"/> methods of all
        /// children.
        /// </summary>
        private void DeActivate_Int()
        {
            if (_activeWnd)
            {
                try
                {
                    // Deactivation runs in reverse order of activation: children first, then
                    // OnDeactivate, then source suspension.
                    foreach (IBindableComponent child in _childs)
                    {
                        Type baseType = child.GetType().BaseType;
                        if (baseType == typeof(WidgetForm))
                        {
                            List<Control> controls = GetWidgetControls(child.DataBindings.Control);
                            foreach (Control ctrl in controls)
                            {
                                IScreenActivation isa = ctrl as IScreenActivation;
                                if (isa != null)
                                {
                                    isa.Deactivate();
                                }
                            }
                            continue;
                        }
                        IScreenActivation isa2 = child as IScreenActivation;
                        if (isa2 != null)
                        {
                            isa2.Deactivate();
                        }
                    }

                    OnDeactivate();
                    foreach (BindingSource source in _sources)
                    {
                        ISuspendable suspend = source as ISuspendable;
                        if (suspend != null)
                        {
                            suspend.SuspendBinding();
                        }
                    }
                }
                catch (Exception e)
                {
                    GTPUMessageBox.Show(this, null, e.ToString(), String.Format("Deactivating of {0}", this.Text), MessageBoxIcon.Hand, MessageBoxButtons.OK);
                    throw e;
                }
            }
            else
            {
                foreach (Control child in Controls)
                {
                    if (child is ScreenForm)
                    {
                        ((ScreenForm)child).DeActivate_Int();
                    }
                }
            }
        }

        /// <summary>
        /// Event handler of <see cref="ScreenForm"/> class. Handles the user-triggered
        /// closing of a form.
        /// </summary>        
        /// <param name="sender">The form being closed, as object.</param>
        /// <param name="e">Whether the form is being closed using a FormClose event.</param>
        internal void Screen_Closed(object sender, EventArgs e)
        {
            // This handler runs on the parent screen when a screen it opened has closed. It is
            // unsubscribed first so it runs once per opening.
            ScreenForm newScreen = sender as ScreenForm;
            if (newScreen != null)
            {
                newScreen.Closed -= Screen_Closed;
            }

            bool callTopMainCleanup = false;
            // When the closed screen was closing to main, the flag is copied to this screen so
            // that its own parent continues the chain; the main screen stops the chain.
            if (newScreen != null &&  newScreen._closingToMain)
            {
                _closingToMain = true;
                callTopMainCleanup = !_mainScreen;
            }
            if (!callTopMainCleanup)
            {
                // Otherwise this screen becomes active again and refreshes its bindings.
                _activeWnd = true;
                Activate_Int();
            }
            if (newScreen != null)
            {
                // Its close is handled here, so a reused instance closes alone the next time.
                newScreen._closingToMain = false;
                //it might not be active if screen is closed but activate_int  not yet called.
                newScreen.Deactivate();
                // A closed screen is uninstalled and disposed unless it is marked for reuse;
                // reused instances keep their installed state.
                if (!newScreen._reuseScreenInstance)
                {
                    newScreen.UnInstall_Int();
                    newScreen.Dispose();
                }
            }

            if (callTopMainCleanup)
            {
                // A non-main screen in a close-to-main chain closes itself, which fires this
                // handler on its own parent.
                CloseMe();
            }
        }
        
        /// <summary>
        /// Opens the screen form of the supplied type non-modally and passes all services to it.
        /// </summary>
        /// <param name="child"></param>
        [Obsolete("Open the Events Panel and select the screen to open again", true)]
        protected void ShowScreen(ScreenForm child)
        {
        }

        /// <summary>
        /// Opens the screen form of the supplied type non-modally and passes all services to it.
        /// </summary>
        /// <param name="newScreenType"></param>
        protected void ShowScreen(Type newScreenType)
        {
            Cursor current = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                bool newCreated;
                // CreateScreen reports through newCreated whether a new instance was made; a
                // reused instance is not installed again, only activated.
                TpsForm nextScreen = ((ScreenServices)_services).CreateScreen(newScreenType, out newCreated);
                //fix for custom security screens.
                this.Deactivate();

                ScreenForm newScreen = nextScreen as ScreenForm;
                if (newScreen != null)
                {
                    if (newCreated)
                    {
                        newScreen.Install_Int(_services);
                    }
                    newScreen.Activate_Int();
                }
                // Marked inactive after Deactivate so the suspension above applies to this
                // screen's own sources.
                _activeWnd = false;
                nextScreen.Closed += Screen_Closed;
                nextScreen.ShowMe(this);
            }
            finally
            {
                Cursor.Current = current;
            }
        }

        /// <summary>
        /// Launches the Flexpendant standard views from the Reusable screen
        /// </summary>
        /// <param name="newScreenType"></param>
        protected void ShowFpScreen(string newScreenType)
        {
            Cursor current = Cursor.Current;
            object sender = null;

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // Without a launch site nothing is opened; names other than the listed ones are
                // ignored.
                if (((ScreenServices)_services).ITpsSite != null)
                {
                    _iTpsSite = ((ScreenServices)_services).ITpsSite;

                    switch (newScreenType)
                    {
                        case "BackUpRestore":
                            _iTpsSite.LaunchView(FpStandardView.BackupRestore, null, true, out sender);
                            break;

                        case "Jogging":
                            _iTpsSite.LaunchView(FpStandardView.Jogging, null, true, out sender);
                            break;

                        case "LogOff":
                            _iTpsSite.LaunchView(FpStandardView.LogOff, null, true, out sender);
                            break;

                        case "RapidData":
                            _iTpsSite.LaunchView(FpStandardView.RapidData, null, true, out sender);
                            break;

                        case "RapidEditor":
                            _iTpsSite.LaunchView(FpStandardView.RapidEditor, null, true, out sender);
                            break;   
                    }
                }

            }
            finally
            {
                Cursor.Current = current;
            }
        }

        /// <summary>
        /// Close to main screen
        /// </summary>
        public void CloseToMain()
        {
            // Calling this on the main screen does nothing.
            if (!_mainScreen)
            {
                _closingToMain = true;
                CloseMe();
            }
        }

        /// <summary>
        /// Ask nicely to close this screen. If we have sent a requestclose and we have processed it we can close.
        /// </summary>
        public void CloseMe()
        {
            base.CloseMe();
        }

        #endregion internal methodes


        #region abstract methodes

        /// <summary>
        /// Installs the <paramref name="services"/> to this screen and its children.
        /// </summary>
        /// <param name="services">The services that should be installed.</param>
        protected virtual void OnInstall(IScreenServices services)
        {
        }

        /// <summary>
        /// Uninstalls this <see cref="ScreenForm"/>.
        /// </summary>
        protected virtual void OnUninstall()
        {
        }


        /// <summary>
        /// Activates this <see cref="ScreenForm"/> and all its children.
        /// </summary>
        protected virtual void OnActivate()
        {
            if (ScreenActive != null)
            {
                ScreenActive(this, null);
            }
        }

        /// <summary>
        /// Deactivates this <see cref="ScreenForm"/> and all its children.
        /// </summary>
        protected virtual void OnDeactivate()
        {
        }

        #endregion abstract methodes


        #endregion Member Methods


        #region ITpsViewSetup and ITPSViewActivation Members

        /// <summary>
        /// Participates in initializing a Tps view once it has been loaded into memory by the WinCE Tps Host.
        /// </summary>
        /// <param name="sender">Contains an <see cref="ITpsViewLaunchServices"/> reference object to the WinCE Tps Host.</param>
        /// <param name="data"><see cref="TpsViewSetupEventArgs"/>. <seealso cref="TpsViewSetupEventArgs.Data"/> is unused and is therefore optional.</param>
        public bool Install(object sender, object data)
        {
            //Create screen services
            ScreenServices services = new ScreenServices(this);
            // The host calls this entry point only for the first screen, so it is the main screen
            // and creates the services shared by all screens opened from it.
            _mainScreen = true;
            _iTpsSite = sender as ITpsViewLaunchServices;
            services.ITpsSite = _iTpsSite;
            Install_Int(services);
            // OnLoad is raised explicitly once installation has finished.
            OnLoad(EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Participates in unintializing a Tps view that is about to be unloaded from memory by the WinCE Tps Host.
        /// </summary>
        public void Uninstall()
        {
            //Call uninstall.
            UnInstall_Int();
            // Services are disposed only after all children are uninstalled, since they may use
            // them during uninstall.
            IDisposable serviceDisp = _services as IDisposable;
            if (serviceDisp != null)
            {
                serviceDisp.Dispose();
            }
        }

        /// <summary>
        /// Carries out end-to-end activation upon user navigation.
        /// </summary>
        public void Activate()
        {
            Activate_Int();
        }

        /// <summary>
        /// Participates in deactivating a Tps view only upon user navigation away from the current TpsView.
        /// </summary>
        public void Deactivate()
        {
            DeActivate_Int();
        }

        #endregion

    }
}
