using System.Collections.Generic;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    /// <summary>
    /// Graph control; each of its plots is bound to data of its own.
    /// </summary>
    public class Graph : Control
    {
        private List<PlotData> _plots = new List<PlotData>();

        /// <summary>
        /// The plots of the graph.
        /// </summary>
        public List<PlotData> Plots
        {
            get { return _plots; }
        }
    }
}
