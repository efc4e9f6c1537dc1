namespace DRAVEVIO.Robotics.ScreenMaker.Base
{
  using System;
  using System.Collections.Generic;
  using System.Collections;
  using System.ComponentModel;
  using System.Reflection;
  using DRAVEVIO.Robotics.Controllers.RapidDomain;

  /// <summary>
  /// Defines an application variable owned by a user task
  /// </summary>
  public class ApplicationVariable : IApplicationVariable, INotifyPropertyChanged, ICustomTypeDescriptor
  {
    /// <summary>
    /// Holds the variable name
    /// </summary>
    private string _name;

    /// <summary>
    /// Holds the rapid data. This can be initialized after the TPU acceptes the task
    /// </summary>
    private object _value;

    /// <summary>
    /// Holds the variable type set at initialization time
    /// </summary>
    private Type _type;

    /// <summary>
    /// Shared parent properties
    /// </summary>
    private static PropertyDescriptorCollection _sharedParentProperties;

    /// <summary>
    ///  Holds the variable propertie
    /// </summary>
    private List<PropertyDescriptor> _cachedProperties;

    /// <summary>
    /// Occurs when a property value changes.
    /// need for binding
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Variable class properties
    /// </summary>
    static ApplicationVariable()
    {
      // Builds one throwaway instance through the private constructor and reads its properties
      // with custom type description bypassed. Calling this class's own GetProperties here would
      // iterate the shared collection while it is still null.
      _sharedParentProperties = System.ComponentModel.TypeDescriptor.GetProperties(new ApplicationVariable(), true);
    }

    /// <summary>
    /// hide constructor - it's for internal usage
    /// </summary>
    private ApplicationVariable()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ApplicationVariable"/> class. 
    /// </summary>
    /// <param name="name">Application variable name</param>
    /// <param name="type">Application variable type</param>
    private ApplicationVariable(string name, Type type)
    {
      _name = name;
      _value = null;
      // A null type falls back to Object, and ConvertValue then stores every value unchanged.
      if (type == null)
      {
        _type = typeof(Object);
      }
      else
      {
        _type = type;
      }

      _cachedProperties = null;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ApplicationVariable"/> class. 
    /// </summary>
    /// <param name="name">Application variable name</param>
    /// <param name="initValue">Application variable value</param>
    /// <param name="baseType">Application variable type</param>
    public ApplicationVariable(string name, object initValue, Type baseType)
      : this(name, baseType)
    {
      // ConvertValue returns null when conversion fails, so a bad initial value leaves the
      // variable null instead of throwing.
      _value = this.ConvertValue(initValue);
    }

    /// <summary>
    /// Gets the variable name
    /// </summary>
    public virtual string Name
    {
      get
      {
        return _name;
      }
    }

    /// <summary>
    /// Gets the variable type
    /// </summary>
    public virtual Type Type
    {
      get
      {
        return _type;
      }
    }

    /// <summary>
    /// Sets/Gets the value
    /// </summary>
    public virtual object Value
    {
      get
      {
        return _value;
      }

      set
      {
        object newValue = value;
        // Null skips conversion and is stored as null. A value that does not convert keeps the
        // old one.
        if (value != null)
        {
          newValue = this.ConvertValue(value) ?? _value;
        }

        // Change is judged on display strings. For an Int32 variable holding 5, assigning "5"
        // converts to 5, prints the same and raises nothing. Null and an empty string both print
        // as "".
        string strNewValue = ApplicationVariable.GetStringValue(newValue);
        string strValue = ApplicationVariable.GetStringValue(_value);

        if ((strNewValue != strValue) && (!_type.Equals(newValue)))
        {
          // Only a changed string form stores the value and raises PropertyChanged for "Value",
          // which data binding listens to.
          _value = newValue;
          this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Value"));
        }
      }
    }

    /// <summary>
    /// Converts the variable value to the target type value
    /// </summary>
    /// <param name="value">original value to be converted</param>
    /// <returns>target type value</returns>
    private object ConvertValue(object value)
    {
      // Any exception during conversion yields null, e.g. "abc" into an Int32 variable.
      try
      {
        if (_type == typeof(object))
        {
          return value;
        }
        else if (typeof(IRapidData).IsAssignableFrom(_type))
        {
          return ApplicationVariable.CreateIRapidData(_type, value);
        }
        else
        {
          // With a null format provider, Convert.ChangeType uses the current culture, so parsing
          // "1.5" into Double depends on the decimal separator.
          return Convert.ChangeType(value, _type, null);
        }
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Gets the string value corresponding to an IRapidData value.
    /// The value of a String variable is returned without enclosing quotation characters
    /// </summary>
    /// <param name="value">value to convert</param>
    /// <returns>string representation of the value</returns>
    internal static string GetStringValue(object value)
    {
      // Null maps to an empty string, so callers comparing these strings cannot tell null from "".
      if (value == null)
      {
        return string.Empty;
      }
      else if (value is DRAVEVIO.Robotics.Controllers.RapidDomain.String)
      {
        string valueString = value.ToString();
        // Quotes are stripped only from a RAPID String wrapped in double quotes: text "abc" with
        // quotes gives abc. A lone quote character has length 1 and is kept.
        if ((valueString.Length >= 2) && (valueString[0] == '\"') && (valueString[valueString.Length - 1] == '\"'))
        {
          return valueString.Substring(1, valueString.Length - 2);
        }
        else
        {
          return valueString;
        }
      }
      else
      {
        return value.ToString();
      }
    }

    /// <summary>
    /// Creates an IRapidData object of a specified type and initialize it with the specified value
    /// </summary>
    /// <param name="type">Instance type</param>
    /// <param name="value">Instance value</param>
    /// <returns>Instance of an IRapidData</returns>
    internal static IRapidData CreateIRapidData(Type type, object value)
    {
      // The type needs a public parameterless constructor. The value is read through ToString, so
      // a null value throws here, which ConvertValue turns into null.
      IRapidData objValue = Activator.CreateInstance(type) as IRapidData;
      objValue.FillFromString(value.ToString());
      return objValue;
    }

    /// <summary>
    /// Get the value of the property specified property propertyName and the info 
    /// </summary>
    /// <param name="info">info for property which probably wad added dynamically</param>
    /// <param name="propertyName">propertyName which must be match to the appropriate property to get</param>
    /// <returns>Value</returns>
    internal object GetProperty(PropertyInfo info, string propertyName)
    {
      // Name and Value are served directly. Any other property goes through the supplied
      // PropertyInfo, and a null info yields null.
      switch (propertyName)
      {
        case "Name":
          return this.Name;
        case "Value":
          return this.Value;
        default:
          break;
      }

      if (info != null)
      {
        return info.GetValue(this, null);
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Sets the value of the property specified property propertyName and the info 
    /// </summary>
    /// <param name="info">info for property which probably wad added dynamically</param>
    /// <param name="propertyName">propertyName which must be match to the appropriate property to get</param>
    /// <param name="value">value to set</param>
    internal void SetProperty(PropertyInfo info, string propertyName, object value)
    {
      switch (propertyName)
      {
        // Name cannot be changed this way; the request is dropped silently.
        case "Name":
          {
            break;
          }

        case "Value":
          {
            // Goes through the Value setter, so conversion and change notification apply.
            this.Value = value;
            break;
          }

        default:
          {
            if (info != null)
            {
              info.SetValue(this, value, null);
            }

            break;
          }
      }
    }

    /// <summary>
    /// Raises the <see cref="E:System.Collections.CollectionBase.OnPropertyChanged"/> event.
    /// </summary>
    /// <param name="e">The <see cref="T:System.EventArgs"/> that contains the event data.</param>
    protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, e);
      }
    }

    /// Required in order to be TypeDescriptor's collectable
    #region ICustomTypeDescriptor Members

    /// <inheritdoc />
    public AttributeCollection GetAttributes()
    {
      return AttributeCollection.Empty;
    }

    /// <inheritdoc />
    public string GetClassName()
    {
      return null;
    }

    /// <inheritdoc />
    public string GetComponentName()
    {
      return null;
    }

    /// <inheritdoc />
    public TypeConverter GetConverter()
    {
      return new TypeConverter();
    }

    /// <inheritdoc />
    public EventDescriptor GetDefaultEvent()
    {
      return null;
    }

    /// <inheritdoc />
    public PropertyDescriptor GetDefaultProperty()
    {
      return null;
    }

    /// <inheritdoc />
    public object GetEditor(Type editorBaseType)
    {
      return null;
    }

    /// <inheritdoc />
    public EventDescriptorCollection GetEvents(Attribute[] attributes)
    {
      // Default reflection with custom type description bypassed, so this class is not asked about
      // itself again.
      return TypeDescriptor.GetEvents(this, attributes, true);
    }

    /// <inheritdoc />
    public EventDescriptorCollection GetEvents()
    {
      return TypeDescriptor.GetEvents(this, true);
    }

    /// <inheritdoc />
    public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
      // Wrappers are built once per instance on first request and reused. The attributes filter is
      // not applied, so every caller gets the same list, returned as a new collection each time.
      if (this._cachedProperties == null)
      {
        this._cachedProperties = new List<PropertyDescriptor>();

        foreach (PropertyDescriptor baseProp in ApplicationVariable._sharedParentProperties)
        {
          this._cachedProperties.Add(new VarPropDescriptor(baseProp));
        }
      }

      return new PropertyDescriptorCollection(this._cachedProperties.ToArray());
    }

    /// <summary>
    /// Adds the properties.
    /// </summary>
    /// <param name="List">The list.</param>
    /// <param name="obj">The obj.</param>
    private void AddProperties(List<PropertyDescriptor> List, ApplicationVariable obj)
    {
      PropertyDescriptorCollection baseProperties = TypeDescriptor.GetProperties(obj);
      if (baseProperties != null)
      {
        foreach (PropertyDescriptor prop in baseProperties)
        {
          List.Add(prop);
        }
      }
    }

    /// <summary>
    /// Implements the I rapid data.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>Return the Delegate value</returns>
    private bool ImplementsIRapidData(Type type)
    {
      foreach (Type implementedInterface in type.GetInterfaces())
      {
        if (implementedInterface.FullName == "DRAVEVIO.Robotics.Controllers.RapidDomain.IRapidData")
        {
          return true;
        }
      }

      return false;
    }

    /// <inheritdoc />
    public PropertyDescriptorCollection GetProperties()
    {
      return this.GetProperties(null);
    }

    /// <inheritdoc />
    public object GetPropertyOwner(PropertyDescriptor pd)
    {
      return this;
    }
    #endregion

    /// <summary>
    /// base class for shared objects
    /// </summary>
    private class VarPropDescriptor : PropertyDescriptor
    {
      /// <summary>
      /// descriptor related to this class
      /// </summary>
      private PropertyDescriptor _parentDescriptor;

      /// <summary>
      /// variable type
      /// </summary>
      private Type _propertyType;

      /// <summary>
      /// Initializes a new instance of the <see cref="VarPropDescriptor"/> class.
      /// </summary>
      /// <param name="descr">The descrbtion.</param>
      public VarPropDescriptor(PropertyDescriptor descr)
        : base(descr.Name, new Attribute[] { })
      {
        // The base receives an empty attribute array, so attributes of the wrapped property are
        // not exposed through this descriptor.
        this._parentDescriptor = descr;
        this._propertyType = null;
      }

      /// <inheritdoc />
      public override bool ShouldSerializeValue(object component)
      {
        if (this._parentDescriptor != null)
        {
          this._parentDescriptor.ShouldSerializeValue(component);
        }

        return false;
      }

      /// <inheritdoc />
      public override bool CanResetValue(object component)
      {
        if (this._parentDescriptor != null)
        {
          this._parentDescriptor.CanResetValue(component);
        }

        return false;
      }

      /// <inheritdoc />
      public override Type ComponentType
      {
        get { return typeof(ApplicationVariable); }
      }

      /// <inheritdoc />
      public override object GetValue(object component)
      {
        if (this._parentDescriptor != null)
        {
          object value = this._parentDescriptor.GetValue(component);
          // When the caller is the Windows Forms assembly, e.g. data binding pushing a value into
          // a control, a RAPID String comes back without its enclosing quotes. Every other caller
          // gets the raw object.
          if ((value is DRAVEVIO.Robotics.Controllers.RapidDomain.String) && Assembly.GetCallingAssembly().FullName.StartsWith("System.Windows.Forms,"))
          {
            return ApplicationVariable.GetStringValue(value);
          }

          return value;
        }
        else
        {
          throw new NotImplementedException("GetValue for dynamic properties has not been implemented");
        }
      }

      /// <inheritdoc />
      public override void SetValue(object component, object value)
      {
        if (this._parentDescriptor != null)
        {
          this._parentDescriptor.SetValue(component, value);
        }
        else
        {
          throw new NotImplementedException("SetValue for dynamic properties has not been implemented");
        }
      }

      /// <inheritdoc />
      public override bool IsReadOnly
      {
        get { return this._parentDescriptor != null ? this._parentDescriptor.IsReadOnly : false; }
      }

      /// <inheritdoc />
      public override Type PropertyType
      {
        get
        {
          if (this._parentDescriptor != null)
          {
            return this._parentDescriptor.PropertyType;
          }

          return this._propertyType;
        }
      }

      /// <inheritdoc />
      public override void ResetValue(object component)
      {
        if (this._parentDescriptor != null)
        {
          this._parentDescriptor.ResetValue(component);
        }
      }

      /// <inheritdoc />
      public override bool SupportsChangeEvents
      {
        // Change events are forwarded only when a wrapped descriptor exists.
        get { return this._parentDescriptor != null; }
      }

      /// <inheritdoc />
      public override void AddValueChanged(object component, EventHandler handler)
      {
        if (this._parentDescriptor != null)
        {
          this._parentDescriptor.AddValueChanged(component, handler);
        }
        else
        {
          base.AddValueChanged(component, handler);
        }
      }

      /// <inheritdoc />
      public override void RemoveValueChanged(object component, EventHandler handler)
      {
        if (this._parentDescriptor != null)
        {
          this._parentDescriptor.RemoveValueChanged(component, handler);
        }
        else
        {
          base.RemoveValueChanged(component, handler);
        }
      }
    }
  }
}
