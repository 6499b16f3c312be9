/*
 * Turns search criteria, each a list of field names paired with search text, into a CAML Where
 * expression for one SPList. BuildQueryWhereContent resolves each entry's names to fields and
 * hands them, with the trimmed text, to the nested SearchQueryOperand. It then And-joins the
 * per-entry results through QueryBuilder.UnionOperands, and BuildQuery wraps that result in Query
 * and Where elements. SearchQueryOperand splits multi-field searches into at most three words,
 * picks Contains or Eq per field type and XML-escapes each value before passing it to
 * QueryBuilder.BuildQueryOperand.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text.RegularExpressions;

using Microsoft.SharePoint;


namespace CysaRix.SharePoint.Common
{
	public class SearchQueryBuilder
	{
		private class SearchQueryOperand
		{
			private const int MaximumSearchWords = 3;

			public static readonly char[] SeparateWordsSymbols = { ' ', ',', ';' };

			/// <summary>
			/// Get search query by specified fields.
			/// </summary>
			/// <param name="fields"></param>
			/// <param name="searchValue"></param>
			/// <returns></returns>
			public static string GetSearchQueryOperand(List<SPField> fields, string searchValue)
			{
				// A single field is searched for the whole value without splitting; with several
				// fields the value is split into words first, and zero fields or zero words yield
				// an empty string.
				string operand = "";
				int fieldsCount = fields.Count;

				if (fieldsCount > 0)
				{
					if (fieldsCount == 1)
					{
						SPField field = fields[0];
						operand = QueryBuilder.BuildQueryOperand(field, SecurityElement.Escape(searchValue), GetSearchArithmeticOperator(field));
					}
					else
					{
						string[] searchWords = GetSearchWords(searchValue);

						if (searchWords.Length > 0)
						{
							// With one word, every field is tried and the results are Or-ed.
							if (1 == searchWords.Length)
							{
								List<string> queryOperands = new List<string>();
								foreach (SPField field in fields)
								{
									string tmpOperand = QueryBuilder.BuildQueryOperand(field, SecurityElement.Escape(searchValue), GetSearchArithmeticOperator(field));
									queryOperands.Add(tmpOperand);
								}

								operand = QueryBuilder.UnionOperands(queryOperands, "Or");
							}
							else if (fieldsCount == 2)
							{
								// With two fields, the bits of count assign each word to field 0
								// or field 1; for two words, counts 0 to 3 give 00, 01, 10 and 11,
								// so every assignment is And-ed over the words and all assignments
								// are Or-ed.
								int searchWordsCount = searchWords.Length;
								int iQueryElemCover = searchWordsCount * searchWordsCount;

								List<string> queryOperandList = new List<string>();

								for (int count = 0; count < iQueryElemCover; ++count)
								{
									char[] binaryString = GetIntBinaryString(count, searchWordsCount);

									List<string> queryElemStrList = new List<string>();
									for (int cou = 0; cou < searchWordsCount; cou++)
									{
										// Character 0 holds the highest of the used bits, and each
										// digit is read as the field index 0 or 1.
										int fieldIndex = int.Parse(binaryString[cou].ToString());
										SPField field = fields[fieldIndex];
										string strElem =
                                            QueryBuilder.BuildQueryOperand(field, SecurityElement.Escape(searchWords[cou]), GetSearchArithmeticOperator(field));

										queryElemStrList.Add(strElem);
									}

									// h And l And k
									string queryElemStr = QueryBuilder.UnionOperands(queryElemStrList, "And");

									queryOperandList.Add(queryElemStr);
								}

								// a Or b Or c
								operand = QueryBuilder.UnionOperands(queryOperandList, "Or");
							}
							else
							{
								// With three or more fields, each word must match at least one
								// field (Or across fields), and every word must match (And across
								// words).
								List<string> wordOperandList = new List<string>();
								foreach (string word in searchWords)
								{
									List<string> fieldOperandList = new List<string>();
									foreach (SPField field in fields)
									{
										fieldOperandList.Add(QueryBuilder.BuildQueryOperand(field, SecurityElement.Escape(word), GetSearchArithmeticOperator(field)));
									}

									wordOperandList.Add(QueryBuilder.UnionOperands(fieldOperandList, "Or"));
								}

								operand = QueryBuilder.UnionOperands(wordOperandList, "And");
							}
						}
					}
				}

				return operand;
			}


			/// <summary>
			/// Uses the non-throwing lookup; an empty operator means the field is not searchable.
			/// </summary>
			public static bool IsFieldSupportSearch(SPField field)
			{
				bool bSupport = (GetSearchArithmeticOperator(field, false) != "");
				return bSupport;
			}


			/// <summary>
			/// Fix a field for searching content.
			/// </summary>
			/// <param name="field"></param>
			/// <returns></returns>
			private static SPField FixSearchField(SPField field)
			{
				// LinkTitle and LinkTitleNoMenu are replaced by the list's Title field only to
				// decide the operator from its type; the query itself still names the original
				// field.
				SPField retField = field;

				if (field.InternalName == "LinkTitle" || field.InternalName == "LinkTitleNoMenu")
				{
					SPList parentList = field.ParentList;
					if (null != parentList)
					{
						SPField titleField = Utility.GetFieldByInternalName(parentList.Fields, "Title");
						if (null != titleField)
						{
							retField = titleField;
						}
					}
				}

				return retField;
			}

			private static string GetSearchArithmeticOperator(SPField field)
			{
				return GetSearchArithmeticOperator(field, true);
			}

			/// <summary>
			/// Get search arithmetic operator.
			/// </summary>
			/// <param name="field"></param>
			/// <param name="bThrowException"></param>
			/// <returns></returns>
			private static string GetSearchArithmeticOperator(SPField field, bool bThrowException)
			{
				string retOperator = "";

				SPField searchField = FixSearchField(field);
				SPFieldType fieldType = searchField.Type;

				// Text and Note use Contains; Integer, Counter and Choice use Eq; Number uses Eq
				// unless it is shown as a percentage; Currency and every other type yield an empty
				// string.
				switch (fieldType)
				{
					case SPFieldType.Text:
					case SPFieldType.Note:
						retOperator = "Contains";
						break;
					case SPFieldType.Integer:
					case SPFieldType.Counter:
					case SPFieldType.Choice:
						retOperator = "Eq";
						break;
					case SPFieldType.Number:
						// This cast uses the original field, not the Title substitute.
						SPFieldNumber fieldNumber = field as SPFieldNumber;
						if ((null != fieldNumber) && !fieldNumber.ShowAsPercentage)
						{
							retOperator = "Eq";
						}
						break;
					case SPFieldType.Currency:
						retOperator = "";
						break;
				}

				if (string.IsNullOrEmpty(retOperator))
				{
					// Unsupported types throw an ArgumentException naming the field's title, or
					// return an empty string when bThrowException is false.
					if (bThrowException)
					{
						throw new ArgumentException(
									string.Format("Search is not supported for '{0}' field", field.Title));
					}
				}

				return retOperator;
			}

			/// <summary>
			/// Returns the low count bits of n as '0' and '1' characters, highest first; n=5 with
			/// count=3 gives 101, and bits at or above count are ignored.
			/// </summary>
			private static char[] GetIntBinaryString(int n, int count)
			{
				char[] b = new char[count];
				int pos = count - 1;

				for (int i = 0; i < count; i++)
				{
					if ((n & (1 << i)) != 0)
					{
						b[pos] = '1';
					}
					else
					{
						b[pos] = '0';
					}

					pos--;
				}

				return b;
			}

			/// <summary>
			/// Orders longer strings first: it returns -1 when s1 is longer and 0 for equal
			/// lengths, so Array.Sort, being unstable, may reorder words of equal length.
			/// </summary>
			private static int CompareStringLength(string s1, string s2)
			{
				int retval = 0;

				// 長さの異なる文字列が見つかった場合は、終了
				if (s1.Length != s2.Length)
				{
					retval = (s1.Length < s2.Length ? 1 : -1);
				}

				return retval;
			}

			/// <summary>
			/// Get searching words.
			/// </summary>
			/// <param name="searchValue"></param>
			/// <returns></returns>
			private static string[] GetSearchWords(string searchValue)
			{
				string[] words = null;

				// " "の置換
				searchValue = Regex.Replace(searchValue, "( )+", " ");

				// 区切り文字１文字で、文字列を分割して返す
				string[] arrExtractString = searchValue.Split(SeparateWordsSymbols, StringSplitOptions.RemoveEmptyEntries);

				// Empty pieces are dropped; for example, "a, b" splits into "a", "b". Beyond
				// three pieces, only the three longest remain.
				if (arrExtractString.Length > MaximumSearchWords)
				{
					// Sort strings by its length.
					Array.Sort(arrExtractString, CompareStringLength);

					// Get first defined words.
					words = new string[MaximumSearchWords];

					for (int i = 0; i < MaximumSearchWords; i++)
					{
						words[i] = arrExtractString[i];
					}
				}
				else
				{
					// Three or fewer words are returned in their input order, unsorted.
					words = arrExtractString;
				}

				return words;
			}
		}

		/// <summary>
		/// Keys are List&lt;string&gt; instances and so compare by reference; each entry pairs
		/// field names with the text searched in them.
		/// </summary>
		private Dictionary<List<string>, string> hashSearchCriteries;
		private SPList list;

		public SearchQueryBuilder
			(Dictionary<List<string>, string> criteries, SPList list)
		{
			if (null == criteries)
			{
				throw new ArgumentNullException("criteries");
			}

			if (null == list)
			{
				throw new ArgumentNullException("list");
			}

			// The dictionary is kept by reference, so changes made to it before a build show up in
			// the query.
			this.hashSearchCriteries = criteries;
			this.list = list;
		}

		/// <summary>
		/// Judge if given field support search.
		/// </summary>
		/// <param name="field"></param>
		/// <returns></returns>
		public static bool IsFieldSupportSearch(SPField field)
		{
			bool returnVal = false;

			returnVal = SearchQueryOperand.IsFieldSupportSearch(field);

			return returnVal;
		}

        /// <summary>
		/// Get search query.
		/// </summary>
		/// <returns></returns>
		public string BuildQueryWhereContent()
		{
			List<string> queryOperandList = new List<string>();

			foreach (KeyValuePair<List<string>, string> entry in hashSearchCriteries)
			{
				List<string> fieldsStr = entry.Key;

				// Separators are trimmed from both ends, and entries left blank are skipped, so an
				// empty or all-blank set of criteria yields an empty string.
				string strSearchValue = entry.Value.Trim(SearchQueryOperand.SeparateWordsSymbols);
				if (!string.IsNullOrEmpty(strSearchValue))
				{
					List<SPField> fields = new List<SPField>();

					for (int i = 0; i < fieldsStr.Count; i++)
					{
						string strField = fieldsStr[i];
						// Fields are resolved by name, in the key's order, through
						// Utility.GetFieldByName.
						SPField field = Utility.GetFieldByName(list.Fields, strField);
						fields.Add(field);
					}

					string sigleQueryOperand = SearchQueryOperand.GetSearchQueryOperand(fields, strSearchValue);
					queryOperandList.Add(sigleQueryOperand);
				}
			}

			string queryWhereContent = QueryBuilder.UnionOperands(queryOperandList, "And");
			return queryWhereContent;
		}

		/// <summary>
		/// Get CAML query.
		/// </summary>
		/// <returns></returns>
		public string BuildQuery()
		{
			string query = BuildQueryWhereContent();

			// An empty result is returned as is, without empty Query and Where elements.
			if (!string.IsNullOrEmpty(query))
			{
				query = string.Format("<Query><Where>{0}</Where></Query>", query);
			}

			return query;
		}
	}
}
