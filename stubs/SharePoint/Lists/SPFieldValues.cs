// Stand-in for SharePoint's field value classes and their stored text forms ("id;#value",
// ";#a;#b;#", "url, description").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Microsoft.SharePoint
{
    public class SPFieldLookupValue
    {
        public SPFieldLookupValue()
        {
        }

        public SPFieldLookupValue(int lookupId, string lookupValue)
        {
            LookupId = lookupId;
            LookupValue = lookupValue;
        }

        public SPFieldLookupValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
            {
                return;
            }
            int separator = fieldValue.IndexOf(";#", StringComparison.Ordinal);
            int id;
            if (separator < 0)
            {
                if (!int.TryParse(fieldValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    throw new ArgumentException("Invalid lookup value: " + fieldValue);
                }
                LookupId = id;
                return;
            }
            if (!int.TryParse(fieldValue.Substring(0, separator), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                throw new ArgumentException("Invalid lookup value: " + fieldValue);
            }
            LookupId = id;
            LookupValue = fieldValue.Substring(separator + 2).Replace(";;", ";");
        }

        public int LookupId { get; set; }

        public string LookupValue { get; protected set; }

        public override string ToString()
        {
            return LookupId.ToString(CultureInfo.InvariantCulture) + ";#" + (LookupValue ?? string.Empty).Replace(";", ";;");
        }
    }

    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
        public SPFieldLookupValueCollection()
        {
        }

        public SPFieldLookupValueCollection(string fieldValue)
        {
            foreach (string[] pair in SplitPairs(fieldValue))
            {
                Add(new SPFieldLookupValue(pair[0] + ";#" + pair[1]));
            }
        }

        /// <summary>Splits "1;#A;#2;#B" into its id/value pairs (";;" escapes a ";" in a value).</summary>
        internal static List<string[]> SplitPairs(string fieldValue)
        {
            List<string[]> pairs = new List<string[]>();
            if (string.IsNullOrEmpty(fieldValue))
            {
                return pairs;
            }
            string[] parts = fieldValue.Replace(";;", "\u0001").Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                pairs.Add(new[] { parts[i], parts[i + 1].Replace("\u0001", ";;") });
            }
            if (parts.Length % 2 == 1 && parts[parts.Length - 1].Length > 0)
            {
                pairs.Add(new[] { parts[parts.Length - 1], string.Empty });
            }
            return pairs;
        }

        public override string ToString()
        {
            List<string> values = new List<string>();
            foreach (SPFieldLookupValue value in this)
            {
                values.Add(value.ToString());
            }
            return string.Join(";#", values.ToArray());
        }
    }

    public class SPFieldUserValue : SPFieldLookupValue
    {
        private readonly SPWeb _web;

        public SPFieldUserValue(SPWeb web, string fieldValue) : base(fieldValue)
        {
            _web = web;
        }

        public SPFieldUserValue(SPWeb web, int lookupId, string lookupValue) : base(lookupId, lookupValue)
        {
            _web = web;
        }

        public SPUser User
        {
            get
            {
                if (_web == null || LookupId <= 0)
                {
                    return null;
                }
                try
                {
                    return _web.SiteUsers.GetByID(LookupId);
                }
                catch (SPException)
                {
                    return null;
                }
            }
        }
    }

    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
        public SPFieldUserValueCollection()
        {
        }

        public SPFieldUserValueCollection(SPWeb web, string fieldValue)
        {
            foreach (string[] pair in SPFieldLookupValueCollection.SplitPairs(fieldValue))
            {
                Add(new SPFieldUserValue(web, pair[0] + ";#" + pair[1]));
            }
        }

        public override string ToString()
        {
            List<string> values = new List<string>();
            foreach (SPFieldUserValue value in this)
            {
                values.Add(value.ToString());
            }
            return string.Join(";#", values.ToArray());
        }
    }

    public class SPFieldMultiChoiceValue
    {
        private readonly List<string> _values = new List<string>();

        public SPFieldMultiChoiceValue()
        {
        }

        public SPFieldMultiChoiceValue(string fieldValue)
        {
            if (!string.IsNullOrEmpty(fieldValue))
            {
                foreach (string value in fieldValue.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    _values.Add(value);
                }
            }
        }

        public int Count { get { return _values.Count; } }

        public string this[int index] { get { return _values[index]; } }

        public void Add(string choice)
        {
            _values.Add(choice);
        }

        public override string ToString()
        {
            return _values.Count == 0 ? string.Empty : ";#" + string.Join(";#", _values.ToArray()) + ";#";
        }
    }

    public class SPFieldMultiColumnValue
    {
        private readonly List<string> _values = new List<string>();

        public SPFieldMultiColumnValue()
        {
        }

        public SPFieldMultiColumnValue(int size)
        {
            for (int i = 0; i < size; i++)
            {
                _values.Add(string.Empty);
            }
        }

        public SPFieldMultiColumnValue(string fieldValue)
        {
            if (!string.IsNullOrEmpty(fieldValue))
            {
                string trimmed = fieldValue;
                if (trimmed.StartsWith(";#", StringComparison.Ordinal))
                {
                    trimmed = trimmed.Substring(2);
                }
                if (trimmed.EndsWith(";#", StringComparison.Ordinal))
                {
                    trimmed = trimmed.Substring(0, trimmed.Length - 2);
                }
                _values.AddRange(trimmed.Split(new[] { ";#" }, StringSplitOptions.None));
            }
        }

        public int Count { get { return _values.Count; } }

        public string this[int index]
        {
            get { return index < _values.Count ? _values[index] : null; }
            set
            {
                while (_values.Count <= index)
                {
                    _values.Add(string.Empty);
                }
                _values[index] = value;
            }
        }

        public void Add(string value)
        {
            _values.Add(value);
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder(";#");
            foreach (string value in _values)
            {
                text.Append(value).Append(";#");
            }
            return text.ToString();
        }
    }

    public class SPFieldUrlValue
    {
        public SPFieldUrlValue()
        {
        }

        public SPFieldUrlValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
            {
                return;
            }
            int separator = fieldValue.IndexOf(", ", StringComparison.Ordinal);
            while (separator > 0 && separator + 2 < fieldValue.Length && fieldValue[separator - 1] == ',')
            {
                separator = fieldValue.IndexOf(", ", separator + 2, StringComparison.Ordinal);
            }
            if (separator < 0)
            {
                Url = fieldValue.Replace(",,", ",");
                Description = Url;
            }
            else
            {
                Url = fieldValue.Substring(0, separator).Replace(",,", ",");
                Description = fieldValue.Substring(separator + 2);
            }
        }

        public string Url { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return (Url ?? string.Empty).Replace(",", ",,") + ", " + (Description ?? string.Empty);
        }
    }
}
