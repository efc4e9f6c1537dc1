// Stand-in for the robot controller SDK (a device, not rebuilt): every `new Controller()` in a
// process sees the one in-memory controller that VirtualController holds. Only the members that
// the project calls, plus the static set-up API that the example and the tests use.
using System;
using System.Collections.Generic;
using System.IO;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics
{
    /// <summary>Error reported by the controller, with its code in HResult.</summary>
    public class GeneralException : Exception
    {
        public GeneralException(string message, int hresult = 0) : base(message) { HResult = hresult; }
    }
}

namespace DRAVEVIO.Robotics.Controllers
{
    public class GeneralException : DRAVEVIO.Robotics.GeneralException
    {
        public GeneralException(string message) : base(message) { }
    }

    public enum ControllerState { MotorsOff, MotorsOn }

    public enum ControllerOperatingMode { Auto, ManualReducedSpeed, ManualFullSpeed }

    public class OperatingModeChangedEventArgs : EventArgs
    {
        public OperatingModeChangedEventArgs(ControllerOperatingMode mode) { NewOperatingMode = mode; }
        public ControllerOperatingMode NewOperatingMode { get; }
    }

    public delegate void OperatingModeChangedEventHandler(object sender, OperatingModeChangedEventArgs e);

    /// <summary>A handle on a controller object; Dispose releases it.</summary>
    public abstract class SDKDisposeBase : IDisposable
    {
        public virtual void Dispose() { }
    }

    /// <summary>A connection to the in-memory controller.</summary>
    public class Controller : SDKDisposeBase
    {
        private Rapid _rapid;
        private IOSystem _ioSystem;
        private MotionSystem _motionSystem;
        private FileSystem _fileSystem;

        public Controller() { VirtualController.Controllers.Add(this); }

        public event OperatingModeChangedEventHandler OperatingModeChanged;

        public Rapid Rapid { get { return _rapid ?? (_rapid = new Rapid()); } }
        public IOSystem IOSystem { get { return _ioSystem ?? (_ioSystem = new IOSystem()); } }
        public MotionSystem MotionSystem { get { return _motionSystem ?? (_motionSystem = new MotionSystem()); } }
        public FileSystem FileSystem { get { return _fileSystem ?? (_fileSystem = new FileSystem()); } }
        public ControllerState State { get { return VirtualController.State; } }
        public ControllerOperatingMode OperatingMode { get { return VirtualController.OperatingMode; } }

        internal void RaiseOperatingModeChanged(ControllerOperatingMode mode)
        {
            OperatingModeChanged?.Invoke(this, new OperatingModeChangedEventArgs(mode));
        }

        public override void Dispose()
        {
            _rapid?.Dispose();
            VirtualController.Controllers.Remove(this);
        }
    }

    /// <summary>The controller's file system: remote paths lie under VirtualController.FilesFolder.</summary>
    public class FileSystem
    {
        private string _localDirectory;

        public string RemoteDirectory { get; set; } = string.Empty;

        /// <summary>A temporary folder on this machine that GetFile copies into.</summary>
        public string LocalDirectory
        {
            get
            {
                if (_localDirectory == null)
                {
                    _localDirectory = Path.Combine(Path.GetTempPath(), "controller-local-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(_localDirectory);
                }
                return _localDirectory;
            }
        }

        public string GetEnvironmentVariableValue(string name)
        {
            return name == "HOME" ? VirtualController.Home : null;
        }

        public bool Exists(string remotePath)
        {
            string path = VirtualController.MapRemotePath(remotePath);
            return File.Exists(path) || Directory.Exists(path);
        }

        public void GetFile(string remoteFile, string localFile)
        {
            string source = VirtualController.MapRemotePath(RemoteDirectory + "/" + remoteFile);
            if (!File.Exists(source))
            {
                throw new GeneralException(string.Format("File '{0}' was not found on the controller", remoteFile));
            }
            File.Copy(source, Path.Combine(LocalDirectory, localFile), true);
        }
    }

    /// <summary>
    /// The in-memory controller and its set-up API: declare tasks, modules, RAPID data, signals
    /// and mechanical units, and change the state as the robot would.
    /// </summary>
    public static class VirtualController
    {
        internal class TaskState
        {
            public string Name;
            public List<ModuleState> Modules = new List<ModuleState>();
            public ProgramPointer Pointer = ProgramPointer.Empty;
            public ProgramPointer PointerBeforeCall;
            public bool CallPending;
        }

        internal class ModuleState
        {
            public string Name;
            public List<string> Routines = new List<string>();
            public Dictionary<string, SymbolState> Symbols = new Dictionary<string, SymbolState>();
        }

        internal class SymbolState
        {
            public string TypeName;
            public SymbolTypes Kind;
            public IRapidData Value;
            public List<RapidData> Handles = new List<RapidData>();
        }

        internal class SignalState
        {
            public string Name;
            public SignalType Type;
            public double Value;
            public List<Signal> Handles = new List<Signal>();
        }

        internal class UnitState
        {
            public string Name;
            public MechanicalUnitType Type;
            public string Tool;
            public string WorkObject;
            public RobTarget RobTarget;
            public JointTarget JointTarget;
        }

