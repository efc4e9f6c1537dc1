using System.Collections.Generic;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.ScreenMaker.Base
{
    /// <summary>
    /// Services that a screen hands to its controls.
    /// </summary>
    public interface IScreenServices
    {
        /// <summary>
        /// The control that parents the pendant's message boxes.
        /// </summary>
        Control RealParent { get; }

        /// <summary>
        /// The application variables of the screen, by name.
        /// </summary>
        Dictionary<string, IApplicationVariable> ApplicationVariables { get; }
    }
}
