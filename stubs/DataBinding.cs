// Stand-in for the controller SDK's data binding library (not served: a small working
// replacement): data objects that bind Windows Forms controls to RAPID data and I/O signals of
// the controller, and the binding sources that list them.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.DataBinding
{
    /// <summary>RAPID data of the controller, named by task, module and variable, with its value as text.</summary>
    public class RapidDataObject : INotifyPropertyChanged, IDisposable
    {
        private Controller _controller;
        private RapidData _rapidData;

        public RapidDataObject(string task, string module, string variable)
        {
            TaskName = task;
            ModuleName = module;
            VariableName = variable;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string TaskName { get; set; }
        public string ModuleName { get; set; }
        public string VariableName { get; set; }

        /// <summary>
        /// The RAPID literal of the value, null until the data is found; a written text is parsed
        /// as the data's type.
        /// </summary>
        public string Value
        {
            get { return _rapidData == null ? null : _rapidData.Value.ToString(); }
            set
            {
                if (_rapidData == null)
                {
                    InitRapidDataObject();
                }
                IRapidData data = _rapidData.Value;
                data.FillFromString(value);
                _rapidData.Value = data;
            }
        }

        /// <summary>Finds the data in the controller under the current names; throws when it is not there.</summary>
        private void InitRapidDataObject()
        {
            Release();
            if (_controller == null)
            {
                _controller = new Controller();
            }
            RapidData data = string.IsNullOrEmpty(TaskName) && string.IsNullOrEmpty(ModuleName)
                ? _controller.Rapid.GetRapidData(VariableName)
                : _controller.Rapid.GetRapidData(TaskName, ModuleName, VariableName);
            if (data == null)
            {
                throw new ArgumentException(string.Format("RAPID data '{0}/{1}/{2}' was not found", TaskName, ModuleName, VariableName));
            }
            _rapidData = data;
            _rapidData.ValueChanged += RapidData_ValueChanged;
        }

        private void RapidData_ValueChanged(object sender, DataValueChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
        }

        private void Release()
        {
            if (_rapidData != null)
            {
                _rapidData.ValueChanged -= RapidData_ValueChanged;
                _rapidData.Dispose();
                _rapidData = null;
            }
        }

        public void Dispose()
        {
            Release();
            _controller?.Dispose();
            _controller = null;
        }
    }

    /// <summary>An I/O signal of the controller, named, with its value.</summary>
    public class SignalObject : INotifyPropertyChanged, IDisposable
    {
        private Controller _controller;
        private Signal _signal;
        private string _name;

        public SignalObject(string name)
        {
            _name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                Release();
            }
        }

        /// <summary>The signal's value; 0 while the controller has no signal of this name.</summary>
        public double Value
        {
            get
            {
                Find();
                return _signal == null ? 0 : _signal.Value;
            }
            set
            {
                Find();
                _signal.Value = value;
            }
        }

        private void Find()
        {
            if (_signal == null)
            {
                if (_controller == null)
                {
                    _controller = new Controller();
                }
                _signal = _controller.IOSystem.GetSignal(_name);
                if (_signal != null)
                {
                    _signal.Changed += Signal_Changed;
                }
            }
        }

        private void Signal_Changed(object sender, EventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
        }

        private void Release()
        {
            if (_signal != null)
            {
                _signal.Changed -= Signal_Changed;
                _signal.Dispose();
                _signal = null;
            }
        }

        public void Dispose()
        {
            Release();
            _controller?.Dispose();
            _controller = null;
        }
    }

    /// <summary>
    /// Binding source over data objects of the controller. While suspended it reports no change
    /// of its items; resumed, it reports them again and has its bindings read the items anew. A
    /// changed item is reported as a reset of the list, which every Windows Forms runtime pushes
    /// to the bound controls.
    /// </summary>
    public abstract class ControllerDataBindingSource : BindingSource
    {
        public new void SuspendBinding()
        {
            RaiseListChangedEvents = false;
            base.SuspendBinding();
        }

        public new void ResumeBinding()
        {
            RaiseListChangedEvents = true;
            base.ResumeBinding();
            ResetBindings(false);
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            base.OnListChanged(e.ListChangedType == ListChangedType.ItemChanged ? new ListChangedEventArgs(ListChangedType.Reset, -1) : e);
        }
    }

    /// <summary>Binding source over a list of RAPID data objects.</summary>
    public class RapidDataBindingSource : ControllerDataBindingSource
    {
        public RapidDataBindingSource()
        {
            DataSource = RapidDataList;
        }

        public BindingList<RapidDataObject> RapidDataList { get; } = new BindingList<RapidDataObject>();
    }

    /// <summary>Binding source over a list of signal objects.</summary>
    public class SignalBindingSource : ControllerDataBindingSource
    {
        public SignalBindingSource()
        {
            DataSource = Signals;
        }

        public BindingList<SignalObject> Signals { get; } = new BindingList<SignalObject>();
    }
}
