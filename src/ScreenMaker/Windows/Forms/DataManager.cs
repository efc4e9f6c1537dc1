/*
 * Shares one controller connection and one RapidData or Signal object per scope string among the
 * WinForms controls that ask for them. GetRapidData and GetSignal create the controller lazily,
 * look up or create a wrapper keyed by the scope, and register the calling control as an owner.
 * When every registered owner of a wrapper has been disposed, the wrapper disposes its object and
 * raises Disposed. Object_Disposed then drops the wrapper from the shared dictionary and, once the
 * dictionary is empty, disposes the controller, so the next request creates a new one.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.DataBinding;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    /// <summary>
    /// Has only static members and holds no instance state.
    /// </summary>
    public abstract class DataManager
    {
        /// <summary>
        /// Base wrapper that tracks owning controls and raises Disposed only when the last owner
        /// goes away; subclasses release their controller object in OnDisposed, which runs before
        /// Disposed is raised.
        /// </summary>
        private abstract class DataEx
        {
            public event EventHandler Disposed;
            protected abstract void OnDisposed();
            /// <summary>
            /// Holds hash codes of registered owners rather than the controls themselves, one entry
            /// per distinct hash code.
            /// </summary>
            private List<int> _registerIDs;
            private string _dataScope;

            public string DataScope
            {
                get { return _dataScope; }
            }

            protected DataEx(string dataScope)
            {
                _registerIDs = new List<int>();
                _dataScope = dataScope;
            }
            /// <summary>
            /// Repeated calls for the same control subscribe to its Disposed event only once,
            /// because the containment check blocks a second handler and a second entry.
            /// </summary>
            public void RegisterOwner(Control ownerID)
            {
                if (!_registerIDs.Contains(ownerID.GetHashCode()))
                {
                    ownerID.Disposed += OwnerID_Disposed;
                    _registerIDs.Add(ownerID.GetHashCode());
                }
            }
            /// <summary>
            /// Removing the sender's hash code and then testing for zero means a wrapper with two
            /// owners survives the first owner's disposal and releases its object only on the
            /// second.
            /// </summary>
            void OwnerID_Disposed(object sender, EventArgs e)
            {
                _registerIDs.Remove(sender.GetHashCode());
                if (_registerIDs.Count == 0)
                {
                    OnDisposed();
                    if (Disposed != null)
                        Disposed(this, EventArgs.Empty);
                }
            }
        }

        private class RapidDataEx : DataEx
        {
            RapidData _rapidData;
            internal RapidDataEx(string dataScope, RapidData rapidData)
                : base(dataScope)
            {
                _rapidData = rapidData;
            }
            public RapidData RapidDataInt
            {
                get { return _rapidData; }
            }

            protected override void OnDisposed()
            {
                _rapidData.Dispose();
            }
        }

        private class SignalEx : DataEx
        {
            Signal _signal;
            internal SignalEx(string dataScope, Signal signal)
                : base(dataScope)
            {
                _signal = signal;
            }
            public Signal SignalInt
            {
                get { return _signal; }
            }

            protected override void OnDisposed()
            {
                _signal.Dispose();
            }
        }


        /// <summary>
        /// Shared by all calls and guarded by locking this dictionary; keys are the full scope
        /// strings passed in.
        /// </summary>
        static Dictionary<string, DataEx> _data;
        /// <summary>
        /// Null until the first request, and null again after the last cached wrapper is released.
        /// </summary>
        static Controller _controller;
        static DataManager()
        {
            _data = new Dictionary<string, DataEx>();
            _controller = null;
        }

        /// <summary>
        /// Runs in the chain started by a control's Disposed event and takes the same lock as the
        /// getters, so removal and controller disposal do not interleave with a lookup.
        /// </summary>
        private static void Object_Disposed(object sender, EventArgs e)
        {
            lock (_data)
            {
                _data.Remove(((DataEx)sender).DataScope);
                if (_data.Count == 0)
                {
                    _controller.Dispose();
                    _controller = null;
                }
            }
        }

        /// <summary>
        /// Converts through the value's string form, so the int 5 converted to typeof(double)
        /// becomes "5" and then 5.0.
        /// </summary>
        public static object ConvertValue(object value, Type conversionType)
        {
            return System.Convert.ChangeType(value.ToString(), conversionType);
        }


        /// <summary>
        /// Several controls that request the same scope get the same RapidData instance, and each
        /// of them is added as an owner.
        /// </summary>
        public static RapidData GetRapidData(Control ownerID, string dataScope)
        {
            if (!dataScope.StartsWith("RAPID/"))
            {
                throw new System.ArgumentException("Must start with RAPID", dataScope);
            }
            string[] split = dataScope.Split('/');
            DataManager.RapidDataEx rapidDataEx;
            RapidData retVal;
            lock (_data)
            {
                if (_controller == null)
                {
                    _controller = new Controller();
                }
                if (_data.ContainsKey(dataScope))
                {
                    rapidDataEx = _data[dataScope] as DataManager.RapidDataEx;
                }
                else
                {
                    // "RAPID/reg1" splits into two parts and looks up reg1 by name alone;
                    // "RAPID///reg1" splits into RAPID, empty, empty, reg1 and also uses only the
                    // name; "RAPID/T_ROB1/user/reg1" passes task, module and name.
                    if (split.Length == 2)
                    {
                        rapidDataEx = new RapidDataEx(dataScope,
                            _controller.Rapid.GetRapidData(split[1]));
                    }
                    else if ((split[1] == string.Empty) && (split[2] == string.Empty))
                    {
                        rapidDataEx = new RapidDataEx(dataScope,
                            _controller.Rapid.GetRapidData(split[3]));
                    }
                    else
                    {
                        rapidDataEx = new RapidDataEx(dataScope,
                            _controller.Rapid.GetRapidData(split[1], split[2], split[3]));
                    }
                    // The handler is attached only when the wrapper is first cached, so releasing
                    // the wrapper removes its dictionary entry exactly once.
                    rapidDataEx.Disposed += new EventHandler(Object_Disposed);
                    _data.Add(dataScope, rapidDataEx);
                }
                rapidDataEx.RegisterOwner(ownerID);
                retVal = rapidDataEx.RapidDataInt;
            }
            return retVal;
        }


        /// <summary>
        /// Follows the same caching and owner registration as GetRapidData, but for I/O signals.
        /// </summary>
        public static Signal GetSignal(Control ownerID, string signalScope)
        {
            if (!signalScope.StartsWith("IOSYSTEM/SIGNALS/"))
            {
                throw new System.ArgumentException("Must start with IOSYSTEM/SIGNALS/", signalScope);
            }
            string[] split = signalScope.Split('/');
            DataManager.SignalEx signalEx;
            Signal retVal;
            lock (_data)
            {
                if (_controller == null)
                {
                    _controller = new Controller();
                }
                if (_data.ContainsKey(signalScope))
                {
                    signalEx = _data[signalScope] as DataManager.SignalEx;
                }
                else
                {
                    // For "IOSYSTEM/SIGNALS/di1" the split yields IOSYSTEM, SIGNALS and di1, so
                    // the signal name is the third part.
                    signalEx = new SignalEx(signalScope, _controller.IOSystem.GetSignal(split[2]));
                    signalEx.Disposed += new EventHandler(Object_Disposed);
                    _data.Add(signalScope, signalEx);
                }
                signalEx.RegisterOwner(ownerID);
                retVal = signalEx.SignalInt;
            }
            return retVal;
        }
    }
}
