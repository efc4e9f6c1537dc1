/*
 * An exception that carries the name of the data item being bound and a code for the kind of
 * binding step that failed, in addition to the usual message and optional inner exception. Each
 * constructor sets both values through the public properties, which stay writable afterwards.
 */
using System;

namespace DRAVEVIO.Robotics.ProductionScreen
{
    public class WidgetBindingException : Exception
    {
        private string _widgetDataName;
        private ErrorCodes _errorCode;

        /// <summary>
        /// Undefined is the enum's zero value, so it is what an unset ErrorCode field holds.
        /// </summary>
        public enum ErrorCodes
        {
            Undefined,
            BindingGeneral,
            BindingParseSignal,
            BindingSignalNotFound,
            BindingParseRapidData,
            BindingRapidDataNotFound,
        }


        #region Constructors
    public WidgetBindingException(string dataName, ErrorCodes code, string message, Exception inner)
      : base(message, inner)
    {
      DataName = dataName;
      ErrorCode = code;
    }
    public WidgetBindingException(string dataName, ErrorCodes code, string message)
      : base(message)
    {
        DataName = dataName;
        ErrorCode = code;
    }
    /// <summary>
    /// Uses Exception's parameterless constructor, so Message is the default text supplied by
    /// Exception.
    /// </summary>
    public WidgetBindingException(string dataName, ErrorCodes code)
      : base()
    {
        DataName = dataName;
        ErrorCode = code;
    }
    #endregion

        #region Properties
        public string DataName
        {
            get
            {
                return _widgetDataName;
            }
            set
            {
                _widgetDataName = value;
            }
        }

        
        public ErrorCodes ErrorCode
        {
            set
            {
                _errorCode = value;

            }
            get
            {
                return _errorCode;
            }

        }
        #endregion

    }


}
