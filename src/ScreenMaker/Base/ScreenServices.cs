/*
 * Shares one set of controller objects (controller, RAPID, I/O system, tasks, motion system and
 * mechanical units) among all service instances created from the same calling assembly. They are
 * kept in static dictionaries keyed by that assembly's name. Each getter creates its object on
 * first use under one static lock and caches it for later callers with the same key. A static
 * counter tracks live instances, and the Dispose call that brings it to zero disposes and removes
 * the cached objects for its key. Each instance also keeps its own application variables and its
 * own cache of reusable screen forms.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Module = DRAVEVIO.Robotics.Controllers.RapidDomain.Module;

namespace DRAVEVIO.Robotics.ScreenMaker.Base
{
    #region ScreenServices

    class ScreenServices : IScreenServices, IDisposable
    {
        /// <summary>
        /// Guards the counter and every static dictionary; the constructor, the getters and Dispose
        /// all take it.
        /// </summary>
        private static object _lockObj = new object();
        /// <summary>
        /// Counts live instances across every application key, not per key; the constructor raises
        /// it and Dispose lowers it.
        /// </summary>
        private static int _screensCount = 0;

        private TpsControl _parent;
        /// <summary>
        /// Static, so a value set through any instance is seen by every instance of every
        /// application.
        /// </summary>
        private static ITpsViewLaunchServices _iTpsSite;
        /// <summary>
        /// Each dictionary maps a calling assembly's name to its shared object, or to null until a
        /// getter creates it.
        /// </summary>
        private static Dictionary<string, Controller> _controllers = new Dictionary<string, Controller>();
        private static Dictionary<string, Rapid> _rapids = new Dictionary<string, Rapid>();
        private static Dictionary<string, IOSystem> _ioSystems = new Dictionary<string, IOSystem>();
        private static Dictionary<string, Task[]> _tasks = new Dictionary<string, Task[]>();
        private static Dictionary<string, MotionSystem> _motions = new Dictionary<string, MotionSystem>();
        private static Dictionary<string, MechanicalUnit[]> _mechUnits = new Dictionary<string, MechanicalUnit[]>();

        /// <summary>
        /// Name of the assembly that called the constructor; it selects this instance's entries in
        /// the static dictionaries.
        /// </summary>
        private string _appID;
        private Dictionary<string, IApplicationVariable> _appVariables;

        /// <summary>
        /// Screens kept for reuse, at most one per form type; CreateScreen fills it and Dispose
        /// disposes its contents.
        /// </summary>
        private Dictionary<Type, ScreenForm> _persScreens;


        #region Constructors

        public ScreenServices(TpsControl parent)
        {
            _parent = parent;

            // Because the key is the caller's assembly name, instances created from the same
            // assembly share one controller and its derived objects.
            _appID = Assembly.GetCallingAssembly().GetName().Name;
            _appVariables = new Dictionary<string, IApplicationVariable>();
            _persScreens = new Dictionary<Type, ScreenForm>();
            lock (_lockObj)
            {
                // Raised before the key check, so every instance counts once, which matches the
                // single decrement in Dispose.
                _screensCount++;

                // Only the first instance of an application adds the null placeholders, since Add
                // throws on a duplicate key. The getters index _appID directly and depend on these
                // entries existing.
                if (!_controllers.ContainsKey(_appID))
                {
                    _controllers.Add(_appID, null);
                    _rapids.Add(_appID, null);
                    _ioSystems.Add(_appID, null);
                    _tasks.Add(_appID, null);
                    _motions.Add(_appID, null);
                    _mechUnits.Add(_appID, null);
                }
            }
        }


        #endregion

        #region Properties

        public Controller Controller
        {
            get
            {
                lock (_lockObj)
                {
                    // This getter refuses to create a controller once the counter has dropped to
                    // zero, that is, after the last Dispose.
                    if (_screensCount == 0)
                    {
                        throw new ObjectDisposedException("ScreenServices");
                    }
                    if (_controllers[_appID] == null)
                    {
                        // Created lazily and kept for every instance with the same key.
                        _controllers[_appID] = new Controller();
                    }
                }
                return _controllers[_appID];
            }
        }
        public ITpsViewLaunchServices ITpsSite
        {
            get { return _iTpsSite; }
            set { _iTpsSite = value; }
        }

        public IOSystem IOSystem
        {
            get
            {
                IOSystem ioSystem;
                lock (_lockObj)
                {
                    if (_ioSystems[_appID] == null)
                    {
                        // Calls the Controller getter while this lock is held; C# locks are
                        // re-entrant on the same thread, so the nested lock inside Controller does
                        // not block.
                        _ioSystems[_appID] = Controller.IOSystem;
                    }
                    ioSystem = _ioSystems[_appID];
                }

                return ioSystem;
            }
        }
        public Rapid Rapid
        {
            get
            {
                Rapid rapid;
                lock (_lockObj)
                {
                    if (_rapids[_appID] == null)
                    {
                        _rapids[_appID] = Controller.Rapid;
                    }
                    rapid = _rapids[_appID];
                }

                return rapid;
            }
        }
        public Task[] Tasks
        {
            get
            {
                Task[] tasks;
                lock (_lockObj)
                {
                    if (_tasks[_appID] == null)
                    {
                        // The Rapid getter is itself lazy, so the first Tasks call can create the
                        // controller, the RAPID object and the task array in turn.
                        _tasks[_appID] = Rapid.GetTasks();
                    }
                    tasks = _tasks[_appID];
                }


                return tasks;
            }
        }
        public MotionSystem MotionSystem
        {
            get
            {
                MotionSystem motionSystem;
                lock (_lockObj)
                {
                    if (_motions[_appID] == null)
                    {
                        _motions[_appID] = Controller.MotionSystem;
                    }

                    motionSystem = _motions[_appID];
                }


                return motionSystem;
            }
        }
        public MechanicalUnit[] MechUnits
        {
            get
            {
                MechanicalUnit[] mechUnits;
                lock (_lockObj)
                {
                    if (_mechUnits[_appID] == null)
                    {
                        // Each unit is subscribed to DataChanged once, when the array is first
                        // built, and the array is then cached for the key.
                        List<MechanicalUnit> mechUnitsList = new List<MechanicalUnit>();
                        foreach (MechanicalUnit mechUnit in MotionSystem.GetMechanicalUnits())
                        {
                            mechUnit.DataChanged += new MechanicalUnitDataEventHandler(MechUnit_DataChanged);
                            mechUnitsList.Add(mechUnit);
                        }
                        _mechUnits[_appID] = mechUnitsList.ToArray();
                    }

                    mechUnits = _mechUnits[_appID];
                }


                return mechUnits;
            }
        }

        void MechUnit_DataChanged(object sender, MechanicalUnitDataEventArgs e)
        {
        }
        #endregion

        #region IScreenServices Members
        /// <summary>
        /// Returns the TpsControl passed to the constructor.
        /// </summary>
        public Control RealParent { get { return _parent; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Does a linear, case-sensitive search over the cached task array, loading it if needed.
        /// When throwOnError is false, a missing task gives null.
        /// </summary>
        public Task GetTask(string taskName, bool throwOnError)
        {
            foreach (Task task in Tasks)
            {
                if (task.Name == taskName)
                {
                    return task;
                }
            }
            if (throwOnError)
            {
                throw new System.ArgumentException(string.Format("Task '{0}' was not found in the system", taskName));
            }
            return null;
        }

        /// <summary>
        /// A null result and any exception from task.GetModule both end in the same
        /// ArgumentException when throwOnError is set; otherwise the method returns null.
        /// </summary>
        public Module GetModule(Task task, string moduleName, bool throwOnError)
        {
            Module module = null;
            try
            {
                module = task.GetModule(moduleName);
                if (module == null)
                {
                    // Routes a null module through the catch below, so both failure kinds are
                    // handled in one place.
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                if (throwOnError)
                {
                    throw new System.ArgumentException(string.Format("Module '{0}' was not found in the system.", moduleName));
                }
            }
            return module;
        }

        /// <summary>
        /// Returns the cached screen for the type with requiredInitialize false, or creates a new
        /// one with it true. Example: the first call for a reusable ScreenForm type creates and
        /// caches the form; the second call returns the same object and asks for no initialization.
        /// </summary>
        public TpsForm CreateScreen(Type screenType, out bool requiredInitialize)
        {
            TpsForm form = null;
            requiredInitialize = true;

            if (_persScreens.ContainsKey(screenType) == true)
            {
                form = _persScreens[screenType];
                requiredInitialize = false;
            }
            else
            {
                // changed from static cast to dynamic to avoid CAS problems
                object obj = Activator.CreateInstance(screenType);
                form = obj as TpsForm;
                if (form == null)
                {
                    // Disposes an instance of the wrong type before throwing, so it is not left
                    // undisposed.
                    IDisposable disposable = obj as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                    throw new System.ArgumentException("New screen must inherit from TpsForm", screenType.FullName);
                }

                ScreenForm productionScreenForm = form as ScreenForm;
                // Only ScreenForm instances flagged with _reuseScreenInstance are cached; other
                // forms are handed out and never kept here.
                if (productionScreenForm != null && productionScreenForm._reuseScreenInstance == true)
                {
                    _persScreens.Add(screenType, productionScreenForm);
                }
            }

            return form;
        }

        #endregion
        public Dictionary<string, IApplicationVariable> ApplicationVariables
        {
            get { return _appVariables; }
        }
        #region IDisposable Members

        /// <summary>
        /// Every call decrements the counter, but only the call that brings it to zero disposes the
        /// shared objects for this key and removes their entries. The order is tasks, RAPID,
        /// mechanical units, motion system, I/O system, then controller.
        /// </summary>
        public void Dispose()
        {
            lock (_lockObj)
            {
                _screensCount--;
                if (_screensCount == 0)
                {
                    // A null entry was never requested, so it has nothing to dispose.
                    if (_tasks[_appID] != null)
                    {
                        foreach (Task task in _tasks[_appID])
                        {
                            task.Dispose();
                        }
                    }
                    _tasks.Remove(_appID);

                    if (_rapids[_appID] != null)
                    {
                        _rapids[_appID].Dispose();
                    }
                    _rapids.Remove(_appID);
                    if (_mechUnits[_appID] != null)
                    {
                        foreach (MechanicalUnit unit in _mechUnits[_appID])
                        {
                            unit.DataChanged -= new MechanicalUnitDataEventHandler(MechUnit_DataChanged);
                            unit.Dispose();
                        }
                    }
                    _mechUnits.Remove(_appID);

                    if (_motions[_appID] != null)
                    {
                        _motions[_appID].Dispose();
                    }
                    _motions.Remove(_appID);
                    if (_ioSystems[_appID] != null)
                    {
                        _ioSystems[_appID].Dispose();
                    }
                    _ioSystems.Remove(_appID);

                    if (_controllers[_appID] != null)
                    {
                        _controllers[_appID].Dispose();
                    }
                    // Once the entries are removed, a later constructor for the same key adds
                    // fresh null placeholders.
                    _controllers.Remove(_appID);
                }
            }
            // moved from earlier lock - to avoid deadlock scenario
            foreach (ScreenForm form in _persScreens.Values)
            {
                // Cached screens belong to this instance, so they are disposed on every Dispose
                // call, not only the last one.
                form.Dispose();
            }
            _persScreens.Clear();
        }

        #endregion

    }
    #endregion

    #region FilterAttribute

    /// <summary>
    /// Stores the given strings unchanged; with no arguments the params array is empty, not null.
    /// </summary>
    internal class FilterAttribute : Attribute
    {
        private string[] _filters;

        public FilterAttribute(params string[] filters)
        {
            _filters = filters;
        }

        public string[] Filters
        {
            get { return _filters; }
        }
    }

    #endregion
}
