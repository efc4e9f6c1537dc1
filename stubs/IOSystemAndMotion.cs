// Stand-in for the robot controller SDK's I/O system and motion domains (a device, not rebuilt):
// handles on the signals and mechanical units of the in-memory VirtualController. Only the
// members that the project calls.
using System;
using SignalState = DRAVEVIO.Robotics.Controllers.VirtualController.SignalState;
using UnitState = DRAVEVIO.Robotics.Controllers.VirtualController.UnitState;

namespace DRAVEVIO.Robotics.Controllers.IOSystemDomain
{
    public enum SignalType { DigitalInput, DigitalOutput, AnalogInput, AnalogOutput, GroupInput, GroupOutput }

    public class IOSystem : SDKDisposeBase
    {
        internal IOSystem() { }

        /// <summary>The named signal, or null when the controller has none.</summary>
        public Signal GetSignal(string name)
        {
            SignalState state = VirtualController.FindSignal(name);
            return state == null ? null : new Signal(state);
        }
    }

    /// <summary>A handle on an I/O signal; a new value is reported to every handle of the signal.</summary>
    public class Signal : SDKDisposeBase
    {
        private readonly SignalState _state;

        internal Signal(SignalState state)
        {
            _state = state;
            _state.Handles.Add(this);
        }

        internal event EventHandler Changed;

        public string Name { get { return _state.Name; } }

        public SignalType Type { get { return _state.Type; } }

        public double Value
        {
            get { return _state.Value; }
            set
            {
                _state.Value = value;
                foreach (Signal handle in _state.Handles.ToArray())
                {
                    handle.Changed?.Invoke(handle, EventArgs.Empty);
                }
            }
        }

        public override void Dispose()
        {
            _state.Handles.Remove(this);
        }
    }
}

namespace DRAVEVIO.Robotics.Controllers.MotionDomain
{
    using DRAVEVIO.Robotics.Controllers.RapidDomain;

    public enum MechanicalUnitType { TcpRobot, Robot }

    public enum CoordinateSystemType { World, WorkObject }

    public class MechanicalUnitDataEventArgs : EventArgs
    {
    }

    public delegate void MechanicalUnitDataEventHandler(object sender, MechanicalUnitDataEventArgs e);

    public class MotionSystem : SDKDisposeBase
    {
        internal MotionSystem() { }

        public MechanicalUnit[] GetMechanicalUnits()
        {
            return VirtualController.Units.ConvertAll(u => new MechanicalUnit(u)).ToArray();
        }
    }

    /// <summary>A handle on a mechanical unit, known by its name: its active tool and work object and its position.</summary>
    public class MechanicalUnit : SDKDisposeBase
    {
        internal MechanicalUnit(UnitState state) { Name = state.Name; }

        private UnitState State { get { return VirtualController.Units.Find(u => u.Name == Name); } }

        /// <summary>Raised when the active tool or work object of the unit changes.</summary>
        public event MechanicalUnitDataEventHandler DataChanged;

        public string Name { get; }

        public MechanicalUnitType Type { get { return State.Type; } }

        /// <summary>The active tool; only tooldata that the controller holds can be made active.</summary>
        public string Tool
        {
            get { return State.Tool; }
            set { State.Tool = Activate(value, "tooldata"); }
        }

        /// <summary>The active work object; only wobjdata that the controller holds can be made active.</summary>
        public string WorkObjectName
        {
            get { return State.WorkObject; }
            set { State.WorkObject = Activate(value, "wobjdata"); }
        }

        /// <summary>The current position as a robtarget, in the given coordinate system.</summary>
        public RobTarget GetPosition(CoordinateSystemType coordinateSystem)
        {
            return (RobTarget)RapidValues.Copy(State.RobTarget);
        }

        /// <summary>The current axis positions.</summary>
        public JointTarget GetPosition()
        {
            return (JointTarget)RapidValues.Copy(State.JointTarget);
        }

        private string Activate(string name, string dataType)
        {
            if (!VirtualController.HasData(name, dataType))
            {
                throw new GeneralException(string.Format("The controller has no {0} '{1}'", dataType, name));
            }
            DataChanged?.Invoke(this, new MechanicalUnitDataEventArgs());
            return name;
        }
    }
}
