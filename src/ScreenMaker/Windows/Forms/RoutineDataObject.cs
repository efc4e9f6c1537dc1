namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    /// <summary>
    /// The data object used by the RunRoutineButton
    /// </summary>
    public class RoutineDataObject
    {
        string _taskName;
        string _moduleName;
        string _routineName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="taskName">the name of the task on which the routine shall execute</param>
        /// <param name="moduleName">the module on which the routine is located</param>
        /// <param name="routineName">the name of the routine</param>
        public RoutineDataObject(string taskName, string moduleName, string routineName)
        {
            _taskName = taskName;
            _moduleName = moduleName;
            _routineName = routineName;
        }

        /// <summary>
        /// Getter function for the taskname
        /// </summary>
        public string TaskName
        {
            get { return _taskName; }
        }

        /// <summary>
        /// Getter function for the module name
        /// </summary>
        public string ModuleName
        {
            get { return _moduleName; }
        }

        /// <summary>
        /// Getter function for the routine name
        /// </summary>
        public string RoutineName
        {
            get { return _routineName; }
        }

        /// <summary>
        /// Returns a string describing the routine.
        /// </summary>
        /// <returns>Data string describing the object</returns>
        public override string ToString()
        {
            // For example, task T_ROB1, module M, routine R gives "{T_ROB1/M/R}".
            return "{" + _taskName + "/" + _moduleName + "/" + _routineName + "}";
        }
    }
}
