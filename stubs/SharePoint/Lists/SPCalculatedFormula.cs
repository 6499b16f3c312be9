// Stand-in for SharePoint's calculated columns: an item's value of a calculated column is its
// formula evaluated over the item's other columns, given as SharePoint keeps it ("float;#12.5",
// "string;#text", "boolean;#1", "datetime;#...", or "error;#" and the error, such as #DIV/0!).
// The formulas are those of calculated columns: numbers, "texts", TRUE/FALSE, [Column] references
// (display or internal name; a name without spaces may go without brackets), the operators
// = <> < > <= >= & + - * / ^ and the functions IF, AND, OR, NOT, SUM, AVERAGE, MIN, MAX, ABS,
// ROUND, ISBLANK, LEN, LEFT, RIGHT, LOWER, UPPER, TRIM, TODAY and NOW. Columns' validation
// formulas (SPValidationFormula) are evaluated by the same rules. Updating a calculated column, or
// setting a column's schema with a validation formula, refuses (SPException) a formula naming a
// column the list does not have or that cannot be read. A renamed column's references follow it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A recursive-descent Parser reads the formula and evaluates it in the same pass, from the
    /// loosest binding to the tightest: comparisons, then &amp;, then + and -, then * and /, then
    /// unary signs and ^, then literals, brackets, functions and columns. Values are doubles,
    /// strings, booleans, DateTimes or null, and Number, Text and Truth convert between them. A
    /// value error such as #DIV/0! or #VALUE! is thrown as FormulaError carrying its code, while a
    /// syntax error or an unknown column is thrown as FormatException. With no item, the parser
    /// only checks column names: every column reads as null and value errors are ignored. A
    /// calculated column that refers to another one is evaluated recursively, and past depth 10 the
    /// result is null. Rename rewrites names with a regex that skips quoted texts, matches
    /// bracketed names, and matches bare names that are not followed by "(".
    /// </summary>
    internal static class SPCalculatedFormula
    {
        /// <summary>The item's value of the calculated column, as SharePoint gives it ("type;#value").</summary>
        internal static string Value(SPFieldCalculated field, SPListItem item)
        {
            object result;
            try
            {
                result = Evaluate(field, item, 0);
            }
            catch (FormulaError error)
            {
                return "error;#" + error.Code;
            }
            catch (FormatException)
            {
                return "error;##NAME?";
            }
            if (result == null)
            {
                return null;
            }
            switch (field.OutputType)
            {
                case SPFieldType.Boolean:
                    return "boolean;#" + (Truth(result) ? "1" : "0");
                case SPFieldType.Number:
                case SPFieldType.Currency:
                case SPFieldType.Integer:
                    return "float;#" + Number(result).ToString("R", CultureInfo.InvariantCulture);
                case SPFieldType.DateTime:
                    return "datetime;#" + DateTime.FromOADate(Number(result)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                default:
                    return "string;#" + Text(result);
            }
        }

        /// <summary>True when the formula (a column's validation formula) is TRUE for the item's values; an error value (#DIV/0!, #VALUE!) is not.</summary>
        internal static bool IsTrue(string formula, SPListItem item)
        {
            try
            {
                return Truth(new Parser(formula.Trim().TrimStart('='), item.ParentList.Fields, item, 0).Run());
            }
            catch (FormulaError)
            {
                return false;
            }
        }

        /// <summary>Throws SPException, as SharePoint's update of the column does, when its formula names a column its collection lacks or cannot be read.</summary>
        internal static void Check(string formula, SPFieldCollection fields)
        {
            if (string.IsNullOrEmpty(formula) || fields == null)
            {
                return;
            }
            try
            {
                new Parser(formula.Trim().TrimStart('='), fields, null, 0).Run();
            }
            catch (FormulaError)
            {
            }
            catch (MissingColumn)
            {
                throw new SPException("The formula refers to a column that does not exist. Check the formula for spelling mistakes or change the non-existing column to an existing column.");
            }
            catch (FormatException)
            {
                throw new SPException("The formula contains a syntax error or is not supported.");
            }
        }

        /// <summary>The formula with its references to a column (bracketed, or bare outside texts and not a function) naming it by its new name.</summary>
        internal static string Rename(string formula, string before, string after)
        {
            if (string.IsNullOrEmpty(formula) || string.IsNullOrEmpty(before) || before == after)
            {
                return formula;
            }
            return Regex.Replace(formula, "\"(?:[^\"]|\"\")*\"|\\[([^\\]]*)\\]|(?>([\\p{L}_][\\p{L}\\p{Nd}_]*))(?!\\s*\\()", match =>
                string.Equals(match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value, before, StringComparison.OrdinalIgnoreCase) ? "[" + after + "]" : match.Value);
        }

        private static object Evaluate(SPFieldCalculated field, SPListItem item, int depth)
        {
            string formula = field.Formula;
            if (string.IsNullOrEmpty(formula) || depth > 10)
            {
                return null;
            }
            return new Parser(formula.Trim().TrimStart('='), item.ParentList.Fields, item, depth).Run();
        }

        private sealed class FormulaError : Exception
        {
            internal FormulaError(string code) : base(code)
            {
                Code = code;
            }

            internal string Code { get; private set; }
        }

        /// <summary>A formula's reference to a column its list does not have (#NAME? as any unreadable formula).</summary>
        private sealed class MissingColumn : FormatException
        {
        }

        private static double Number(object value)
        {
            if (value == null)
            {
                return 0;
            }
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
            double number;
            string text = (string)value;
            if (text.Length == 0)
            {
                return 0;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            throw new FormulaError("#VALUE!");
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
            if (value is double)
            {
                return ((double)value).ToString(CultureInfo.InvariantCulture);
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("d", CultureInfo.GetCultureInfo("en-US"));
            }
            return (string)value;
        }

        private static bool Truth(object value)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            if (value is string)
            {
                string text = (string)value;
                if (string.Equals(text, "TRUE", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (string.Equals(text, "FALSE", StringComparison.OrdinalIgnoreCase) || text.Length == 0)
                {
                    return false;
                }
            }
            return Number(value) != 0;
        }

        private sealed class Parser
        {
            private readonly string _text;
            private readonly SPFieldCollection _fields;
            private readonly SPListItem _item;
            private readonly int _depth;
            private int _pos;

            /// <summary>A parser of the formula over the item's values, or (no item) one only checking it against the columns.</summary>
            internal Parser(string text, SPFieldCollection fields, SPListItem item, int depth)
            {
                _text = text;
                _fields = fields;
                _item = item;
                _depth = depth;
            }

            internal object Run()
            {
                object value = Comparison();
                Skip();
                if (_pos < _text.Length)
                {
                    throw new FormatException();
                }
                return value;
            }

            private void Skip()
            {
                while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                {
                    _pos++;
                }
            }

            private bool Take(string token)
            {
                Skip();
                if (string.Compare(_text, _pos, token, 0, token.Length, StringComparison.Ordinal) == 0)
                {
                    _pos += token.Length;
                    return true;
                }
                return false;
            }

            private object Comparison()
            {
                object left = Concatenation();
                while (true)
                {
                    string op = Take("<>") ? "<>" : Take("<=") ? "<=" : Take(">=") ? ">=" : Take("=") ? "=" : Take("<") ? "<" : Take(">") ? ">" : null;
                    if (op == null)
                    {
                        return left;
                    }
                    object right = Concatenation();
                    int order = (left is string || right is string) && !(IsNumeric(left) && IsNumeric(right))
                        ? string.Compare(Text(left), Text(right), StringComparison.OrdinalIgnoreCase)
                        : Number(left).CompareTo(Number(right));
                    switch (op)
                    {
                        case "=": left = order == 0; break;
                        case "<>": left = order != 0; break;
                        case "<": left = order < 0; break;
                        case ">": left = order > 0; break;
                        case "<=": left = order <= 0; break;
                        default: left = order >= 0; break;
                    }
                }
            }

            /// <summary>A value's number; when only checking, a value error gives 0, so that the rest of the formula is read.</summary>
            private double Number(object value)
            {
                try
                {
                    return SPCalculatedFormula.Number(value);
                }
                catch (FormulaError) when (_item == null)
                {
                    return 0;
                }
            }

            private static bool IsNumeric(object value)
            {
                return !(value is string);
            }

            private object Concatenation()
            {
                object left = Additive();
                while (Take("&"))
                {
                    left = Text(left) + Text(Additive());
                }
                return left;
            }

            private object Additive()
            {
                object left = Term();
                while (true)
                {
                    if (Take("+"))
                    {
                        left = Number(left) + Number(Term());
                    }
                    else if (Take("-"))
                    {
                        left = Number(left) - Number(Term());
                    }
                    else
                    {
                        return left;
                    }
                }
            }

            private object Term()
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
                        double divisor = Number(Unary());
                        if (divisor == 0 && _item != null)
                        {
                            throw new FormulaError("#DIV/0!");
                        }
                        left = Number(left) / divisor;
                    }
                    else
                    {
                        return left;
                    }
                }
            }

            private object Unary()
            {
                if (Take("-"))
                {
                    return -Number(Unary());
                }
                if (Take("+"))
                {
                    return Number(Unary());
                }
                object left = Primary();
                while (Take("^"))
                {
                    left = Math.Pow(Number(left), Number(Primary()));
                }
                return left;
            }

            private object Primary()
            {
                Skip();
                if (_pos >= _text.Length)
                {
                    throw new FormatException();
                }
                char c = _text[_pos];
                if (c == '(')
                {
                    _pos++;
                    object value = Comparison();
                    if (!Take(")"))
                    {
                        throw new FormatException();
                    }
                    return value;
                }
                if (c == '"')
                {
                    StringBuilder text = new StringBuilder();
                    _pos++;
                    while (true)
                    {
                        if (_pos >= _text.Length)
                        {
                            throw new FormatException();
                        }
                        if (_text[_pos] == '"')
                        {
                            if (_pos + 1 < _text.Length && _text[_pos + 1] == '"')
                            {
                                text.Append('"');
                                _pos += 2;
                                continue;
                            }
                            _pos++;
                            return text.ToString();
                        }
                        text.Append(_text[_pos++]);
                    }
                }
                if (c == '[')
                {
                    int end = _text.IndexOf(']', _pos);
                    if (end < 0)
                    {
                        throw new FormatException();
                    }
                    string name = _text.Substring(_pos + 1, end - _pos - 1);
                    _pos = end + 1;
                    return Column(name);
                }
                if (char.IsDigit(c) || c == '.')
                {
                    int start = _pos;
                    while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                    {
                        _pos++;
                    }
                    double number = double.Parse(_text.Substring(start, _pos - start), CultureInfo.InvariantCulture);
                    if (Take("%"))
                    {
                        number /= 100;
                    }
                    return number;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = _pos;
                    while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
                    {
                        _pos++;
                    }
                    string name = _text.Substring(start, _pos - start);
                    if (Take("("))
                    {
                        return Function(name.ToUpperInvariant());
                    }
                    if (string.Equals(name, "TRUE", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    if (string.Equals(name, "FALSE", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    return Column(name);
                }
                throw new FormatException();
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
                if (!Take(")"))
                {
                    throw new FormatException();
                }
                return arguments;
            }

            private object Function(string name)
            {
                List<object> args = Arguments();
                switch (name)
                {
                    case "IF":
                        if (args.Count < 2 || args.Count > 3)
                        {
                            throw new FormatException();
                        }
                        return Truth(args[0]) ? args[1] : (args.Count == 3 ? args[2] : (object)false);
                    case "AND":
                        return args.TrueForAll(Truth);
                    case "OR":
                        return args.Exists(Truth);
                    case "NOT":
                        return !Truth(Single(args));
                    case "SUM":
                        return Numbers(args).Sum;
                    case "AVERAGE":
                        return args.Count == 0 ? 0 : Numbers(args).Sum / args.Count;
                    case "MIN":
                        return args.Count == 0 ? 0 : Numbers(args).Min;
                    case "MAX":
                        return args.Count == 0 ? 0 : Numbers(args).Max;
                    case "ABS":
                        return Math.Abs(Number(Single(args)));
                    case "ROUND":
                        if (args.Count != 2)
                        {
                            throw new FormatException();
                        }
                        return Math.Round(Number(args[0]), (int)Number(args[1]), MidpointRounding.AwayFromZero);
                    case "ISBLANK":
                        object value = Single(args);
                        return value == null || (value is string && ((string)value).Length == 0);
                    case "LEN":
                        return (double)Text(Single(args)).Length;
                    case "LEFT":
                    case "RIGHT":
                        if (args.Count < 1 || args.Count > 2)
                        {
                            throw new FormatException();
                        }
                        string text = Text(args[0]);
                        int length = Math.Min(text.Length, args.Count > 1 ? (int)Number(args[1]) : 1);
                        return name == "LEFT" ? text.Substring(0, length) : text.Substring(text.Length - length);
                    case "LOWER":
                        return Text(Single(args)).ToLowerInvariant();
                    case "UPPER":
                        return Text(Single(args)).ToUpperInvariant();
                    case "TRIM":
                        return Text(Single(args)).Trim();
                    case "TODAY":
                    case "NOW":
                        if (args.Count != 0)
                        {
                            throw new FormatException();
                        }
                        // This stub computes the value on every read, so TODAY and NOW give the
                        // time of reading, whereas SharePoint computes a calculated column when
                        // the item is saved.
                        return name == "TODAY" ? DateTime.Today : DateTime.Now;
                    // Any other function, such as CONCATENATE, which SharePoint's calculated
                    // columns do support, is a syntax error here: Value gives "#NAME?" and Check
                    // throws SPException.
                    default:
                        throw new FormatException();
                }
            }

            private static object Single(List<object> args)
            {
                if (args.Count != 1)
                {
                    throw new FormatException();
                }
                return args[0];
            }

            private struct Totals
            {
                internal double Sum;
                internal double Min;
                internal double Max;
            }

            private Totals Numbers(List<object> args)
            {
                Totals totals = new Totals { Min = double.MaxValue, Max = double.MinValue };
                foreach (object arg in args)
                {
                    double number = Number(arg);
                    totals.Sum += number;
                    totals.Min = Math.Min(totals.Min, number);
                    totals.Max = Math.Max(totals.Max, number);
                }
                return totals;
            }

            /// <summary>The item's value of a column: a number, text, TRUE/FALSE, a date, or null when empty.</summary>
            private object Column(string name)
            {
                SPField field = _fields.ContainsField(name) ? _fields[name] : null;
                if (field == null)
                {
                    throw new MissingColumn();
                }
                if (_item == null)
                {
                    return null;
                }
                SPFieldCalculated calculated = field as SPFieldCalculated;
                if (calculated != null)
                {
                    return Evaluate(calculated, _item, _depth + 1);
                }
                object value = _item[field.InternalName];
                if (value is int || value is float || value is decimal || value is long)
                {
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
                if (value is double || value is bool || value is DateTime || value == null)
                {
                    return value;
                }
                SPFieldLookupValue lookup = value as SPFieldLookupValue;
                if (lookup != null)
                {
                    return lookup.LookupValue;
                }
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