        internal static readonly List<TaskState> Tasks = new List<TaskState>();
        internal static readonly List<SignalState> Signals = new List<SignalState>();
        internal static readonly List<UnitState> Units = new List<UnitState>();
        internal static readonly List<Controller> Controllers = new List<Controller>();
        internal static readonly List<Rapid> Rapids = new List<Rapid>();
        internal static ControllerState State;
        internal static ControllerOperatingMode OperatingMode;
        internal static ExecutionStatus ExecutionStatus;

        static VirtualController()
        {
            Reset();
        }

        /// <summary>The controller's HOME folder, as a remote path.</summary>
        public static string Home { get; set; }

        /// <summary>The folder on this machine that holds the controller's files.</summary>
        public static string FilesFolder { get; private set; }

        /// <summary>Empties the controller: manual mode, motors off, execution stopped.</summary>
        public static void Reset()
        {
            Tasks.Clear();
            Signals.Clear();
            Units.Clear();
            State = ControllerState.MotorsOff;
            OperatingMode = ControllerOperatingMode.ManualReducedSpeed;
            ExecutionStatus = ExecutionStatus.Stopped;
            Home = "HOME";
            FilesFolder = Path.Combine(Path.GetTempPath(), "controller-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(FilesFolder, Home));
        }

        /// <summary>Declares a module of a task (both created when missing) with its routines.</summary>
        public static void AddModule(string task, string module, params string[] routines)
        {
            TaskState taskState = FindTask(task);
            if (taskState == null)
            {
                taskState = new TaskState { Name = task };
                Tasks.Add(taskState);
            }
            ModuleState moduleState = FindModule(taskState, module);
            if (moduleState == null)
            {
                moduleState = new ModuleState { Name = module };
                taskState.Modules.Add(moduleState);
            }
            moduleState.Routines.AddRange(routines);
        }

        /// <summary>
        /// Declares RAPID data. <paramref name="dataType"/> is a RAPID type name, with dimensions
        /// for an array ("num{5}", "num{2,3}"); <paramref name="value"/> is its RAPID literal.
        /// </summary>
        public static void AddData(string task, string module, string name, string dataType, string value, SymbolTypes kind = SymbolTypes.Variable)
        {
            AddModule(task, module);
            FindModule(FindTask(task), module).Symbols[name] = new SymbolState
            {
                TypeName = dataType.Split('{')[0],
                Kind = kind,
                Value = RapidValues.Parse(dataType, value),
            };
        }

        public static void AddSignal(string name, SignalType type, double value = 0)
        {
            Signals.Add(new SignalState { Name = name, Type = type, Value = value });
        }

        /// <summary>Declares a mechanical unit with its current robtarget and jointtarget.</summary>
        public static void AddMechanicalUnit(string name, MechanicalUnitType type, string robTarget, string jointTarget)
        {
            UnitState unit = new UnitState { Name = name, Type = type, Tool = "tool0", WorkObject = "wobj0" };
            unit.RobTarget.FillFromString(robTarget);
            unit.JointTarget.FillFromString(jointTarget);
            Units.Add(unit);
        }

        public static void SetState(ControllerState state)
        {
            State = state;
        }

        public static void SetOperatingMode(ControllerOperatingMode mode)
        {
            OperatingMode = mode;
            foreach (Controller controller in Controllers.ToArray())
            {
                controller.RaiseOperatingModeChanged(mode);
            }
        }

        public static void SetExecutionStatus(ExecutionStatus status)
        {
            ExecutionStatus = status;
            foreach (Rapid rapid in Rapids.ToArray())
            {
                rapid.RaiseExecutionStatusChanged(status);
            }
        }

        /// <summary>Moves the program pointer of a task; a null module leaves it empty.</summary>
        public static void SetProgramPointer(string task, string module, string routine)
        {
            FindTask(task).Pointer = module == null ? ProgramPointer.Empty : new ProgramPointer(module, routine);
        }

        /// <summary>The called routine of the task has returned: execution stops.</summary>
        public static void EndRoutine(string task)
        {
            FindTask(task).CallPending = false;
            SetExecutionStatus(ExecutionStatus.Stopped);
        }

        internal static TaskState FindTask(string name)
        {
            return Tasks.Find(t => t.Name == name);
        }

        internal static ModuleState FindModule(TaskState task, string name)
        {
            return task.Modules.Find(m => m.Name == name);
        }

        internal static SignalState FindSignal(string name)
        {
            return Signals.Find(s => s.Name == name);
        }

        /// <summary>Whether any task holds data of the name and type, such as a tool or a work object.</summary>
        internal static bool HasData(string name, string typeName)
        {
            foreach (TaskState task in Tasks)
            {
                foreach (ModuleState module in task.Modules)
                {
                    SymbolState symbol;
                    if (module.Symbols.TryGetValue(name, out symbol) && symbol.TypeName == typeName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal static string MapRemotePath(string remotePath)
        {
            return Path.Combine(FilesFolder, remotePath.Replace('\\', '/').TrimStart('/'));
        }
    }
}
