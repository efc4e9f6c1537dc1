using System.ComponentModel;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    /// <summary>
    /// One plot of a <see cref="Graph"/>, bindable like a control.
    /// </summary>
    public class PlotData : Component, IBindableComponent
    {
        private BindingContext _context = new BindingContext();
        private ControlBindingsCollection _bindingCollection;

        public PlotData()
        {
            _bindingCollection = new ControlBindingsCollection(this);
        }

        /// <summary>
        /// The plotted value.
        /// </summary>
        public double Value { get; set; }

        public BindingContext BindingContext
        {
            get { return _context; }
            set { _context = value; }
        }

        public ControlBindingsCollection DataBindings
        {
            get { return _bindingCollection; }
        }
    }
}
