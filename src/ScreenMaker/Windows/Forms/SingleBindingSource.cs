/*
 * Wraps exactly one RapidDataObject or SignalObject in a BindingSource so a control property can
 * bind to it. The outer source chains to an inner RapidDataBindingSource or SignalBindingSource
 * holding that object, and every list-editing override throws, keeping the list at one item. Each
 * Binding that joins the currency manager gets Format and Parse handlers that strip enclosing
 * quotes from RAPID strings, build RAPID string, robtarget or jointtarget values from text, and
 * map text to bool. Instances start suspended. The explicit ISuspendable methods suspend or resume
 * the inner source and, for an array item, the sources bound to its Index components.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    /// <summary>
    /// This class uses a single data object as its data source.
    /// The method ToString is overriden so that the <see cref="IndustrialTextBox"/> 
    /// can identify the rapid data source.
    /// </summary>
    public class SingleBindingSource : BindingSource, ISuspendable
    {
        /// <summary>
        /// This <see cref="BindingSource"/> is used at the <see cref="IBindableComponent"/> level
        /// using the current class <see cref="SingleBindingSource"/> as a DataSource
        /// </summary>
        private readonly BindingSource _intBindingSource;
        /// <summary>
        /// The data used to construct the <see cref="SingleBindingSource"/>
        /// </summary>
        private readonly object _data;
        /// <summary>
        /// Keep track of the <see cref="Binding"/>s that are attached to the current class.
        /// This collection is used to detach the event handler when this instance is disposed.
        /// </summary>
        private List<Binding> _bindingsWired;

        /// <summary>
        /// Handle to the base class's private _rapidData field, looked up on the first Format call
        /// that needs the RAPID data type.
        /// </summary>
        private static FieldInfo _rapidDataField;

        /// <summary>
        /// Lower-case RAPID type name; empty means not yet resolved.
        /// </summary>
        private string _dataType;

        static SingleBindingSource()
        {
            _rapidDataField = null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="data"></param>
        private SingleBindingSource(object data)
        {
            _data = data;
            _dataType = string.Empty;

            // The public constructors pass only a RapidDataObject (possibly an
            // ArrayItemDataObject) or a SignalObject, so one of these branches sets the inner
            // source.
            if (data is RapidDataObject)
            {
                RapidDataBindingSource sri = new RapidDataBindingSource();
                sri.RapidDataList.Add(data as RapidDataObject);
                _intBindingSource = sri;
            }
            else if (data is SignalObject)
            {
                SignalBindingSource ssi = new SignalBindingSource();
                ssi.Signals.Add(data as SignalObject);
                _intBindingSource = ssi;
            }

            // The inner source is given the data's runtime type, so BindingSource exposes that
            // type's properties for binding.
            _intBindingSource.DataSource = data.GetType();
            // Chains this source to the inner one; Count and the indexer then read through the
            // inner list.
            DataSource = _intBindingSource;

            // If the chained list is still empty, the item is added through base.Add, because this
            // class's Add override always throws.
            if (Count == 0)
            {
                base.Add(data);
            }

            _bindingsWired = new List<Binding>();
            // Every Binding added later to this source's currency manager gets Binding_Format and
            // Binding_Parse attached in Bindings_CollectionChanged.
            CurrencyManager.Bindings.CollectionChanged += Bindings_CollectionChanged;

            // Resolves to BindingSource.SuspendBinding, because the ISuspendable methods are
            // explicit implementations; the instance starts suspended.
            SuspendBinding();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="signalObject"></param>
        public SingleBindingSource(SignalObject signalObject)
            : this((object)signalObject)
        {
        }

        /// <summary>
        /// This constructor can be used for Data Objects that need to be indexed as single objects
        /// </summary>
        /// <seealso cref="ArrayItemDataObject"/>
        /// <param name="dataObject"></param>
        public SingleBindingSource(RapidDataObject dataObject)
            : this((object)dataObject)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="indices"></param>
        [Obsolete("Select the indices again", true)]
        public SingleBindingSource(RapidDataObject dataObject, int[] indices)
            : this((object)CheckIfArray(dataObject, indices))
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="indices"></param>
        public SingleBindingSource(RapidDataObject dataObject, Index[] indices)
            : this((object)CheckIfArray(dataObject, indices))
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public object Data
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        public Index[] Indices
        {
            get
            {
                // Only an array item carries indices; plain RAPID data and signals give null.
                if (_data is ArrayItemDataObject)
                {
                    return ((ArrayItemDataObject)_data).Indices;
                }
                return null;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public override object this[int index]
        {
            get
            {
                // Reads from the inner source, which holds the single data object.
                return ((BindingSource)DataSource)[index];
            }
            set
            {
                // Writing an item is refused, as are all list edits here.
                throw new InvalidOperationException("The method is not valid for this object");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="indices"></param>
        /// <returns></returns>
        [Obsolete("To be removed when the constructor that uses this method is removed")]
        private static RapidDataObject CheckIfArray(RapidDataObject dataObject, int[] indices)
        {
            // Each integer becomes a new Index before the Index overload is called; null indices
            // return the object unchanged.
            if (indices != null)
            {
                List<Index> containerIndex = new List<Index>();
                foreach (int i in indices)
                {
                    containerIndex.Add(new Index(i));
                }
                return CheckIfArray(dataObject, containerIndex.ToArray());
            }
            return dataObject;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="indices"></param>
        /// <returns></returns>
        private static RapidDataObject CheckIfArray(RapidDataObject dataObject, Index[] indices)
        {
            if (indices != null)
            {
                // Only the task, module and variable names of the given object carry over into the
                // new ArrayItemDataObject; the passed Index array is shared, not copied.
                return new ArrayItemDataObject(dataObject.TaskName, dataObject.ModuleName, dataObject.VariableName, indices);
            }
            return dataObject;
        }

        /// <summary>
        /// 
        /// </summary>
        private void UnWireBindingFormat()
        {
            // Called from Dispose; the list is emptied after the handlers are removed, so they are
            // not detached twice.
            if (_bindingsWired != null)
            {
                foreach (Binding b in _bindingsWired)
                {
                    b.Format -= Binding_Format;
                    b.Parse -= Binding_Parse;
                }
                _bindingsWired.Clear();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Bindings_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
        {
            Binding b = e.Element as Binding;
            if (e.Action == System.ComponentModel.CollectionChangeAction.Add)
            {
                // The Contains check keeps a binding added twice from getting two handler pairs;
                // on Remove, only bindings this list tracks are detached.
                if (!_bindingsWired.Contains(b))
                {
                    b.Format += Binding_Format;
                    b.Parse += Binding_Parse;
                    _bindingsWired.Add(b);
                }
            }
            else if (e.Action == System.ComponentModel.CollectionChangeAction.Remove)
            {
                if (_bindingsWired.Contains(b))
                {
                    b.Format -= Binding_Format;
                    b.Parse -= Binding_Parse;
                    _bindingsWired.Remove(b);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Binding_Parse(object sender, ConvertEventArgs e)
        {
            // Parse runs when a control value is pushed back to the data; only string targets are
            // converted.
            if (e.DesiredType == typeof(string))
            {
                if (e.Value is Controllers.RapidDomain.String)
                {
                    // A RAPID string loses its enclosing quotes, e.g. "abc" in quotes becomes abc.
                    // Any other non-null value becomes its ToString text, and null stays null.
                    e.Value = ConvertStringFromRAB(e.Value);
                }
                else if (e.Value != null)
                {
                    e.Value = e.Value.ToString();
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Binding_Format(object sender, ConvertEventArgs e)
        {
            // Format runs when a data value is pushed to the control; the branch is chosen by the
            // type of the control property.
            if (e.DesiredType == typeof(string))
            {
                if (e.Value is string)
                {
                    // Quoted text from the controller is shown without its enclosing quotes.
                    e.Value = ConvertStringFromRAB(e.Value);
                }
            }
            else if (e.DesiredType == typeof(object))
            {
                if (_data is RapidDataObject)
                {
                    // The type name is read once, through reflection on the base class's private
                    // _rapidData field, and cached in lower case. Comparisons below therefore
                    // match string, robtarget and jointtarget in any casing.
                    if (_dataType.Length == 0)
                    {
                        if (_rapidDataField == null)
                        {
                            _rapidDataField = typeof(RapidDataObject).GetField("_rapidData", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                        }
                        RapidData rd = _rapidDataField.GetValue(_data) as RapidData;
                        _dataType = rd.DataType.Name.ToLower();
                    }
                    // Only these three type names are converted; any other type, or a null value,
                    // leaves e.Value as it is.
                    if (_dataType.Length != 0 && e.Value != null)
                    {
                        if (_dataType == "string")
                        {
                            // Text is wrapped as a RAPID string; robtarget and jointtarget values
                            // are instead built by parsing the text with FillFromString.
                            e.Value = new Controllers.RapidDomain.String(e.Value.ToString());
                        }
                        else if (_dataType == "robtarget")
                        {
                            RobTarget rt = new RobTarget();
                            rt.FillFromString(e.Value.ToString());
                            e.Value = rt;
                        }
                        else if (_dataType == "jointtarget")
                        {
                            JointTarget jt = new JointTarget();
                            jt.FillFromString(e.Value.ToString());
                            e.Value = jt;
                        }
                    }
                }
            }
            else if (e.DesiredType == typeof(bool))
            {
                // A null value leaves e.Value unchanged; any other value ends as a bool.
                bool boolValue = false;
                if (e.Value != null)
                {
                    string valueString = e.Value.ToString().ToUpper();
                    // Trace: "True" or "TRUE" gives true, "false" gives false, "1" gives true, and
                    // "0" or any other text such as "yes" gives false.
                    if (string.Compare(valueString, bool.TrueString, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        boolValue = true;
                    }
                    if (string.Compare(valueString, bool.FalseString, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        boolValue = false;
                    }
                    else if (valueString == "1")
                    {
                        boolValue = true;
                    }
                    else if (valueString == "0")
                    {
                        boolValue = false;
                    }
                    e.Value = boolValue;
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        internal static string ConvertStringFromRAB(object original)
        {
            // Strips one pair of enclosing double quotes: a 7-character value that starts and ends
            // with a quote keeps its 5 inner characters. A lone quote character (length 1) is
            // returned as it is, and null gives an empty string.
            if (original != null)
            {
                string value = original.ToString();
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                {
                    return value.Substring(1, value.Length - 2);
                }
                return value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Get the <see cref="ISuspendable"/> objetcs from the <see cref="Binding"/>s of each index
        /// </summary>
        /// <param name="indices"></param>
        /// <returns></returns>
        private static IList<ISuspendable> GetBindingSources(Index[] indices)
        {
            List<ISuspendable> list = new List<ISuspendable>();
            // The foreach casts each Index to IBindableComponent. The data source of every binding
            // on it that implements ISuspendable is collected, and duplicates are kept.
            foreach (IBindableComponent bindable in indices)
            {
                foreach (Binding binding in bindable.DataBindings)
                {
                    ISuspendable s = binding.DataSource as ISuspendable;
                    if (s != null)
                    {
                        list.Add(s);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Format and Parse handlers are detached before anything is disposed.
            UnWireBindingFormat();
            // The inner source and the data object are each disposed in their own guard, so a
            // failure in one neither stops the other nor skips base.Dispose.
            try
            {
                IDisposable myDataSource = DataSource as IDisposable;
                if (myDataSource != null)
                {
                    myDataSource.Dispose();
                }
            }
            catch { }
            try
            {
                IDisposable disposableData = _data as IDisposable;
                if (disposableData != null)
                {
                    // For an ArrayItemDataObject this removes its handlers from the Index objects.
                    disposableData.Dispose();
                }
            }
            catch { }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public override int Add(object value)
        {
            // Add, AddNew, Clear, Remove and RemoveAt all throw, keeping the list at its single
            // item; the constructor uses base.Add instead.
            throw new InvalidOperationException("The method is not valid for this object");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public override object AddNew()
        {
            throw new InvalidOperationException("The method is not valid for this object");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public override void Clear()
        {
            throw new InvalidOperationException("The method is not valid for this object");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public override void Remove(object value)
        {
            throw new InvalidOperationException("The method is not valid for this object");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public override void RemoveAt(int index)
        {
            throw new InvalidOperationException("The method is not valid for this object");
        }

        /// <summary>
        /// Overriden to differentiate between <see cref="RapidDataObject"/> and <see cref="SignalObject"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Examples of the result: {Rapid Data: task.module.var}, {Rapid Data: var} when task
            // and module are both empty, {Rapid Data: task.module.var{i,j}} for an array item, and
            // {Signal: name}. The doubled braces in the format strings produce literal braces.
            RapidDataObject dataObject = _data as RapidDataObject;
            if (dataObject != null)
            {
                System.Text.StringBuilder indices = new System.Text.StringBuilder();
                ArrayItemDataObject arrayItem = dataObject as ArrayItemDataObject;
                // At most three indices are written, each as the Index object's own ToString text.
                if (arrayItem != null && arrayItem.IndicesNumbers != null && 0 < arrayItem.IndicesNumbers.Length)
                {
                    indices.Append("{");
                    indices.Append(arrayItem.Indices[0].ToString());
                    if (1 < arrayItem.Indices.Length)
                    {
                        indices.AppendFormat(null, ",{0}", arrayItem.Indices[1]);
                    }
                    if (2 < arrayItem.IndicesNumbers.Length)
                    {
                        indices.AppendFormat(null, ",{0}", arrayItem.Indices[2]);
                    }
                    indices.Append("}");
                }
                if (dataObject.TaskName == string.Empty && dataObject.ModuleName == string.Empty)
                {
                    return string.Format("{{Rapid Data: {0}{1}}}", dataObject.VariableName, indices.ToString());
                }
                return string.Format("{{Rapid Data: {0}.{1}.{2}{3}}}",
                    dataObject.TaskName, dataObject.ModuleName, dataObject.VariableName, indices.ToString());
            }
            SignalObject signalObject = _data as SignalObject;
            if (signalObject != null)
            {
                return string.Format("{{Signal: {0}}}", signalObject.Name);
            }
            return base.ToString();
        }

        #region ISuspendable Members

        /// <summary>
        /// 
        /// </summary>
        void ISuspendable.SuspendBinding()
        {
            // For RAPID data the inner source is suspended, and for an array item so is every
            // ISuspendable source bound to its Index components. A signal source only suspends
            // itself.
            if (DataSource is RapidDataBindingSource)
            {
                ((RapidDataBindingSource)DataSource).SuspendBinding();

                ArrayItemDataObject itemData = Data as ArrayItemDataObject;
                if (itemData != null)
                {
                    foreach (ISuspendable suspendable in GetBindingSources(itemData.Indices))
                    {
                        suspendable.SuspendBinding();
                    }
                }
            }
            else if (DataSource is SignalBindingSource)
            {
                ((SignalBindingSource)DataSource).SuspendBinding();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        void ISuspendable.ResumeBinding()
        {
            // Mirrors SuspendBinding: the inner source resumes first, then the index sources of an
            // array item.
            if (DataSource is RapidDataBindingSource)
            {
                ((RapidDataBindingSource)DataSource).ResumeBinding();

                ArrayItemDataObject itemData = Data as ArrayItemDataObject;
                if (itemData != null)
                {
                    foreach (ISuspendable suspendable in GetBindingSources(itemData.Indices))
                    {
                        suspendable.ResumeBinding();
                    }
                }
            }
            else if (DataSource is SignalBindingSource)
            {
                ((SignalBindingSource)DataSource).ResumeBinding();
            }
        }

        #endregion
    }
}
