/*
 * Exposes one element of a RAPID array, chosen by a set of Index objects, as a bindable string
 * Value. The controller data handle is fetched lazily on first access: Init invokes the base
 * class's InitRapidDataObject through reflection and then reads its private _rapidData field.
 * Reads go through ReadItem at the current index numbers. Writes refill a cached element object
 * from text and pass it to WriteItem. A property change on any unsited Index is raised as a
 * PropertyChanged for Value, so bound controls re-read the element when an index moves. Dispose
 * removes those handlers again.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    /// <summary>
    /// Represents an ArrayItemDataObject.
    /// </summary>
    [Serializable()]
    internal class ArrayItemDataObject : RapidDataObject, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        /// The indices.
        /// </summary>
        private readonly Index[] _indices;

        /// <summary>
        /// The rapid data.
        /// </summary>
        private RapidData _rapidData;

        /// <summary>
        /// The base data.
        /// </summary>
        private IRapidData _baseData;

        /// <summary>
        /// Reflection handles are cached once per type and shared by all instances; the first
        /// constructor call fills them.
        /// </summary>
        private static FieldInfo _rapidDataField;

        private static MethodInfo _initMethod;

        #endregion

        #region Constructors and Destructors

        static ArrayItemDataObject()
        {
            _rapidDataField = null;
            _initMethod = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayItemDataObject"/> class.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="module">The module.</param>
        /// <param name="var">The var.</param>
        /// <param name="indices">The indices.</param>
        public ArrayItemDataObject(string task, string module, string var, Index[] indices)
            : base(task, module, var)
        {
            _indices = indices;
            // Only indices without a Site get a handler; Dispose applies the same test when
            // removing them.
            if (_indices != null)
            {
                foreach (Index index in _indices)
                {
                    if (index.Site == null)
                    {
                        index.PropertyChanged += Index_PropertyChanged;
                    }
                }
            }

            _rapidData = null;
            _baseData = null;
            // The lookups include non-public instance members because both targets belong to the
            // base class.
            if (_rapidDataField == null)
            {
                _rapidDataField = typeof(RapidDataObject).GetField("_rapidData", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            }
            if (_initMethod == null)
            {
                _initMethod = typeof(RapidDataObject).GetMethod("InitRapidDataObject", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// The value of the item.
        /// </summary>
        public string Value
        {
            get
            {
                Init();
                // Reads the element at the current indices, e.g. indices with values 2 and 3 call
                // ReadItem with {2, 3}, and returns its text.
                return _rapidData.ReadItem(IndicesNumbers).ToString();
            }
            set
            {
                Init();
                // The cached element parses the text, then is written at the indices current now,
                // which may differ from the ones used when it was first read.
                _baseData.FillFromString(value);
                _rapidData.WriteItem(_baseData, IndicesNumbers);
            }
        }

        /// <summary>
        /// The indices.
        /// </summary>
        public Index[] Indices
        {
            get
            {
                return _indices;
            }
        }

        /// <summary>
        /// The indices numbers.
        /// </summary>
        public int[] IndicesNumbers
        {
            get
            {
                // Relies on Index converting implicitly to int; the result keeps the order of the
                // indices array.
                int[] nums = new int[_indices.Length];
                int count = 0;
                foreach (Index index in _indices)
                {
                    nums[count++] = index;
                }
                return nums;
            }
        }

        /// <summary>
        /// The rapid data.
        /// </summary>
        internal RapidData RapidData
        {
            get
            {
                Init();
                return _rapidData;
            }
        }

        #endregion

        #region Methods and Destructors

        /// <summary>
        /// The index_ property changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Index_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any subscribed index is reported as a change of Value, since
            // moving an index changes which element Value reads.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Value"));
            }
        }

        /// <summary>
        /// The init.
        /// </summary>
        private void Init()
        {
            // After the first success _rapidData is no longer null, so the reflective
            // initialisation runs once per instance.
            if (_rapidData == null)
            {
                try
                {
                    // Must run before the field is read, because the base initializer is what
                    // fills _rapidData.
                    _initMethod.Invoke(this, null);
                    _rapidData = _rapidDataField.GetValue(this) as RapidData;
                }
                catch (Exception ex)
                {
                    // Any failure of the two reflective calls, including an exception thrown by
                    // the initializer, surfaces as ArgumentException naming task and module, with
                    // the cause kept as inner exception.
                    throw new ArgumentException(
                        string.Format("Rapid Data: '{0}.{1}' was not found in the system", TaskName, ModuleName), ex);
                }
            }
            if (_baseData == null && _indices != null)
            {
                _baseData = _rapidData.ReadItem(IndicesNumbers);
            }
        }

        #endregion

        /// <summary>
        /// Explicit implementation, so it runs only when called through IDisposable.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_indices != null)
            {
                foreach (Index index in _indices)
                {
                    if (index.Site == null)
                    {
                        index.PropertyChanged -= Index_PropertyChanged;
                    }
                }
            }
        }
    }
}
