namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Xml.Serialization;

  /// <summary>
  /// Serialize/Deserializale BindingInfo object
  /// </summary>
  [XmlRoot("BindingInfo")]
  public class BindingInfo
  {
    /// <summary>
    /// Holds the property name.
    /// </summary>
    private string propertyName;

    /// <summary>
    /// Holds the binding type.
    /// </summary>
    private string bindingType;

    /// <summary>
    /// Holds the data name.
    /// </summary>
    private string dataName;

    /// <summary>
    /// Gets or sets the PropertyName.
    /// </summary>
    [DefaultValue("")]
    [XmlAttribute("PropertyName")]
    public string PropertyName
    {
      // XmlSerializer omits an attribute whose value equals the DefaultValue of empty string. A
      // name stored as "" is therefore not written and reads back as null; IsValid treats both
      // alike.
      get { return this.propertyName; }
      set { this.propertyName = value; }
    }

    /// <summary>
    /// Gets or sets the BindingType.
    /// </summary>
    [XmlAttribute("BindingType")]
    [DefaultValue("")]
    public string BindingType
    {
      get { return this.bindingType; }
      set { this.bindingType = value; }
    }

    /// <summary>
    /// Gets or sets the DataName.
    /// </summary>
    [XmlAttribute("DataName")]
    [DefaultValue("")]
    public string DataName
    {
      get { return this.dataName; }
      set { this.dataName = value; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is valid.
    /// </summary>
    /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
    [XmlIgnore]
    public bool IsValid
    {
      get
      {
        // Valid only when all three parts are non-null and non-empty. The constructor accepts
        // anything, so this is the only check.
        if (string.IsNullOrEmpty(this.PropertyName))
        {
          return false;
        }

        if (string.IsNullOrEmpty(this.BindingType))
        {
          return false;
        }

        if (string.IsNullOrEmpty(this.DataName))
        {
          return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Prevents a default instance of the <see cref="BindingInfo"/> class from being created.
    /// </summary>
    private BindingInfo()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BindingInfo"/> class.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <param name="bindingType">Type of the binding.</param>
    /// <param name="dataName">Name of the data.</param>
    public BindingInfo(string propertyName, string bindingType, string dataName)
    {
      this.PropertyName = propertyName;
      this.BindingType = bindingType;
      this.DataName = dataName;
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
    public override string ToString()
    {
      // The parts are joined with semicolons: ("A", "B", "C") gives "A;B;C". Null parts print as
      // empty, and a semicolon inside a part makes the result ambiguous to split.
      return string.Format("{0};{1};{2}", this.PropertyName, this.BindingType, this.DataName);
    }
  }
}
