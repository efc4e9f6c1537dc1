/*
 * A module-level attribute that stores three free strings (an assembly, a type and an about text)
 * and exposes them as read-write properties. AttributeUsage allows at most one of these per
 * module.
 */
using System;

namespace DRAVEVIO.Robotics.ProductionScreen
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false)]
    public class WidgetScreenFormAttribute : Attribute 
    {
        string _assembly;
        string _type;
        string _about;
        public string Assembly
        {
            get { return _assembly; }
            set { _assembly = value; }
        }
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public string About
        {
            get { return _about; }
            set { _about = value; }
        }
        /// <summary>
        /// Chains to the full constructor, so all three values start as empty strings rather than
        /// null.
        /// </summary>
        public WidgetScreenFormAttribute()
            : this(string.Empty, string.Empty, string.Empty)
        { }
        public WidgetScreenFormAttribute(string assembly, string type, string about)
        {
            _assembly = assembly;
            _type = type;
            _about = about;
        }
    }

}
