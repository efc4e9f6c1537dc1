// Stand-in for the robot controller SDK's RAPID domain (a device, not rebuilt): tasks, modules,
// RAPID data handles and program execution of the in-memory VirtualController. Only the members
// that the project calls.
using System;
using System.Collections.Generic;
using TaskState = DRAVEVIO.Robotics.Controllers.VirtualController.TaskState;
using ModuleState = DRAVEVIO.Robotics.Controllers.VirtualController.ModuleState;
using SymbolState = DRAVEVIO.Robotics.Controllers.VirtualController.SymbolState;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public enum ExecutionStatus { Running, Stopped }

    public enum SymbolTypes { Variable, Persistent, Constant }

    public class ExecutionStatusChangedEventArgs : EventArgs
    {
        public ExecutionStatusChangedEventArgs(ExecutionStatus status) { NewStatus = status; }
        public ExecutionStatus NewStatus { get; }
    }

    public delegate void ExecutionStatusChangedEventHandler(object sender, ExecutionStatusChangedEventArgs e);

    public class DataValueChangedEventArgs : EventArgs
    {
    }

    public delegate void DataValueChangedEventHandler(object sender, DataValueChangedEventArgs e);

    /// <summary>The RAPID domain of a controller connection.</summary>
    public class Rapid : SDKDisposeBase
    {
        internal Rapid() { VirtualController.Rapids.Add(this); }

        public event ExecutionStatusChangedEventHandler ExecutionStatusChanged;

        public ExecutionStatus ExecutionStatus { get { return VirtualController.ExecutionStatus; } }

        public Task[] GetTasks()
        {
            return VirtualController.Tasks.ConvertAll(t => new Task(t)).ToArray();
        }

        /// <summary>
        /// Finds RAPID data by its name alone (searching every task and module) or by task,
        /// module and name. An unknown task or module throws; an unknown symbol gives null.
        /// </summary>
        public RapidData GetRapidData(params string[] path)
        {
            if (path.Length == 1)
            {
                foreach (TaskState task in VirtualController.Tasks)
                {
                    foreach (ModuleState module in task.Modules)
                    {
                        if (module.Symbols.ContainsKey(path[0]))
                        {
                            return new RapidData(module.Symbols[path[0]]);
                        }
                    }
                }
                return null;
            }
            if (path.Length != 3)
            {
                throw new ArgumentException("A RAPID data path is a name or task, module and name");
            }
            TaskState taskState = VirtualController.FindTask(path[0]);
            if (taskState == null)
            {
                throw new GeneralException(string.Format("Task '{0}' does not exist", path[0]));
            }
            return new Task(taskState).GetRapidData(path[1], path[2]);
        }

        internal void RaiseExecutionStatusChanged(ExecutionStatus status)
        {
            ExecutionStatusChanged?.Invoke(this, new ExecutionStatusChangedEventArgs(status));
        }

        public override void Dispose()
        {
            VirtualController.Rapids.Remove(this);
        }
    }

    /// <summary>A RAPID task, known by its name.</summary>
    public class Task : SDKDisposeBase
    {
        internal Task(TaskState state) { Name = state.Name; }

        private TaskState State { get { return VirtualController.FindTask(Name); } }

        public string Name { get; }

        public ProgramPointer ProgramPointer { get { return State.Pointer; } }

        public Module GetModule(string name)
        {
            ModuleState module = VirtualController.FindModule(State, name);
            return module == null ? null : new Module();
        }

        public RapidData GetRapidData(string module, string name)
        {
            ModuleState moduleState = VirtualController.FindModule(State, module);
            if (moduleState == null)
            {
                throw new GeneralException(string.Format("Module '{0}' does not exist in task '{1}'", module, Name));
            }
            SymbolState symbol;
            return moduleState.Symbols.TryGetValue(name, out symbol) ? new RapidData(symbol) : null;
        }

        /// <summary>Moves the program pointer into the routine and starts execution.</summary>
        public void CallRoutine(string routine)
        {
            ModuleState module = State.Modules.Find(m => m.Routines.Contains(routine));
            if (module == null)
            {
                throw new GeneralException(string.Format("Routine '{0}' does not exist in task '{1}'", routine, Name));
            }
            State.PointerBeforeCall = State.Pointer;
            State.Pointer = new ProgramPointer(module.Name, routine);
            State.CallPending = true;
            VirtualController.SetExecutionStatus(ExecutionStatus.Running);
        }

        /// <summary>Drops a pending routine call: the program pointer goes back and execution stops.</summary>
        public void CancelRoutine()
        {
            if (State.CallPending)
            {
                State.CallPending = false;
                State.Pointer = State.PointerBeforeCall;
                VirtualController.SetExecutionStatus(ExecutionStatus.Stopped);
            }
        }
    }

    /// <summary>A RAPID module.</summary>
    public class Module : SDKDisposeBase
    {
        internal Module() { }
    }

    /// <summary>Where a task's program stands; Empty when no program is loaded.</summary>
    public class ProgramPointer
    {
        public static readonly ProgramPointer Empty = new ProgramPointer(string.Empty, string.Empty);

        internal ProgramPointer(string module, string routine)
        {
            Module = module;
            Routine = routine;
        }

        public string Module { get; }
        public string Routine { get; }
    }

    /// <summary>A symbol of the RAPID program.</summary>
    public class RapidSymbol
    {
        internal RapidSymbol(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>The data type of RAPID data, e.g. num, string, robtarget.</summary>
    public class RapidDataType : RapidSymbol, IDisposable
    {
        internal RapidDataType(string name) : base(name) { }
        public void Dispose() { }
    }

    /// <summary>A handle on RAPID data; writing its value raises ValueChanged on every handle of the data.</summary>
    public class RapidData : SDKDisposeBase
    {
        private readonly SymbolState _symbol;

        internal RapidData(SymbolState symbol)
        {
            _symbol = symbol;
            _symbol.Handles.Add(this);
        }

        public event DataValueChangedEventHandler ValueChanged;

        public SymbolTypes Type { get { return _symbol.Kind; } }

        public RapidDataType DataType { get { return new RapidDataType(_symbol.TypeName); } }

        public IRapidData Value
        {
            get { return RapidValues.Copy(_symbol.Value); }
            set
            {
                CheckWritable(value);
                _symbol.Value = RapidValues.Copy(value);
                RaiseValueChanged();
            }
        }

        /// <summary>Reads an element of an array; indices start at 1.</summary>
        public IRapidData ReadItem(int[] indices)
        {
            return RapidValues.Copy(((ArrayData)_symbol.Value).GetItem(indices));
        }

        /// <summary>Writes an element of an array; indices start at 1.</summary>
        public void WriteItem(IRapidData value, int[] indices)
        {
            ArrayData array = (ArrayData)_symbol.Value;
            if (_symbol.Kind == SymbolTypes.Constant || value.GetType() != array.GetItem(indices).GetType())
            {
                throw new GeneralException("The value cannot be written to this data");
            }
            array.SetItem(indices, RapidValues.Copy(value));
            RaiseValueChanged();
        }

        private void CheckWritable(IRapidData value)
        {
            if (_symbol.Kind == SymbolTypes.Constant || value == null || value.GetType() != _symbol.Value.GetType())
            {
                throw new GeneralException("The value cannot be written to this data");
            }
        }

        private void RaiseValueChanged()
        {
            foreach (RapidData handle in _symbol.Handles.ToArray())
            {
                handle.ValueChanged?.Invoke(handle, new DataValueChangedEventArgs());
            }
        }

        public override void Dispose()
        {
            _symbol.Handles.Remove(this);
        }
    }
}
