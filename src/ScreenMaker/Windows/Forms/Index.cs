/*
 * Wraps an int so that it can take part in WinForms data binding. Each instance carries its own
 * binding context and bindings collection, and raises PropertyChanged for "Value" when the stored
 * number actually changes. It converts implicitly to int, and its ToString returns either the
 * number or the data source of its "Value" binding.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    public class Index : System.Windows.Forms.IBindableComponent, System.ComponentModel.INotifyPropertyChanged
    {
        private int _value;
        BindingContext _context;
        private System.Windows.Forms.ControlBindingsCollection _bindingCollection;
        private System.ComponentModel.ISite _site;
        EventHandler disposedEventHandler;
        PropertyChangedEventHandler propertyChangedEvent;

        public Index(int index)
        {
            _value = index;
            // Each instance starts with its own BindingContext, which a host can replace through
            // the explicit interface property.
            _context = new System.Windows.Forms.BindingContext();
            _bindingCollection = new ControlBindingsCollection(this);
            _site = null;
            disposedEventHandler = null;
        }
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Assigning the current value raises nothing, so a binding that writes back an
                // unchanged number triggers no notification.
                if (value!=_value)
                {
                    _value = value;
                    if (propertyChangedEvent != null)
                        propertyChangedEvent(this,new PropertyChangedEventArgs("Value"));
                }
            }
        }

        BindingContext IBindableComponent.BindingContext
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
            }
        }

        public ControlBindingsCollection DataBindings
        {
            get { return _bindingCollection; }
        }

        /// <summary>
        /// Handlers are kept in disposedEventHandler and are invoked only when OnDisposed is
        /// called.
        /// </summary>
        public event System.EventHandler Disposed
        {
            add
            {
                disposedEventHandler += value;
            }
            remove
            {
                disposedEventHandler -= value;
            }
        }

        public ISite Site
        {
            get
            {
                return _site;
            }
            set
            {
                _site = value;
            }
        }

        protected virtual void OnDisposed(EventArgs e)
        {
            if (disposedEventHandler != null)
            {
                disposedEventHandler(this, e);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Has an empty body, so calling it releases nothing and does not raise Disposed.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Lets an Index stand wherever an int is expected; an Index holding 3 passed to an int
        /// parameter yields 3.
        /// </summary>
        public static implicit operator int(Index f)
        {
            return f._value;
        }

        /// <summary>
        /// With no bindings, an Index holding 3 prints "3"; once bindings exist, it prints the data
        /// source of the binding for Value followed by ".Value".
        /// </summary>
        public override string ToString()
        {
            if (_bindingCollection.Count == 0)
                return _value.ToString();
            else
            {
                Binding valueBinding = _bindingCollection["Value"];
                return string.Format("{0}.Value",
                    valueBinding.DataSource);
            }
        }
        /// <summary>
        /// Handlers are stored in propertyChangedEvent, which the Value setter invokes after a real
        /// change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                propertyChangedEvent += value;
            }
            remove
            {
                propertyChangedEvent -= value;
            }
        }
    }
}
