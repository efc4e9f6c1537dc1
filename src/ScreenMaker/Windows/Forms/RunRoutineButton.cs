/*
 * A button that, after a chain of checks and confirmation dialogs, makes a RAPID task run a named
 * routine. It writes the name into a shared RAPID string variable and calls a fixed launcher
 * routine. OnClick checks the execution state and operating mode, then MotorsOn_Ack, RobotMove_Ack
 * and Robot_Acknowledge step through the motors-on, may-move and already-running prompts. After
 * that, StartRunningEvents raises BeforeRunRoutine and calls RunRoutine. During the call, a
 * ValueChanged handler on the variable reacts when the name stops matching. The variable handle is
 * cached statically and reference-counted across all instances, and clicks do nothing until
 * Install supplies screen services.
 */
namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    #region <using>

    using System;
    using System.ComponentModel;

    using DRAVEVIO.Robotics.ScreenMaker.Base;
    using DRAVEVIO.Robotics.Controllers.RapidDomain;
    using DRAVEVIO.Robotics.Controllers;

    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.Tps.Resources;


    using Binding = System.Windows.Forms.Binding;
    using ControlUpdateMode = System.Windows.Forms.ControlUpdateMode;
    using DataSourceUpdateMode = System.Windows.Forms.DataSourceUpdateMode;
    using DialogResult = System.Windows.Forms.DialogResult;
    using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
    using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
    using RapidString = DRAVEVIO.Robotics.Controllers.RapidDomain.String;

    #endregion </using>

    /// <summary>
    /// Button that runs a parameterless Rapid routine.
    /// </summary>
    /// <remarks>
    ///   IMPORTANT: In order for this to work the routine that needs to be called should be in the present module
    /// </remarks>
    public class RunRoutineButton
      : Button,
        IScreenSetup
    {
        /// <summary>
        /// Passed to CallRoutine, and compared with the program pointer's routine to tell a normal
        /// finish from an interruption.
        /// </summary>
        const string SCREENMAKER_LAUNCH = "ScmCallRoutine";

        #region <members>
        RoutineDataObject _routineToCall;
        ScreenServices _services;

        /// <summary>
        /// One handle to the RAPID name variable is shared by all buttons; _refCount counts the
        /// buttons holding it, and _cacheLock guards both.
        /// </summary>
        static RapidData _routineNameVarCache;
        static int _refCount;
        static readonly object _cacheLock = new object();
        /// <summary>
        /// This button's reference to the shared handle; non-null means this button has counted
        /// itself in _refCount.
        /// </summary>
        RapidData _routineNameVar;

        /// <summary>
        /// True from launch until the name change is handled, the launch fails, or the button is
        /// uninstalled or disposed; while true, the ValueChanged listener is attached.
        /// </summary>
        bool _running;
        bool _allowInAuto;
        /// <summary>
        /// Set once the user ticks the check box on the may-move prompt, after which this button
        /// skips that prompt.
        /// </summary>
        bool _checkBoxChecked;
        TpsResourceManager _tpsRM;
        #endregion </members>

        #region <events>
        public event CancelEventHandler BeforeRunRoutine;
        public event EventHandler AfterRunRoutine;
        #endregion </events>

        static RunRoutineButton()
        {
            _routineNameVarCache = null;
            _refCount = 0;
        }

        #region <constructor>
        public RunRoutineButton()
            : base()
        {
            _tpsRM = new TpsResourceManager();
        }
        #endregion </constructor>

        #region <properties>

        public RoutineDataObject RoutineToCall
        {
            get { return _routineToCall; }
            set { _routineToCall = value; }
        }

        /// <summary>
        /// Fetches the handle lazily from the task named in RoutineToCall, so Install and
        /// RoutineToCall must be set before the first read.
        /// </summary>
        RapidData RoutineNameVariable
        {
            get
            {
                if (_routineNameVar == null)
                {
                    // The shared lock keeps two buttons from fetching or counting the handle at once.
                    lock (_cacheLock)
                    {
                        if (_routineNameVarCache == null)
                        {
                            Task task = _services.GetTask(_routineToCall.TaskName, true);
                            try
                            {
                                _routineNameVarCache = task.GetRapidData("ScreenMaker", "routineNameToCall");
                            }
                            catch (Exception ex)
                            {
                                // A lookup failure is rethrown as ArgumentException, with the
                                // original kept as the inner exception.
                                throw new ArgumentException("Internal ScreenMaker rapid data 'routineCall' was not found in the system.", ex);
                            }
                        }

                        _routineNameVar = _routineNameVarCache;
                        // Counted only on this button's first read, since later reads return
                        // _routineNameVar without entering the lock; Dispose undoes the count.
                        _refCount++;
                    }
                }

                return _routineNameVar;
            }
        }


        public bool AllowInAuto
        {
            get { return _allowInAuto; }
            set { _allowInAuto = value; }
        }

        public bool Running
        {
            get { return _running; }
        }

        #endregion </properties>

        #region <event handlers>

        // Confirmation callback function that starts the routine
        void StartRunningEvents(object sender, MessageBoxEventArgs e)
        {
            if (e.DialogResult == DialogResult.Yes)
            {
                // A previous launch still flagged as running is detached first, so its handler
                // does not react to the new name.
                if (_running)
                {
                    _running = false;
                    _routineNameVar.ValueChanged -= new DataValueChangedEventHandler(RoutineNameVar_ValueChanged);
                }

                CancelEventArgs cArgs = new CancelEventArgs();
                this.OnBeforeRunRoutine(cArgs);

                // A BeforeRunRoutine subscriber can set Cancel to stop the launch.
                if (cArgs.Cancel == false)
                {
                    try
                    {
                        RunRoutine(true);
                    }
                    catch (Exception ex)
                    {
                        // Errors from RunRoutine are shown to the user instead of propagating out
                        // of the dialog callback.
                        GTPUMessageBox.Show(_services.RealParent, null, ex.ToString());
                    }
                }
            }
        }

        void RunRoutine(bool notifyAfterCall)
        {
            var task = _services.GetTask(_routineToCall.TaskName, true);
            // Any routine call already active in the task is cancelled before the name variable is
            // overwritten.
            task.CancelRoutine();

            // The module handle is disposed when the block ends, including when an exception
            // leaves it.
            using (var module = _services.GetModule(task, _routineToCall.ModuleName, true))
            { 

                RapidString routineNameToCall = new RapidString(_routineToCall.RoutineName);
                RoutineNameVariable.Value = routineNameToCall;
                // Reading the value back confirms that the write took effect; if the text differs,
                // nothing is launched.
                if (RoutineNameVariable.Value.ToString() != routineNameToCall.ToString())
                    throw new InvalidOperationException(string.Format("Not possible to launch method '{0}'", _routineToCall.RoutineName));

                try
                {

                    // The flag and the listener are set before CallRoutine so that a name change
                    // during the call is seen; with notifyAfterCall false, no listener is
                    // attached.
                    _running = true;
                    if (notifyAfterCall)
                        _routineNameVar.ValueChanged += new DataValueChangedEventHandler(RoutineNameVar_ValueChanged);

                    // Starts the fixed launcher routine; the target routine is passed only through
                    // the variable written above.
                    task.CallRoutine(SCREENMAKER_LAUNCH);
                }
                catch (DRAVEVIO.Robotics.GeneralException ex)
                {
                    // This HResult gets a localized message; the call never started, so the
                    // listener and running flag are undone.
                    if (ex.HResult == 299014)
                    {
                        _routineNameVar.ValueChanged -= new DataValueChangedEventHandler(RoutineNameVar_ValueChanged);
                        _running = false;
                        // Shows the localized text instead of rethrowing, so StartRunningEvents
                        // does not also show an exception dump.
                        ShowErrorMessage(_tpsRM.GetString("SM_CANNOT_EXEC_FINE_POINT"));
                    }
                    else
                        throw;
                }
                catch (Exception ex)
                {
                    // Any other failure detaches the listener, cancels the call and clears the
                    // flag before wrapping the error, leaving the button idle when the error is
                    // shown.
                    _routineNameVar.ValueChanged -= new DataValueChangedEventHandler(RoutineNameVar_ValueChanged);
                    task.CancelRoutine();
                    _running = false;
                    throw new InvalidOperationException(string.Format("Unable to run routine '{0}'", _routineToCall.RoutineName), ex);
                }
            }
        }

        /// <summary>
        /// Runs on the thread that raises ValueChanged, so all UI work goes through Invoke. A
        /// stored name that no longer equals the RoutineToCall name counts as the call having
        /// ended.
        /// </summary>
        void RoutineNameVar_ValueChanged(object sender, DataValueChangedEventArgs e)
        {
            bool callWasInterrupted, callSCMRoutineAfter = false;

            if (_running)
            {
                var task = _services.GetTask(_routineToCall.TaskName, true);
                lock (this)
                {
                    callWasInterrupted = _routineToCall.RoutineName != SingleBindingSource.ConvertStringFromRAB(_routineNameVar.Value);

                    if (callWasInterrupted)
                    {
                        _running = false;
                        _routineNameVar.ValueChanged -= new DataValueChangedEventHandler(RoutineNameVar_ValueChanged);
                        var pp = task.ProgramPointer;
                        // If the program pointer is still in the launcher routine of the
                        // ScreenMaker module, the change is a normal finish and raises
                        // AfterRunRoutine. Otherwise the user is told that the call was
                        // interrupted.
                        callSCMRoutineAfter = pp.Module == "ScreenMaker" && pp.Routine == SCREENMAKER_LAUNCH;
                    }
                }

                if (callWasInterrupted)
                {
                    // Up to three cancel attempts are made, with tried at 2, 1 and 0. An error is
                    // reported only if the third attempt, at tried 0, fails.
                    int tried = 3;
                    bool done = false;
                    while (--tried >= 0 && !done)
                    {
                        try
                        {
                            task.CancelRoutine();
                            done = true;
                        }
                        catch (Exception ex)
                        {
                            if (tried == 0)
                                this.Invoke(new EventHandler(ReportError_UI), string.Format(_tpsRM.GetString("SM_UNABLE_CANCEL"), ex), EventArgs.Empty);
                        }
                    }

                    if (callSCMRoutineAfter)
                        this.Invoke(new EventHandler(OnAfterRunRoutine_UI), sender, EventArgs.Empty);
                    else
                
                        this.Invoke(new EventHandler(ReportError_UI), string.Format(_tpsRM.GetString("SM_PP_CHANGE_INTERRUPT"), _routineToCall.RoutineName), EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Receives the message text in the sender slot and must run on the UI thread.
        /// </summary>
        void ReportError_UI(object message, EventArgs e)
        {
            GTPUMessageBox.Show(_services.RealParent, null, message.ToString());
        }

        void OnAfterRunRoutine_UI(object sender, EventArgs e)
        {
            this.OnAfterRunRoutine(e);
        }

        void RobotMove_Ack(object sender, MessageBoxEventArgs e)
        {
            // Yes with the check box ticked turns off the may-move prompt for later clicks; No
            // ends the flow.
            if (e.DialogResult == DialogResult.Yes)
            {
                if (e.CheckMark == true)
                    _checkBoxChecked = true;
                // Use the generic acknowledge confirmation function to check for the next button to use
                Robot_Acknowledge(sender);
            }
        }

        void Robot_Acknowledge(object sender)
        {
            try
            {
                var task = _services.GetTask(_routineToCall.TaskName, true);
                var pp = task.ProgramPointer;
                // An empty program pointer stops the flow with the SM_ENSURE_PP message.
                if (pp != ProgramPointer.Empty)
                {
                    /* 
                     * If a routine is already being called, ask the user whether it
                     * shall be cancelled. Otherwise start the routine directly.
                    */
                    if (RoutineNameVariable != null)
                    {
                        // A failed lookup makes the getter throw ArgumentException, which the last
                        // catch shows as text. The null branch covers a lookup that returns null.
                        RapidString currRun = (RapidString)RoutineNameVariable.Value;

                        // A name already stored in the variable means another call looks active,
                        // so the user must confirm cancelling it. Otherwise StartRunningEvents
                        // runs at once with a synthetic Yes.
                        if ((string)currRun != (string)default(RapidString))
                        {
                            GTPUMessageBox.Show(_services.RealParent,
                                                new MessageBoxEventHandler(StartRunningEvents),
                                string.Format(_tpsRM.GetString("SM_ROUTINE_RUNNING_CANCEL"), currRun, _routineToCall.RoutineName),
                                                _tpsRM.GetString("COMMON_TXT_WARNING"),
                                                MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
                        }
                        else
                        {
                            StartRunningEvents(sender, new MessageBoxEventArgs(DialogResult.Yes, string.Empty));
                        }
                    }
                    else
                    {
                        GTPUMessageBox.Show(_services.RealParent,
                                            null,
                                            _tpsRM.GetString("SM_SYS_MISSING"),
                                            _tpsRM.GetString("COMMON_TXT_WARNING"),
                                            MessageBoxIcon.Warning, MessageBoxButtons.OK);
                    }

                }
                else
                    GTPUMessageBox.Show(_services.RealParent, null, _tpsRM.GetString("SM_ENSURE_PP"));
            }
            catch (DRAVEVIO.Robotics.GeneralException)
            {
                // A GeneralException, such as one from reading the program pointer, is shown as
                // the same program-pointer hint.
                GTPUMessageBox.Show(_services.RealParent,
                                    null,
                                    _tpsRM.GetString("SM_ENSURE_PP"));

            }
            catch (System.Exception ex)
            {
                GTPUMessageBox.Show(_services.RealParent, null, ex.ToString());
            }
        }


        // If Motors On confirmation is OK, turn on the motors and call the routine
        void MotorsOn_Ack(object sender, MessageBoxEventArgs e)
        {
            // Cancel on the motors prompt ends the flow.
            if (e.DialogResult == DialogResult.Cancel)
            {
                // Do nothing, exit the Motors On confirmation function
                return;
            }

            // If the request to make all clear before Motors on was turned down, we show the message box again (user changed mind)
            // Otherwise continue...
            if (e.DialogResult == DialogResult.Retry && _services.Controller.State != ControllerState.MotorsOn)
            {
                // Retry while the motors are off re-shows the prompt with this handler as its
                // callback, so the flow loops here until the motors are on or the user cancels.
                // The text depends on Auto versus manual mode.
                string str;

                if (_services.Controller.OperatingMode == ControllerOperatingMode.Auto)
                {
                    str = _tpsRM.GetString("SM_ENSURE_MOTORS_ON_BUTTON");
                }
                else
                {
                    str = _tpsRM.GetString("SM_ENSURE_MOTORS_ON_ENABLING_DEVICE");
                }

                GTPUMessageBox.Show(_services.RealParent, new MessageBoxEventHandler(MotorsOn_Ack),
                                    str,
                                    _tpsRM.GetString("COMMON_TXT_WARNING"),
                                    MessageBoxIcon.Warning, MessageBoxButtons.RetryCancel);
                return;
            }

            // Until the may-move check box has been ticked, the prompt is shown and RobotMove_Ack
            // continues the flow.
            if (_checkBoxChecked == false)
            {
                GTPUMessageBox.Show(_services.RealParent,
                                    new MessageBoxEventHandler(RobotMove_Ack),
                                    _tpsRM.GetString("SM_ROBOT_MAY_MOVE"),
                                    _tpsRM.GetString("COMMON_TXT_WARNING"),
                                    MessageBoxIcon.Warning,
                                    MessageBoxButtons.YesNo, true);
                return;
            }
            
            Robot_Acknowledge(sender);
        }

        protected override void OnClick(EventArgs e)
        {
            // base.OnClick runs first, so Click subscribers fire even when the checks below stop
            // the routine.
            base.OnClick(e);

            // Do nothing if there is no valid reference to a controller or no routine to call
            if (_services == null || _services.Controller == null || _routineToCall == null)
                return;

            // Check operating mode and show a message to the user
            ControllerOperatingMode currMode = _services.Controller.OperatingMode;

            // The flow continues only while RAPID execution is stopped.
            if (_services.Rapid.ExecutionStatus != ExecutionStatus.Stopped)
            {
                ShowErrorMessage(_tpsRM.GetString("SM_EXECUTION_NOT_STOPPED"));
                return;
            }

            // Check if it is possible and allowed to execute the Rapid routine in the current mode
            if (!(currMode == ControllerOperatingMode.Auto && _allowInAuto)
                && currMode != ControllerOperatingMode.ManualReducedSpeed
                && currMode != ControllerOperatingMode.ManualFullSpeed)
            {
                // Auto mode passes only with AllowInAuto set, and both manual modes pass. For
                // example, Auto with AllowInAuto false ends here, as does any other mode.
                ShowErrorMessage(_tpsRM.GetString("SM_NOT_ALLOWED_AUTO"));
                return;
            }

            // Call the MotorsOn confirmation function (Acknowledge will be called from
            // there if everything is OK)
            this.MotorsOn_Ack(null, new MessageBoxEventArgs(DialogResult.Retry, string.Empty));
        }

        private void ShowErrorMessage(string msg)
        {
            GTPUMessageBox.Show(_services.RealParent, null, msg);
        }

        protected override void Dispose(bool disposing)
        {
            // A button that never read RoutineNameVariable skips this block, since it never
            // counted itself.
            if (_routineNameVar != null)
            {
                lock (_cacheLock)
                {
                    if (_running)
                    {
                        _running = false;
                        _routineNameVar.ValueChanged -= new DataValueChangedEventHandler(RoutineNameVar_ValueChanged);
                    }

                    _routineNameVar = null;

                    _refCount--;

                    // For example, with two buttons holding the handle, the first Dispose drops
                    // the count to 1 and keeps the handle. The second drops it to 0 and disposes
                    // the shared handle.
                    if (_refCount <= 0)
                    {
                        _routineNameVarCache.Dispose();
                        _routineNameVarCache = null;
                    }
                }
            }

            base.Dispose(disposing);
        }

        #endregion </event handlers>

        #region <protected event functions>
        /// <summary>
        /// Raised before launching; a handler may set Cancel to stop the launch.
        /// </summary>
        protected virtual void OnBeforeRunRoutine(CancelEventArgs e)
        {
            if (this.BeforeRunRoutine != null)
                this.BeforeRunRoutine(this, e);
        }

        /// <summary>
        /// Raised through Invoke after the name variable changes while the program pointer is still
        /// in the launcher routine.
        /// </summary>
        protected virtual void OnAfterRunRoutine(EventArgs e)
        {
            if (this.AfterRunRoutine != null)
                this.AfterRunRoutine(this, e);
        }
        #endregion </protected event functions>

        #region <IScreenSetup>
        public void Install(object data)
        {
            // An argument that is not a ScreenServices leaves _services null, which makes OnClick
            // do nothing.
            _services = data as ScreenServices;

            // Only used by the Screen Designer, makes the discreet booleans contain the correct value
            Binding binding = DataBindings["AllowInAuto"];
            if (binding != null)
            {
                // Both update modes are set to Never before removal, so AllowInAuto keeps its
                // current value and receives no further updates from the data source.
                binding.DataSourceUpdateMode = DataSourceUpdateMode.Never;
                binding.ControlUpdateMode = ControlUpdateMode.Never;
                DataBindings.Remove(binding);
            }
        }

        public void Uninstall()
        {
            // A launch still running when the screen unloads is detached and cancelled with up to
            // three attempts, with errors ignored; AfterRunRoutine is not raised.
            if (_running)
            {
                _running = false;
                _routineNameVar.ValueChanged -= new DataValueChangedEventHandler(RoutineNameVar_ValueChanged);
                var task = _services.GetTask(_routineToCall.TaskName, true);
                int tried = 3;
                bool done = false;
                while (--tried >= 0 && !done)
                {
                    try
                    {
                        task.CancelRoutine();
                        done = true;   
                    }
                    catch (Exception) { }
                }
            }
        }

        #endregion </IScreenSetup>
    }
}
