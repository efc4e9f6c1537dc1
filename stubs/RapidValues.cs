// Stand-in for the robot controller SDK's RAPID value types (a device's SDK, not rebuilt): each
// value gives its RAPID literal with ToString() and parses one back with FillFromString.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    /// <summary>A RAPID value.</summary>
    public interface IRapidData
    {
        void FillFromString(string value);
    }

    /// <summary>RAPID num.</summary>
    public struct Num : IRapidData
    {
        private double _value;

        public void FillFromString(string value)
        {
            _value = double.Parse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return _value.ToString("G9", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>RAPID bool: TRUE or FALSE.</summary>
    public struct Bool : IRapidData
    {
        private bool _value;

        public void FillFromString(string value)
        {
            _value = bool.Parse(value.Trim());
        }

        public override string ToString()
        {
            return _value ? "TRUE" : "FALSE";
        }
    }

    /// <summary>RAPID string: its literal is the text in double quotes.</summary>
    public struct String : IRapidData
    {
        private string _text;

        /// <summary>Takes quoted or plain text.</summary>
        public String(string text) : this() { FillFromString(text); }

        /// <summary>Takes quoted or plain text.</summary>
        public void FillFromString(string value)
        {
            _text = value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"' ? value.Substring(1, value.Length - 2) : value;
        }

        public static explicit operator string(String value)
        {
            return value._text ?? string.Empty;
        }

        public override string ToString()
        {
            return "\"" + (string)this + "\"";
        }
    }

    /// <summary>RAPID robtarget: [[x,y,z],[q1,q2,q3,q4],[cf1,cf4,cf6,cfx],[eax_a..eax_f]].</summary>
    public struct RobTarget : IRapidData
    {
        private double[][] _groups;

        public void FillFromString(string value)
        {
            _groups = RapidValues.ParseGroups(value, 3, 4, 4, 6);
        }

        public override string ToString()
        {
            return RapidValues.FormatGroups(_groups, 3, 4, 4, 6);
        }
    }

    /// <summary>RAPID jointtarget: [[rax_1..rax_6],[eax_a..eax_f]].</summary>
    public struct JointTarget : IRapidData
    {
        private double[][] _groups;

        public void FillFromString(string value)
        {
            _groups = RapidValues.ParseGroups(value, 6, 6);
        }

        public override string ToString()
        {
            return RapidValues.FormatGroups(_groups, 6, 6);
        }
    }

    /// <summary>A RAPID array of rank 1, 2 or 3; indices start at 1.</summary>
    public class ArrayData : IRapidData
    {
        private readonly string _elementType;
        private readonly int[] _dims;
        private IRapidData[] _items;

        internal ArrayData(string elementType, int[] dims)
        {
            _elementType = elementType;
            _dims = dims;
            _items = new IRapidData[dims.Aggregate(1, (a, b) => a * b)];
        }

        public int Rank { get { return _dims.Length; } }

        /// <summary>The number of elements in all dimensions.</summary>
        public int Length { get { return _items.Length; } }

        public int GetLength(int dimension) { return _dims[dimension]; }

        public IRapidData this[int i] { get { return GetItem(new[] { i }); } }

        public IRapidData this[int i, int j] { get { return GetItem(new[] { i, j }); } }

        internal IRapidData GetItem(int[] indices)
        {
            return _items[Offset(indices)];
        }

        internal void SetItem(int[] indices, IRapidData value)
        {
            _items[Offset(indices)] = value;
        }

        private int Offset(int[] indices)
        {
            if (indices.Length != _dims.Length)
            {
                throw new GeneralException("The number of indices does not match the array");
            }
            int offset = 0;
            for (int d = 0; d < _dims.Length; d++)
            {
                if (indices[d] < 1 || indices[d] > _dims[d])
                {
                    throw new GeneralException("Array index out of bounds");
                }
                offset = offset * _dims[d] + indices[d] - 1;
            }
            return offset;
        }

        public void FillFromString(string value)
        {
            IRapidData[] items = new IRapidData[_items.Length];
            int next = 0;
            Fill(value, 0, items, ref next);
            _items = items;
        }

        private void Fill(string value, int dimension, IRapidData[] items, ref int next)
        {
            List<string> parts = RapidValues.SplitList(value);
            if (parts.Count != _dims[dimension])
            {
                throw new FormatException(string.Format("'{0}' does not have {1} items", value, _dims[dimension]));
            }
            foreach (string part in parts)
            {
                if (dimension + 1 < _dims.Length)
                {
                    Fill(part, dimension + 1, items, ref next);
                }
                else
                {
                    items[next++] = RapidValues.Parse(_elementType, part);
                }
            }
        }

        internal ArrayData Copy()
        {
            ArrayData copy = new ArrayData(_elementType, _dims);
            copy._items = _items.Select(RapidValues.Copy).ToArray();
            return copy;
        }

        public override string ToString()
        {
            int next = 0;
            return Format(0, ref next);
        }

        private string Format(int dimension, ref int next)
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < _dims[dimension]; i++)
            {
                parts.Add(dimension + 1 < _dims.Length ? Format(dimension + 1, ref next) : _items[next++].ToString());
            }
            return "[" + string.Join(",", parts) + "]";
        }
    }

    /// <summary>A value of a RAPID record type that this stand-in keeps as its literal (tooldata, wobjdata, ...).</summary>
    internal class RecordData : IRapidData
    {
        private string _literal = "[]";

        public void FillFromString(string value) { _literal = value.Trim(); }

        public override string ToString() { return _literal; }
    }

    /// <summary>Parsing and copying of RAPID values.</summary>
    internal static class RapidValues
    {
        /// <summary>Parses a literal of a RAPID type such as "num", "string" or "num{2,3}".</summary>
        internal static IRapidData Parse(string dataType, string literal)
        {
            IRapidData value;
            int brace = dataType.IndexOf('{');
            if (brace >= 0)
            {
                int[] dims = dataType.Substring(brace + 1).TrimEnd('}').Split(',').Select(int.Parse).ToArray();
                value = new ArrayData(dataType.Substring(0, brace), dims);
            }
            else
            {
                value = (IRapidData)Activator.CreateInstance(ValueType(dataType));
            }
            value.FillFromString(literal);
            return value;
        }

        private static Type ValueType(string dataType)
        {
            switch (dataType)
            {
                case "num": return typeof(Num);
                case "bool": return typeof(Bool);
                case "string": return typeof(String);
                case "robtarget": return typeof(RobTarget);
                case "jointtarget": return typeof(JointTarget);
                default: return typeof(RecordData);
            }
        }

        internal static IRapidData Copy(IRapidData value)
        {
            ArrayData array = value as ArrayData;
            if (array != null)
            {
                return array.Copy();
            }
            IRapidData copy = (IRapidData)Activator.CreateInstance(value.GetType(), true);
            copy.FillFromString(value.ToString());
            return copy;
        }

        /// <summary>Splits "[a,[b,c],"d"]" into its top-level items.</summary>
        internal static List<string> SplitList(string literal)
        {
            string text = literal.Trim();
            if (text.Length < 2 || text[0] != '[' || text[text.Length - 1] != ']')
            {
                throw new FormatException(string.Format("'{0}' is not a RAPID list", literal));
            }
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in text.Substring(1, text.Length - 2))
            {
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '[') depth++;
                else if (!quoted && c == ']') depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    parts.Add(part.ToString().Trim());
                    part.Clear();
                    continue;
                }
                part.Append(c);
            }
            if (part.Length > 0 || parts.Count > 0)
            {
                parts.Add(part.ToString().Trim());
            }
            return parts;
        }

        internal static double[][] ParseGroups(string literal, params int[] sizes)
        {
            List<string> groups = SplitList(literal);
            if (groups.Count != sizes.Length)
            {
                throw new FormatException(string.Format("'{0}' does not have {1} parts", literal, sizes.Length));
            }
            double[][] result = new double[sizes.Length][];
            for (int g = 0; g < sizes.Length; g++)
            {
                result[g] = SplitList(groups[g]).Select(n => double.Parse(n, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
                if (result[g].Length != sizes[g])
                {
                    throw new FormatException(string.Format("'{0}' must have {1} numbers", groups[g], sizes[g]));
                }
            }
            return result;
        }

        internal static string FormatGroups(double[][] groups, params int[] sizes)
        {
            return "[" + string.Join(",", sizes.Select((size, g) => "[" + string.Join(",",
                (groups == null ? new double[size] : groups[g]).Select(n => n.ToString("G9", CultureInfo.InvariantCulture))) + "]")) + "]";
        }
    }
}
