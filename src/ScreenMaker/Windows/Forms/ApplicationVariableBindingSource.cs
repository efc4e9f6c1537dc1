/*
 * Exposes one screen application variable as a one-item WinForms binding source, so that controls
 * can bind to its members. The constructor seeds the list with the variable and leaves binding
 * suspended until a caller resumes it through ISuspendable. Each Binding added to the currency
 * manager gets a Format handler that turns RAPID values into the type the control wants. That
 * handler is detached when the binding is removed or the source is disposed. SetVariable swaps the
 * single item, and item-change notifications are widened to a reset.
 */
namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    #region <using>

    using System;
    using System.Windows.Forms;
    using System.ComponentModel;

    using DRAVEVIO.Robotics.Controllers.RapidDomain;
    using DRAVEVIO.Robotics.Controllers;

    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.ScreenMaker.Base;
    using System.Collections.Generic;

    #endregion </using>

    /// <summary>
    /// Binding source for a screen application variable
    /// </summary>
    public class ApplicationVariableBindingSource
      : BindingSource, ISuspendable
    {
        /// <summary>
        /// The one item held in the list; it is replaced only through SetVariable.
        /// </summary>
        IApplicationVariable _appVariable;
        /// <summary>
        /// Bindings that carry Binding_Format, kept so that Dispose can detach every handler it
        /// added.
        /// </summary>
        List<Binding> _bindingsWired;

        public ApplicationVariableBindingSource(string variableName)
            : this(new ApplicationVariable(variableName, null, typeof(object)))
        { }

        public ApplicationVariableBindingSource(IApplicationVariable appVariable)
            : base()
        {
            // A Type as DataSource gives the source an empty list shaped like ApplicationVariable
            // before the instance is added.
            this.DataSource = typeof(ApplicationVariable);
            _appVariable = appVariable;
            this.Add(_appVariable);
            _bindingsWired = new List<Binding>();
            this.CurrencyManager.Bindings.CollectionChanged += Bindings_CollectionChanged;
            // Controls get no values until ResumeBinding is called, for example through
            // ISuspendable.
            this.SuspendBinding();
        }

        public string Name
        {
            get { return _appVariable.Name; }
        }

        /// <summary>
        /// Getter for the variable
        /// </summary>
        public IApplicationVariable Variable
        {
            get { return _appVariable; }
        }

        internal void SetVariable(IApplicationVariable appVariable)
        {
            if (appVariable == null)
                throw new ArgumentNullException("appVariable");

            // Clearing before adding keeps the list at exactly one item, the current variable.
            this.Clear();
            _appVariable = appVariable;
            this.Add(_appVariable);
        }

        /// <summary>
        /// What to do when this source is disposed
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UnWireBindingFormat();

            base.Dispose(disposing);
        }

        private void UnWireBindingFormat()
        {
            foreach (var binding in _bindingsWired)
                binding.Format -= Binding_Format;
        }

        /// <summary>
        /// Wires the format handler to bindings that are added and unwires it from bindings that are removed
        /// </summary>
        void Bindings_CollectionChanged(object sender, CollectionChangeEventArgs args)
        {
            var binding = args.Element as Binding;
            if (args.Action == CollectionChangeAction.Add)
            {
                // The Contains check keeps a binding that is reported twice from getting two
                // Format handlers.
                if (!_bindingsWired.Contains(binding))
                {
                    binding.Format += Binding_Format;
                    _bindingsWired.Add(binding);
                }
            }
            else if (args.Action == CollectionChangeAction.Remove)
            {
                if (_bindingsWired.Contains(binding))
                {
                    binding.Format -= Binding_Format;
                    _bindingsWired.Remove(binding);
                }
            }
        }

        void Binding_Format(object sender, ConvertEventArgs e)
        {

            if (e.Value != null)
            {
                if (typeof(DRAVEVIO.Robotics.Controllers.RapidDomain.String).IsAssignableFrom(e.Value.GetType()))
                {
                    e.Value = SingleBindingSource.ConvertStringFromRAB(e.Value);
                }
                else if (typeof(IRapidData).IsAssignableFrom(e.Value.GetType()))
                {
                    // Try to convert the RAPID data (might be T-variable)
                    string value = e.Value.ToString();
                    // Other RAPID data goes through its text form. For example, a value whose
                    // ToString is "3" becomes the int 3 when the control wants an int. Text that
                    // does not parse makes ChangeType throw.
                    e.Value = Convert.ChangeType(value, e.DesiredType, null);
                }
            }
        }


        public override string ToString()
        {
            return "{Variable: " + _appVariable.Name + "}";
        }

        /// <summary>
        /// Reports a changed variable as a reset, so that every bound control reads it again.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // For example, an ItemChanged at index 0 is raised as Reset with index -1, so bound
            // controls re-read all properties.
            base.OnListChanged(e.ListChangedType == ListChangedType.ItemChanged ? new ListChangedEventArgs(ListChangedType.Reset, -1) : e);
        }

        void ISuspendable.SuspendBinding()
        {
            this.SuspendBinding();
        }

        void ISuspendable.ResumeBinding()
        {
            this.ResumeBinding();
        }
    }
}
