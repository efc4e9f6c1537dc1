/*
 * Writes the current position of a TCP robot mechanical unit into a robtarget or jointtarget RAPID
 * variable. Install picks the unit from the screen services and checks what kind of object Target
 * is. A click makes the configured tool and work object active on that unit, finds the variable
 * from Target directly or from a ComboBox or ListBox selection, and asks for confirmation. The
 * confirmation callback raises BeforeModPos, which can cancel. It then writes the position and
 * raises AfterModPos only if the write did not throw. Install must run before any click, because
 * OnClick and the callback use the services and unit that Install stores.
 */
using System;
using System.ComponentModel;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
using DRAVEVIO.Robotics.ScreenMaker.Base;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    public class ModPosButton : DRAVEVIO.Robotics.Tps.Windows.Forms.Button, IScreenSetup
    {

        /// <summary>
        /// Set by Install; it stays null until then, and every message box and the controller
        /// access use it.
        /// </summary>
        private ScreenServices _services;
        /// <summary>
        /// May hold a RapidDataObject, a ComboBox or a ListBox; Install rejects any other non-null
        /// value.
        /// </summary>
        private object _target;
        private RapidDataObject _tool;
        private RapidDataObject _wobj;
        private MechanicalUnit _mechUnit;
        /// <summary>
        /// Empty means "use the first TcpRobot unit found"; otherwise the unit must match this name
        /// exactly.
        /// </summary>
        private string _mechUnitName;

        public event CancelEventHandler BeforeModPos;
        public event EventHandler AfterModPos;

        public ModPosButton()
        {
            _mechUnitName = string.Empty;

            _target = null;
            _tool = null;
            _wobj = null;
            _mechUnit = null;
        }


        public string MechanicalUnit
        {
            get
            {
                return _mechUnitName;
            }
            set
            {
                _mechUnitName = value;
            }
        }

        public object Target
        {
            get
            {
                return _target;
            }
            set
            {
                _target = value;
            }
        }

        [Filter(new string[] { "tooldata" })]
        public RapidDataObject ToolData
        {
            get
            {
                return _tool;
            }
            set
            {
                _tool = value;
            }
        }

        [Filter(new string[] { "wobjdata" })]
        public RapidDataObject WorkObject
        {
            get
            {
                return _wobj;
            }
            set
            {
                _wobj = value;
            }
        }

        #region IScreenSetup Members

        public void Install(object data)
        {
            _services = data as ScreenServices;
            // Takes the first TcpRobot whose name matches, or the first TcpRobot at all when the
            // name is empty. Example: an empty name with units [external axis, ROB_1, ROB_2]
            // selects ROB_1; non-TcpRobot units are always skipped.
            foreach (MechanicalUnit mechUnit in _services.MechUnits)
            {
                if (mechUnit.Type == MechanicalUnitType.TcpRobot)
                {
                    if (this._mechUnitName.Length == 0 || mechUnit.Name == _mechUnitName)
                    {
                        _mechUnit = mechUnit;
                        break;
                    }
                }
            }
            if (_mechUnit == null)
            {
                throw new ArgumentException(string.Format("Mechanical unit '{0}' was not found in the system.", _mechUnitName));
            }

            // A null Target passes this check; OnClick then reports that there is no Target
            // instead of failing.
            if (this._target != null && !(this._target is RapidDataObject) && !(this._target is DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox) && !(this._target is DRAVEVIO.Robotics.Tps.Windows.Forms.ListBox))
            {
                throw new ArgumentException("ModPosButton.Target can only be linked to an instance of RapidDataObject, ListBox or ComboBox");
            }
        }

        public void Uninstall()
        {
        }

        #endregion


        /// <summary>
        /// Runs when the confirmation dialog closes, and does nothing unless the answer is Yes. The
        /// state is the variable chosen at click time, so a list selection changed while the dialog
        /// is open does not change what gets written.
        /// </summary>
        private void StartRunningEvents(object sender, MessageBoxEventArgs e)
        {
            if (e.DialogResult == DialogResult.Yes)
            {
                CancelEventArgs ev = new CancelEventArgs();
                OnBeforeModPos(ev);
                if (!ev.Cancel)
                {
                    // Any exception from the write, including an unsupported data type, is shown
                    // to the user and AfterModPos is skipped.
                    try
                    {
                        this.ModPos(e.State as RapidDataObject);
                    }
                    catch (Exception ex)
                    {
                        GTPUMessageBox.Show(_services.RealParent, null, ex.ToString());
                        return;
                    }
                    OnAfterModPos(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Modifies the data with the current position of the 
        /// mechanical unit
        /// </summary>
        /// <param name="dataObj"></param>
        private void ModPos(RapidDataObject dataObj)
        {
            if (dataObj != null)
            {
                Rapid rapid = _services.Controller.Rapid;

                // The variable is looked up by task, module and name each time, and the handle is
                // disposed after the write.
                using (RapidData rd = rapid.GetRapidData(dataObj.TaskName, dataObj.ModuleName, dataObj.VariableName))
                {
                    IRapidData value = rd.Value;

                    // The data type decides which position is read. A robtarget receives the
                    // Cartesian position in work object coordinates, and a jointtarget receives
                    // joint values. Any other type throws.
                    if (rd.DataType.Name == "robtarget")
                    {
                        RobTarget rt = _mechUnit.GetPosition(CoordinateSystemType.WorkObject);
                        rd.Value = rt;
                    }
                    else if (rd.DataType.Name == "jointtarget")
                    {
                        JointTarget jt = _mechUnit.GetPosition();
                        rd.Value = jt;
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Data '{0}' is neither a robtarget nor jointtarget", dataObj.VariableName));
                    }
                }
            }
        }

        protected virtual void OnBeforeModPos(CancelEventArgs e)
        {
            if (this.BeforeModPos != null)
            {
                this.BeforeModPos(this, e);
            }
        }
        protected virtual void OnAfterModPos(EventArgs e)
        {
            if (this.AfterModPos != null)
            {
                this.AfterModPos(this, e);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // Tool and work object are set before the position is read, so a robtarget reflects
            // them. If either assignment fails, a message is shown and the click ends before the
            // dialog opens.
            if (_tool != null)
            {
                try
                {
                    _mechUnit.Tool = this._tool.VariableName;
                }
                catch (Exception ex)
                {
                    string text = string.Format("Unable to set '{0}' as the active tool of the mechanical unit '{1}'. Error: {2}", this._tool.VariableName, _mechUnitName, ex);
                    GTPUMessageBox.Show(_services.RealParent, null, text);
                    return;
                }
            }
            if (_wobj != null)
            {
                try
                {
                    _mechUnit.WorkObjectName = _wobj.VariableName;
                }
                catch (Exception ex)
                {
                    string text = string.Format("Unable to set '{0}' as the active workobject of the mechanical unit '{1}'. Error: {2}", this._wobj.VariableName, _mechUnitName, ex);
                    GTPUMessageBox.Show(_services.RealParent, null, text);
                    return;
                }
            }

            // Target is used directly when it is a RapidDataObject. For a ComboBox or ListBox, the
            // selected value is used only if it is a RapidDataObject. An empty selection leaves
            // dataObj null.
            RapidDataObject dataObj = _target as RapidDataObject;
            if (dataObj == null)
            {
                if (_target is DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox)
                {
                    dataObj = ((DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox)_target).SelectedValue as RapidDataObject;
                }
                else if (_target is DRAVEVIO.Robotics.Tps.Windows.Forms.ListBox)
                {
                    dataObj = ((DRAVEVIO.Robotics.Tps.Windows.Forms.ListBox)_target).SelectedValue as RapidDataObject;
                }
            }
            // This branch handles both a missing Target and a list with no usable selection.
            if (dataObj == null)
            {
                GTPUMessageBox.Show(_services.RealParent, null, "This button does not have a Target to modify", "COMMON_TXT_ERROR", MessageBoxIcon.Hand, MessageBoxButtons.OK);
                return;
            }
            // The dialog is asynchronous. The write happens later in StartRunningEvents, using
            // the dataObj passed as state.
            GTPUMessageBox.Show(_services.RealParent, new MessageBoxEventHandler(StartRunningEvents), string.Format("Do you want to modify the target '{0}' with the position referenced by the:\n\n Mechaninal Unit : {1}\n\nTool : {2}\n\nWork Object : {3}", dataObj.VariableName, this._mechUnitName, _mechUnit.Tool, _mechUnit.WorkObjectName), "Modify Target", MessageBoxIcon.Question, MessageBoxButtons.YesNo, dataObj);
        }
    }
}
