// Stand-in for SharePoint's column validation: when an item is saved, each column with a
// validation formula (<Validation Message="...">=formula</Validation> in its schema) must evaluate
// to TRUE for the item's values, or the save is refused with the column's message. The formulas are
// those of SharePoint's calculated columns: numbers, "texts", TRUE/FALSE, [Column] references,
// the operators = <> < > <= >= & + - * / and the functions AND, OR, NOT, IF, LEN, ISBLANK, LEFT,
// RIGHT, LOWER, UPPER, TRIM, TODAY and NOW.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Microsoft.SharePoint
{
    internal static class SPValidationFormula
    {
        /// <summary>Refuses the item when a column's validation formula is not TRUE for its values.</summary>
        internal static void Check(SPListItem item)
        {
            foreach (SPField field in item.ParentList.Fields)
            {
                string formula = field.ValidationFormula;
                if (string.IsNullOrEmpty(formula) || formula.Trim().Length == 0)
                {
                    continue;
                }
                object result;
                try
                {
                    result = new Parser(formula, item).Run();
                }
                catch (FormatException)
                {
                    throw new SPFieldValidationException("The validation formula of the column " + field.Title + " contains a syntax error or is not supported.");
                }
                if (!Truth(result))
                {
                    string message = field.ValidationMessage;
                    throw new SPFieldValidationException(string.IsNullOrEmpty(message) ? "The value of the column " + field.Title + " does not meet its validation formula." : message);
                }
            }
        }

        private static bool Truth(object value)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            if (value is double)
            {
                return (double)value != 0;
            }
            throw new FormatException();
        }

        private static double Number(object value)
        {
            if (value is double)
            {
                return (double)value;
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToOADate();
            }
            string text = Text(value);
            double number;
            if (text.Length == 0)
            {
                return 0;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            throw new FormatException();
        }

        private static string Text(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is bool)
            {
                return (bool)value ? "TRUE" : "FALSE";
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("d", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Compares as numbers (and dates) when either side is one, else as texts ignoring case.</summary>
        private static int Compare(object left, object right)
        {
            bool numeric = left is double || right is double || left is DateTime || right is DateTime || left is bool && right is bool;
            return numeric ? Number(left).CompareTo(Number(right)) : string.Compare(Text(left), Text(right), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A recursive-descent evaluator over the formula's text.</summary>
        private sealed class Parser
        {
            private readonly string _text;
            private readonly SPListItem _item;
            private int _at;

            internal Parser(string formula, SPListItem item)
            {
                _text = formula.Trim();
                if (_text.StartsWith("=", StringComparison.Ordinal))
                {
                    _text = _text.Substring(1);
                }
                _item = item;
            }

            internal object Run()
            {
                object value = Comparison();
                Skip();
                if (_at < _text.Length)
                {
                    throw new FormatException();
                }
                return value;
            }

            private void Skip()
            {
                while (_at < _text.Length && char.IsWhiteSpace(_text[_at]))
                {
                    _at++;
                }
            }

            private bool Take(string token)
            {
                Skip();
                if (string.CompareOrdinal(_text, _at, token, 0, token.Length) == 0)
                {
                    _at += token.Length;
                    return true;
                }
                return false;
            }

            private object Comparison()
            {
                object left = Concatenation();
                foreach (string op in new[] { "<=", ">=", "<>", "=", "<", ">" })
                {
                    if (Take(op))
                    {
                        int order = Compare(left, Concatenation());
                        switch (op)
                        {
                            case "<=": return order <= 0;
                            case ">=": return order >= 0;
                            case "<>": return order != 0;
                            case "=": return order == 0;
                            case "<": return order < 0;
                            default: return order > 0;
                        }
                    }
                }
                return left;
            }

            private object Concatenation()
            {
                object left = Sum();
                while (Take("&"))
                {
                    left = Text(left) + Text(Sum());
                }
                return left;
            }

            private object Sum()
            {
                object left = Product();
                while (true)
                {
                    if (Take("+"))
                    {
                        left = Add(left, Number(Product()));
                    }
                    else if (Take("-"))
                    {
                        left = Add(left, -Number(Product()));
                    }
                    else
                    {
                        return left;
                    }
                }
            }

            /// <summary>A date plus days stays a date.</summary>
            private static object Add(object left, double right)
            {
                return left is DateTime ? (object)((DateTime)left).AddDays(right) : Number(left) + right;
            }

            private object Product()
            {
                object left = Unary();
                while (true)
                {
                    if (Take("*"))
                    {
                        left = Number(left) * Number(Unary());
                    }
                    else if (Take("/"))
                    {
                        left = Number(left) / Number(Unary());
                    }
                    else
                    {
                        return left;
                    }
                }
            }

            private object Unary()
            {
                return Take("-") ? (object)(-Number(Unary())) : Primary();
            }

            private object Primary()
            {
                Skip();
                if (_at >= _text.Length)
                {
                    throw new FormatException();
                }
                char c = _text[_at];
                if (c == '(')
                {
                    _at++;
                    object inner = Comparison();
                    Expect(")");
                    return inner;
                }
                if (c == '"')
                {
                    return QuotedText();
                }
                if (c == '[')
                {
                    int end = _text.IndexOf(']', _at);
                    if (end < 0)
                    {
                        throw new FormatException();
                    }
                    string name = _text.Substring(_at + 1, end - _at - 1);
                    _at = end + 1;
                    return ColumnValue(name);
                }
                if (char.IsDigit(c) || c == '.')
                {
                    int start = _at;
                    while (_at < _text.Length && (char.IsDigit(_text[_at]) || _text[_at] == '.'))
                    {
                        _at++;
                    }
                    return double.Parse(_text.Substring(start, _at - start), NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                if (char.IsLetter(c))
                {
                    int start = _at;
                    while (_at < _text.Length && char.IsLetterOrDigit(_text[_at]))
                    {
                        _at++;
                    }
                    string name = _text.Substring(start, _at - start).ToUpperInvariant();
                    if (Take("("))
                    {
                        return Function(name, Arguments());
                    }
                    if (name == "TRUE" || name == "FALSE")
                    {
                        return name == "TRUE";
                    }
                }
                throw new FormatException();
            }

            private string QuotedText()
            {
                StringBuilder text = new StringBuilder();
                _at++;
                while (true)
                {
                    if (_at >= _text.Length)
                    {
                        throw new FormatException();
                    }
                    if (_text[_at] == '"')
                    {
                        if (_at + 1 < _text.Length && _text[_at + 1] == '"')
                        {
                            text.Append('"');
                            _at += 2;
                            continue;
                        }
                        _at++;
                        return text.ToString();
                    }
                    text.Append(_text[_at++]);
                }
            }

            private void Expect(string token)
            {
                if (!Take(token))
                {
                    throw new FormatException();
                }
            }

            private List<object> Arguments()
            {
                List<object> arguments = new List<object>();
                if (Take(")"))
                {
                    return arguments;
                }
                do
                {
                    arguments.Add(Comparison());
                }
                while (Take(","));
                Expect(")");
                return arguments;
            }

            /// <summary>The item's value of a column (by display or internal name): numbers, dates, yes/no as such, the rest as text.</summary>
            private object ColumnValue(string name)
            {
                SPField field = _item.ParentList.Fields.GetField(name);
                if (field == null)
                {
                    throw new FormatException();
                }
                object value = _item[field.Id];
                if (value is int || value is float || value is decimal || value is long)
                {
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
                return value is double || value is DateTime || value is bool ? value : Text(value is SPFieldLookupValue ? ((SPFieldLookupValue)value).LookupValue : value);
            }

            private static object Function(string name, List<object> a)
            {
                switch (name)
                {
                    case "AND": return a.TrueForAll(Truth);
                    case "OR": return a.Exists(Truth);
                    case "NOT": Count(a, 1); return !Truth(a[0]);
                    case "IF": if (a.Count < 2 || a.Count > 3) throw new FormatException(); return Truth(a[0]) ? a[1] : (a.Count > 2 ? a[2] : (object)false);
                    case "LEN": Count(a, 1); return (double)Text(a[0]).Length;
                    case "ISBLANK": Count(a, 1); return a[0] == null || Text(a[0]).Length == 0;
                    case "LEFT": return Slice(a, true);
                    case "RIGHT": return Slice(a, false);
                    case "LOWER": Count(a, 1); return Text(a[0]).ToLowerInvariant();
                    case "UPPER": Count(a, 1); return Text(a[0]).ToUpperInvariant();
                    case "TRIM": Count(a, 1); return Text(a[0]).Trim();
                    case "TODAY": Count(a, 0); return DateTime.Today;
                    case "NOW": Count(a, 0); return DateTime.Now;
                    default: throw new FormatException();
                }
            }

            private static string Slice(List<object> a, bool left)
            {
                if (a.Count < 1 || a.Count > 2)
                {
                    throw new FormatException();
                }
                string text = Text(a[0]);
                int length = Math.Min(text.Length, a.Count > 1 ? (int)Number(a[1]) : 1);
                return left ? text.Substring(0, length) : text.Substring(text.Length - length);
            }

            private static void Count(List<object> a, int count)
            {
                if (a.Count != count)
                {
                    throw new FormatException();
                }
            }
        }
    }
}
