using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.ScreenMaker.Base;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    /// <summary>
    /// This class encapsulates the RapidDataBindingSource to access array items
    /// individually. It assumes that the array is either an 
    /// one or two dimension array.
    /// </summary>
    public class ArrayBindingSource : BindingSource, ISuspendable
    {
        private RapidDataBindingSource _intBindingSource;

        private ArrayItemDataObject _data;
        private List<Binding> _bindingsWired;

        // Index objects used do identify what data to retrieve
        private Index _noOfValues_A1;
        private Index _noOfValues_A2;

        /// <summary>
        /// ArrayBindingSource constructor that takes a RapidDataObject containing
        /// an array and dimentions of array to retrieve.
        /// </summary>
        /// <param name="dataObject">A RapidDataObject belonging to an array variable</param>
        public ArrayBindingSource(RapidDataObject dataObject)
            : this(dataObject, ArrayBindingSource.ConvertIndices(new int[]{-1, -1}))
        {
        }

        /// <summary>
        /// ArrayBindingSource constructor that takes a RapidDataObject containing
        /// an array and dimentions of array to retrieve.
        /// </summary>
        /// <param name="dataObject">A RapidDataObject belonging to an array variable</param>
        /// <param name="noOfItems">
        /// Identifies how many items to show.
        /// A one dimension array will only use the first index. The second index is
        /// ignored for a single dimension array.
        /// A value of -1 instructs the ArrayBindingSource to use all
        /// available values. For instance { 10, -1} indicates that all 
        /// items on the top level of a two dimension array will be used
        /// but only down to the 10th tier, thus the indices [i, 1..10] will be
        /// used.
        /// </param>
        [Obsolete("Select the indices again", true)]
        public ArrayBindingSource(RapidDataObject dataObject, int[] noOfItems)
            : this(dataObject, ArrayBindingSource.ConvertIndices(noOfItems))
        {
        }

        /// <summary>
        /// ArrayBindingSource constructor that takes a RapidDataObject containing
        /// an array and dimentions of array to retrieve.
        /// </summary>
        /// <param name="dataObject">A RapidDataObject belonging to an array variable</param>
        /// <param name="noOfItems">
        /// Identifies how many items to show.
        /// A one dimension array will only use the first index. The second index is
        /// ignored for a single dimension array.
        /// A value of -1 instructs the ArrayBindingSource to use all
        /// available values. For instance { 10, -1} indicates that all 
        /// items on the top level of a two dimension array will be used
        /// but only down to the 10th tier, thus the indices [i, 1..10] will be
        /// used.
        /// </param>
        public ArrayBindingSource(RapidDataObject dataObject, Index[] noOfItems)
        {
            // Only the task, module and variable names are taken from the given object. The
            // wrapper created here is what Data returns and what UpdateList reads.
            _data = new ArrayItemDataObject(dataObject.TaskName, dataObject.ModuleName, dataObject.VariableName, null);

            // Needed to identify changes to the array (ValueChange)
            _intBindingSource = new RapidDataBindingSource();
            // Registering the item with the internal RapidDataBindingSource is what lets RapidData
            // carry the array value. Suspending and resuming this instance is forwarded to that
            // source.
            _intBindingSource.RapidDataList.Add(_data);

            // Null or empty means "all items" in both dimensions. The setter falls back to -1 for
            // any index that is not supplied.
            NumberOfValues = noOfItems;

            _bindingsWired = new List<Binding>();

            // At design time no controller is read, so the list stays empty.
            if (!WINAPIProcess.DesignMode)
            {
                UpdateList();
            }

            // A Format handler is hooked onto every Binding added later. This is how each bound
            // property receives an array built to its own desired type.
            CurrencyManager.Bindings.CollectionChanged += new CollectionChangeEventHandler(Bindings_CollectionChanged);

            // Default to suspended
            SuspendBinding();
        }

        #region ArrayBindingSource Public Properties

        /// <summary>
        /// Returns the RapidDataObject
        /// </summary>
        public RapidDataObject Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Identifies how many items to show.
        /// A one dimension array will only use the first index. The second index is
        /// ignored for a single dimension array.
        /// A value of -1 instructs the ArrayBindingSource to use all
        /// available values. For instance { 10, -1} indicates that all 
        /// items on the top level of a two dimension array will be used
        /// but only down to the 10th tier, thus the indices [i, 1..10] will be
        /// used.
        /// </summary>
        public Index[] NumberOfValues
        {
            // A new array is built on each get, so replacing its elements does not change the
            // stored limits.
            get { return new Index[] { _noOfValues_A1, _noOfValues_A2 }; }
            set
            {
                // Reset before copying so that a shorter value never keeps an old limit. For
                // example, { 10 } gives A1 = 10 and A2 = -1.
                _noOfValues_A1 = new Index(-1);
                _noOfValues_A2 = new Index(-1);

                if (value != null && value.Length > 0)
                {
                    _noOfValues_A1 = value[0];
                    if (value.Length > 1)
                    {
                        _noOfValues_A2 = value[1];
                    }
                }
            }
        }

        #endregion

        #region BindingSource overrides that will throw exceptions

        /// <summary>
        /// No item can be added
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override int Add(object value)
        {
            // The contents mirror the RAPID array, so the list cannot be edited through the
            // BindingSource API.
            throw new InvalidOperationException("The method is not valid for this object");
        }

        /// <summary>
        /// No item can be added
        /// </summary>
        /// <returns></returns>
        public override object AddNew()
        {
            throw new InvalidOperationException("The method is not valid for this object");
        }

        /// <summary>
        /// No underlying list is kept by this class
        /// </summary>
        public override void Clear()
        {
            throw new InvalidOperationException("The method is not valid for this object");
        }

        /// <summary>
        /// No underlying list is kept by this class
        /// </summary>
        /// <param name="value"></param>
        public override void Remove(object value)
        {
            throw new InvalidOperationException("The method is not valid for this object");
        }

        /// <summary>
        /// No underlying list is kept by this class
        /// </summary>
        /// <param name="index"></param>
        public override void RemoveAt(int index)
        {
            throw new InvalidOperationException("The method is not valid for this object");
        }

        #endregion

        #region Misc. Local Methods

        /// <summary>
        /// Convert from an array of integers to an array of indices
        /// </summary>
        /// <param name="indices"></param>
        /// <returns></returns>
        static Index[] ConvertIndices(int[] indices)
        {
            List<Index> result = new List<Index>();
            // Each integer becomes one Index. For example, { -1, -1 } becomes two Index objects
            // with value -1.
            foreach (int i in indices)
            {
                result.Add(new Index(i));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Updates the underlaying data structure holding the values of the array.
        /// This method is responsible for caching the values of the RAPID array.
        /// </summary>
        internal void UpdateList()
        {
            // Change events are switched off while the list is rebuilt, so bound controls see a
            // single Reset afterwards instead of one event per item. Binding_Format also does
            // nothing while the flag is false.
            lock (List.SyncRoot)
            {
                this.RaiseListChangedEvents = false;

                // The old items are disposed before the clear, because after it they can no longer
                // be reached.
                foreach (object item in List)
                {
                    IDisposable d = item as IDisposable;
                    if (d != null)
                    {
                        d.Dispose();
                    }
                }

                List.Clear();

                // Without resolved RapidData the list stays empty, but the Reset event is still
                // raised.
                if (_data.RapidData != null)
                {
                    ArrayData array = _data.RapidData.Value as ArrayData;
                    IRapidData rd;
                    if (array.Rank == 1)
                    {
                        // RAPID array indices start at 1. A limit of 3 on a 5-element array keeps
                        // items 1..3, and -1 keeps all of them.
                        for (int a1 = 1; a1 <= array.Length; a1++)
                        {
                            if (_noOfValues_A1 == -1 || a1 <= _noOfValues_A1)
                            {
                                rd = array[a1];
                                List.Add(new ItemValue(rd, new int[] { a1 }));
                            }
                        }
                    }
                    else if (array.Rank == 2)
                    {
                        int dim2 = array.GetLength(1);

                        for (int a1 = 1; a1 <= array.GetLength(0); a1++)
                        {
                            if (_noOfValues_A1 == -1 || a1 <= _noOfValues_A1)
                            {
                                // In the two-dimension case each top-level entry holds a List of
                                // ItemValue for the second index. Its own indices then hold only
                                // the first index.
                                List<ItemValue> array2 = new List<ItemValue>();

                                for (int a2 = 1; a2 <= dim2; a2++)
                                {
                                    if (_noOfValues_A2 == -1 || a2 <= _noOfValues_A2)
                                    {
                                        rd = array[a1, a2];
                                        array2.Add(new ItemValue(rd, new int[] { a1, a2 }));
                                    }
                                }
                                List.Add(new ItemValue(array2, new int[] { a1 }));
                            }
                        }
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(string.Format("The array {0} must be a one or two dimension array", _data.VariableName));
                    }
                }

                this.RaiseListChangedEvents = true;
            }

            // This is raised after events are re-enabled and outside the lock.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, 0));
        }

        #endregion

        #region RAB value change handling

        /// <summary>
        /// Reloads the cache when the corresponding RAPID array
        /// has changed values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RapidData_ValueChanged(object sender, DataValueChangedEventArgs e)
        {
            // Any change to the array rebuilds the whole cache. No per-element update is made.
            UpdateList();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Removes the Format hook/event handler form all bindings
        /// </summary>
        private void UnWireBindingFormat()
        {
            if (_bindingsWired != null)
            {
                foreach (Binding b in _bindingsWired)
                {
                    // A new delegate with the same target and method is equal to the one added, so
                    // this removes the original handler.
                    b.Format -= new System.Windows.Forms.ConvertEventHandler(this.Binding_Format);
                }
                _bindingsWired.Clear();
            }
        }
        #endregion

        #region Binding handlers

        /// <summary>
        /// Handles Add and Remove Binding to monitor Binding.Format changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Bindings_CollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            Binding b = e.Element as Binding;
            if (e.Action == CollectionChangeAction.Add)
            {
                // The Contains check keeps a Binding from being subscribed twice if it is added
                // again.
                if (!_bindingsWired.Contains(b))
                {
                    b.Format += new System.Windows.Forms.ConvertEventHandler(this.Binding_Format);
                    _bindingsWired.Add(b);
                }
            }
            else if (e.Action == CollectionChangeAction.Remove)
            {
                if (_bindingsWired.Contains(b))
                {
                    b.Format -= new System.Windows.Forms.ConvertEventHandler(this.Binding_Format);
                    _bindingsWired.Remove(b);
                }
            }
        }

        /// <summary>
        /// Sets the value of the ConvertEventArgs.Value to a value suitable
        /// for transfering to the destination object (i.e. typically trasform enum to
        /// numeric).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Binding_Format(object sender, ConvertEventArgs e)
        {
            Type type;
            int levels;

            // While a rebuild is in progress the value is left as is.
            if (this.RaiseListChangedEvents)
            {
                if (typeof(Array).IsAssignableFrom(e.DesiredType))
                {
                    // levels sums the ranks through nested array types. int[] gives 1, int[,]
                    // gives 2 and int[][] gives 2, each with element type int.
                    GetInfoEx(e.DesiredType, out type, out levels);

                    if (levels == 1)
                    {
                        e.Value = CreateArray(this.List, type);
                    }
                    else if (levels == 2)
                    {
                        Array value = null;

                        // An empty list yields a null value.
                        if (this.List.Count > 0)
                        {
                            // A rectangular target takes its second length from the first row. For
                            // example, 3 rows of 4 give an int[3,4].
                            if (e.DesiredType.GetArrayRank() == 2)
                            {
                                for (int a1 = 0; a1 < this.List.Count; a1++)
                                {
                                    ItemValue iv = this.List[a1] as ItemValue;
                                    IList list = iv.Value as IList;

                                    if (value == null)
                                    {
                                        value = Array.CreateInstance(type, new int[] { this.List.Count, list.Count });
                                    }

                                    for (int a2 = 0; a2 < list.Count; a2++)
                                    {
                                        value.SetValue(((ItemValue)list[a2]).ParseValue(type), new int[] { a1, a2 });
                                    }
                                }

                                
                            }
                            else
                            {
                                // A jagged target gets one array per row, built with CreateArray,
                                // so each row keeps its own length.
                                for (int a1 = 0; a1 < this.List.Count; a1++)
                                {
                                    ItemValue iv = this.List[a1] as ItemValue;
                                    IList list = iv.Value as IList;

                                    Array list2 = CreateArray(list, type);

                                    if (value == null)
                                    {
                                        value = Array.CreateInstance(list2.GetType(), this.List.Count);
                                    }

                                    value.SetValue(list2, a1);
                                }
                            }
                        }
                        e.Value = value;
                    }
                    else
                    {
                        throw new ArgumentException("Only one or two dimension arrays are supported");
                    }
                }
                else
                {
                    throw new Exception();
                }
            }
        }

        private static Array CreateArray(System.Collections.IList list, Type type)
        {
            // Each element is converted with ItemValue.ParseValue. Items holding a sub-list become
            // that list's ToString text before conversion.
            Array result = Array.CreateInstance(type, list.Count);

            for (int i = 0; i < list.Count; i++)
            {
                result.SetValue(((ItemValue)list[i]).ParseValue(type), i);
            }

            return result;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up the object instance and all internal objects
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            UnWireBindingFormat();

            if (_intBindingSource != null)
            {
                _intBindingSource.Dispose();
            }

            // The ValueChanged handler is removed here as well as on suspend. Removing a handler
            // that was never added has no effect. The finalizer does not reach the controller.
            if (disposing && !WINAPIProcess.DesignMode && _data.RapidData != null)
            {
                _data.RapidData.ValueChanged -= new DataValueChangedEventHandler(RapidData_ValueChanged);
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Identifies this object instance with task, module and RAPID data name.
        /// </summary>
        /// <returns>
        /// A string with task, module and RAPID data name.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{{Rapid Data: {0}.{1}.{2}}}", _data.TaskName, _data.ModuleName, _data.VariableName);
        }

        /// <summary>
        /// Enables data binding
        /// </summary>
        /// <param name="listAccessors"></param>
        /// <returns></returns>
        public override PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // Bound controls see the properties of ItemValue, chiefly Value, and not those of the
            // BindingSource.
            return TypeDescriptor.GetProperties(typeof(ArrayBindingSource.ItemValue));
        }
        #endregion

        #region Helper methods

        private void GetInfoEx(Type type, out Type elementType, out int levels)
        {
            levels = 0;
            elementType = type;

            while (elementType.HasElementType)
            {
                levels = levels + elementType.GetArrayRank();
                elementType = elementType.GetElementType();
            }
        }

        #endregion

        #region ISuspendable Members

        /// <summary>
        /// Suspending stops reloads on array changes. It also suspends any suspendable source that
        /// the limit indices are bound to, so those sources follow this one.
        /// </summary>
        void ISuspendable.SuspendBinding()
        {
            if (_data.RapidData != null)
            {
                _data.RapidData.ValueChanged -= new DataValueChangedEventHandler(RapidData_ValueChanged);
            }
            _intBindingSource.SuspendBinding();

            // Check if there are data bindings on indices bindings
            ISuspendable suspend;
            foreach (Binding b in _noOfValues_A1.DataBindings)
            {
                suspend = b.DataSource as ISuspendable;
                if (suspend != null) { suspend.SuspendBinding(); }
            }
            foreach (Binding b in _noOfValues_A2.DataBindings)
            {
                suspend = b.DataSource as ISuspendable;
                if (suspend != null) { suspend.SuspendBinding(); }
            }
        }

        /// <summary>
        /// The resume steps mirror SuspendBinding. Because the constructor ends suspended, no
        /// ValueChanged reload happens until this is called; resuming reloads the list, so it
        /// shows the array as it is now.
        /// </summary>
        void ISuspendable.ResumeBinding()
        {
            if (_data.RapidData != null)
            {
                _data.RapidData.ValueChanged += new DataValueChangedEventHandler(RapidData_ValueChanged);
            }
            UpdateList();
            _intBindingSource.ResumeBinding();

            // Check if there are data bindings on indices bindings
            ISuspendable suspend;
            foreach (Binding b in _noOfValues_A1.DataBindings)
            {
                suspend = b.DataSource as ISuspendable;
                if (suspend != null) { suspend.ResumeBinding(); }
            }
            foreach (Binding b in _noOfValues_A2.DataBindings)
            {
                suspend = b.DataSource as ISuspendable;
                if (suspend != null) { suspend.ResumeBinding(); }
            }
        }

        #endregion

        #region ItemValue
        /// <summary>
        /// Holds a single value of a RAPID array, that may contain 
        /// value types, elementary types, record values and strings.
        /// </summary>
        class ItemValue
        {
            private object _value;
            private int[] _indices;

            /// <summary>
            /// Creates a new instance of ItemValue
            /// </summary>
            /// <param name="value"></param>
            /// <param name="indices"></param>
            public ItemValue(IRapidData value, int[] indices)
            {
                _value = ApplicationVariable.CreateIRapidData(value.GetType(), value);
                _indices = indices;
            }

            /// <summary>
            /// Creates a new instance of ItemValue, containing a 
            /// substructure of ItemValues and secondary dimension for
            /// two dimensional arrays.
            /// </summary>
            /// <param name="value">ItemValues substructure</param>
            /// <param name="indices">Array dimension</param>
            public ItemValue(List<ItemValue> value, int[] indices)
            {
                _value = value;
                _indices = indices;
            }

            /// <summary>
            /// Returns the value
            /// </summary>
            public object Value
            {
                get
                {
                    return _value;
                }
            }

            /// <summary>
            /// Parses the value according to the type specified.
            /// </summary>
            /// <param name="type"></param>
            /// <returns>
            /// The value in the correct type.
            /// </returns>
            public object ParseValue(Type type)
            {
                // RAPID strings go through ConvertStringFromRAB. All other values go through their
                // ToString text.
                if (type == typeof(string))
                {
                    if (_value is string || _value is DRAVEVIO.Robotics.Controllers.RapidDomain.String)
                        return SingleBindingSource.ConvertStringFromRAB(_value);
                }
                // A null value becomes an empty string. Convert.ChangeType then throws a
                // FormatException for numeric types, and that exception reaches Binding_Format.
                return Convert.ChangeType((_value == null)? string.Empty : _value.ToString(), type, null);
            }
        }
        #endregion
    }
}
