namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
	using System;
	using System.Windows.Forms;

  internal sealed class HelperConverter
  {
    /// <summary>
    /// Same rules as ApplicationVariable.GetStringValue: null gives an empty string, and quotes are
    /// stripped only from a RAPID String.
    /// </summary>
    internal static string GetStringValue(object value)
    {
      if (value == null)
      {
        return string.Empty;
      }
      else if (value is DRAVEVIO.Robotics.Controllers.RapidDomain.String)
      {
        string valueString = value.ToString();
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
    /// Converts a string passed to a component from RAB
    /// </summary>
    /// <param name="original">string value to convert</param>
    /// <returns>string representation of the original value</returns>
    internal static string ConvertStringFromRAB(object original)
    {
      // Unlike GetStringValue, quotes are stripped from any value whose text is wrapped in double
      // quotes. Null gives an empty string, which the trigger setters ignore.
      if (original != null)
      {
        string valueString = original.ToString();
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
        return string.Empty;
      }
    }

    /// <summary>
    /// Check if this string is a boolean and compares the value.
    /// it's necessary because the parser of the control is case sensitive. For example the controls generates 'True' and
    /// at the samtime sends 'true' to the rab.
    /// </summary>
    /// <param name="newValueStr">The new value STR.</param>
    /// <param name="itemValueStr">The item value STR.</param>
    /// <param name="itemValue">The item value.</param>
    /// <returns><c>true</c> if newValueStr reprents a boolean and the boolean is the same than itemValue; otherwise, <c>false</c></returns>
    internal static bool CheckForBoolean(string newValueStr, string itemValueStr, object itemValue)
    {
      bool retValue = false;

      // Only a bool itemValue can match. Parsing ignores case, so "true" against true gives true,
      // while "1" gives false because bool.Parse rejects it.
      if (itemValue is bool)
      {
        try
        {
          bool newBool = bool.Parse(newValueStr);
          retValue = (newBool == (bool)itemValue);
        }
        catch
        {
          retValue = false;
        }
      }

      return retValue;
    }
  }
}
