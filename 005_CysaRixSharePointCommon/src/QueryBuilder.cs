/*
 * Builds CAML query fragments as strings and attaches them to SharePoint SPQuery objects. The
 * BuildQueryOperand overloads and QueryElementFormat produce single comparisons, and UnionOperands
 * merges them into the nested two-child And/Or trees that CAML requires. AppendQueryOperandToQuery
 * then splices such a fragment into the Where element of an SPQuery's Query text, and
 * AppendQueryOrder appends an OrderBy after it. BuildDocumentQuery sets the folder, the view scope
 * and an optional folders-only filter for document libraries, and BuildViewFieldsPart produces
 * FieldRef lists. Every method is static and keeps no state.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;


namespace CysaRix.SharePoint.Common
{

	/// <summary>
	/// Query builder.
	/// </summary>
	public class QueryBuilder
	{
		/// <summary>
		/// SearchQueryBuilder used this class.
		/// </summary>
		public enum ArithmeticOperator
		{
			/// <summary>
			/// Besides indexing ArithmeticOperatorStrings by their int value, members are also
			/// formatted directly by name into CAML by the object overload of BuildQueryOperand and
			/// by BuildLookupQueryOperand, so each name must stay a valid CAML element name.
			/// </summary>
			And,
			BeginsWith,
			Contains,
			DateRangesOverlap,
			Eq,
			Geq,
			Gt,
			IsNotNull,
			IsNull,
			Leq,
			Lt,
			Membership,
			Neq,
			Or
		}

		public static readonly char[] SeparateWordsSymbols = { ' ', ',', ';' };

		// 以下の定数はSerachQueryBuilderでも使用のため、
		// ArithmeticOperatorと順序を合わせること
		public static readonly string[] ArithmeticOperatorStrings = { "And", "BeginsWith", "Contains",
														"DateRangesOverlap", "Eq", "Geq", "Gt", "IsNotNull",
														"IsNull", "Leq", "Lt", "Membership", "Neq", "Or" };
		private const int MaximumSearchWords = 3;

		/// <summary>
		/// Placeholders are operator tag, field internal name, value type and value; for example
		/// Eq, Status, Choice, Done gives &lt;Eq&gt;&lt;FieldRef Name='Status'/&gt;&lt;Value
		/// Type='Choice'&gt;Done&lt;/Value&gt;&lt;/Eq&gt;.
		/// </summary>
		private const string QueryElementFormat = "<{0}><FieldRef Name='{1}'/><Value Type='{2}'>{3}</Value></{0}>";

		/// <summary>
		/// Build SPQuery object for a specified document library.
		/// </summary>
		/// <param name="list">Document library.</param>
		/// <param name="parentFolder">Parent folder whose children is listed in the document library.</param>
		/// <param name="viewMode">View mode.</param>
		/// <returns>SPQuery object.</returns>
		public static SPQuery BuildDocumentQuery(SPList list, SPFolder parentFolder, LookupDocumentViewMode viewMode)
		{
			SPQuery query = new SPQuery();

			// Stays Default for any list that is not a document library, so such lists get a query
			// with no scope, no folder and no filter.
			SPViewScope viewScope = SPViewScope.Default;

            if (list.BaseType == SPBaseType.DocumentLibrary)
            {
                // Folder modes share their scopes with the mixed modes; the folders-only
                // restriction comes from the content type filter below, not from the scope.
                switch (viewMode)
                {
                    case LookupDocumentViewMode.ItemsAndFolders:
                        viewScope = SPViewScope.Default;
                        break;
                    case LookupDocumentViewMode.ItemsAndFoldersRecursively:
                        viewScope = SPViewScope.RecursiveAll;
                        break;
                    case LookupDocumentViewMode.ItemsOnly:
                        viewScope = SPViewScope.FilesOnly;
                        break;
                    case LookupDocumentViewMode.ItemsOnlyRecursively:
                        viewScope = SPViewScope.Recursive;
                        break;
                    case LookupDocumentViewMode.FoldersOnly:
                        viewScope = SPViewScope.Default;
                        break;
                    case LookupDocumentViewMode.FoldersOnlyRecursively:
                        viewScope = SPViewScope.RecursiveAll;
                        break;
                }

                if (viewMode == LookupDocumentViewMode.FoldersOnly || viewMode == LookupDocumentViewMode.FoldersOnlyRecursively)
                {
                    // The content type field is found by its ID; if the list lacks it, the folder
                    // filter is skipped and files are returned as well.
                    SPField f = Utility.GetFieldById(list.Fields, FieldUtility.FieldID_contentType);
                    if (f != null)
                    {
                        // Matches items whose content type equals the text Folder; the query is
                        // still empty here, so this operand becomes the whole Where.
                        string strWhere = BuildQueryOperand(f, "Folder", ArithmeticOperator.Eq);
                        AppendQueryOperandToQuery(query, strWhere, ArithmeticOperator.And);
                    }
                }
                
                if (parentFolder != null)
                {
                    // Left unset when null, so the query keeps its default folder.
                    query.Folder = parentFolder;
                }
            }

			// Default needs no attribute; any other scope is formatted by its enum name, for
			// example Scope="RecursiveAll".
			if (viewScope != SPViewScope.Default)
			{
				query.ViewAttributes = string.Format("Scope=\"{0}\"", viewScope);
			}

			return query;
		}


		/// <summary>
		/// Binary tree operands.
		/// </summary>
		/// <param name="operandTag">Union or And</param>
		/// <param name="arrOperands"></param>
		/// <returns></returns>
		public static string UnionOperands(string operandTag, params string[] operands)
		{
			// Null or empty operands are dropped before combining; a null array or input that is
			// all empty yields an empty string.
			string strOperands = "";
			if (operands != null)
			{
				List<string> listOperands = new List<string>();
				for (int i = 0; i < operands.Length; i++)
				{
					string strOperand = operands[i];
					if (!string.IsNullOrEmpty(strOperand))
					{
						listOperands.Add(strOperand);
					}
				}
				strOperands = UnionOperands(listOperands, operandTag);
			}

			return strOperands;
		}

		/// <summary>
		/// Binary tree operands.
		/// </summary>
		/// <param name="operandTag">Union or And</param>
		/// <param name="arrOperands"></param>
		/// <returns></returns>
		public static string UnionOperands(List<string> listOperands, string operandTag)
		{
			string strOperands = "";

			// An empty list yields an empty string; unlike the params overload, this one does not
			// drop empty strings.
			if (0 < listOperands.Count)
			{
				// A single operand is returned unwrapped, with no operator element around it.
				if (1 == listOperands.Count)
				{
					strOperands = listOperands[0];
				}
				else
				{
					List<string> tempListOperands = new List<string>();
					// Each pass pairs neighbours and recurses on the roughly halved list; with A,
					// B, C and Or the first pass gives <Or>AB</Or>, C and the second gives
					// <Or><Or>AB</Or>C</Or>.
					for (int count = 0; count < listOperands.Count; count += 2)
					{
						string strOperand1 = listOperands[count];
						// An odd operand left at the end is carried to the next pass unchanged.
						if (listOperands.Count == count + 1)
						{
							tempListOperands.Add(strOperand1);
						}
						else
						{
							string strOperand2 = listOperands[count + 1];

							string strOperandPLot = string.Format("<{0}>{1}{2}</{0}>", operandTag, strOperand1, strOperand2);
							tempListOperands.Add(strOperandPLot);
						}
					}

					strOperands = UnionOperands(tempListOperands, operandTag);
				}
			}

			return strOperands;
		}

		/// <summary>
		/// Puts operand inside the Where element of query.Query and combines it with any existing
		/// Where content under the tag chosen by arithmeticOperator, which is therefore meant to be
		/// And or Or; text before and after the Where is kept.
		/// </summary>
		public static void AppendQueryOperandToQuery(SPQuery query, string operand, ArithmeticOperator arithmeticOperator)
		{
			const string WhereTagName = "Where";

			string startWhereTag = string.Format("<{0}>", WhereTagName);
			string endWhereTag = string.Format("</{0}>", WhereTagName);

			string orininQuery = query.Query;

			string prefisString = "";
			string postfixString = "";
			string middleString = "";

			if (!string.IsNullOrEmpty(orininQuery))
			{
				// Tags are searched case-insensitively, and the foot index points just past the
				// closing Where tag.
				int iPosWhereHead = orininQuery.IndexOf(startWhereTag, System.StringComparison.InvariantCultureIgnoreCase);
				int iPosWhereFoot = orininQuery.IndexOf(endWhereTag, System.StringComparison.InvariantCultureIgnoreCase) + endWhereTag.Length;

				if ((-1 != iPosWhereHead) && (-1 != iPosWhereFoot))
				{
					prefisString = orininQuery.Substring(0, iPosWhereHead);
					postfixString = orininQuery.Substring(iPosWhereFoot);

					middleString = orininQuery.Substring(
											iPosWhereHead + startWhereTag.Length,
											iPosWhereFoot - endWhereTag.Length - iPosWhereHead - startWhereTag.Length);
				}
				else if (-1 == iPosWhereHead)
				{
					// 全部Postfix
					postfixString = orininQuery;
				}
			}

			middleString = middleString.Trim();

			// When there was no Where, or it held only whitespace, the operand is used alone with
			// no operator wrapper.
			if (string.IsNullOrEmpty(middleString))
			{
				middleString = operand;
			}
			else
			{
				// Existing content becomes the left child: a Where holding A plus operand B under
				// Or gives <Where><Or>AB</Or></Where>.
				middleString =
					UnionOperands(ArithmeticOperatorStrings[(int)arithmeticOperator],
										middleString, operand);
			}

			// A query with no opening Where tag, such as one holding only an OrderBy, keeps that
			// text after the new Where, so AppendQueryOrder may be called before or after this
			// method and the Where still comes first.
			query.Query = string.Format("{0}{1}{2}{3}{4}", prefisString, startWhereTag, middleString, endWhereTag, postfixString);
		}

		/// <summary>
		/// Appends an OrderBy to the end of Query; bool.ToString gives True or False, which is
		/// upper-cased to TRUE or FALSE. A null field leaves the query unchanged.
		/// </summary>
		public static void AppendQueryOrder(SPQuery query, SPField field, bool ascending)
		{
			if (field != null)
			{
				query.Query += string.Format("<OrderBy><FieldRef Name='{0}' Ascending='{1}' /></OrderBy>",
													field.InternalName, ascending.ToString().ToUpperInvariant());
			}
		}

		/// <summary>
		/// The Value holds a UserID element instead of literal text, so the field is compared, as
		/// an Integer, with the current user's ID; a null field yields an empty string.
		/// </summary>
		public static string BuildQueryOperandCurrentUser(SPField field, ArithmeticOperator arithmeticOperator)
		{
			string strQueryOperand = "";
			if (null != field)
			{
				string strEq = ArithmeticOperatorStrings[(int)arithmeticOperator];
				strQueryOperand =
					string.Format(QueryElementFormat, strEq,
										field.InternalName, "Integer", "<UserID Type=\"Integer\"/>");
			}

			return strQueryOperand;
		}

		/// <summary>
		/// Returns empty for a null field; an empty value yields an operand with an empty Value
		/// element only under Eq, and an empty string under every other operator. The value type is
		/// the field type's name, for example Text, and the value is inserted verbatim, so callers
		/// pass XML-escaped text.
		/// </summary>
		public static string BuildQueryOperand(SPField field, string fieldValue,
											ArithmeticOperator arithmeticOperator)
		{
			string strQueryOperand = "";

			string strEq = ArithmeticOperatorStrings[(int)arithmeticOperator];

			if (null != field)
			{
				if (string.IsNullOrEmpty(fieldValue))
				{
					if (arithmeticOperator == ArithmeticOperator.Eq)
					{
						strQueryOperand =
							string.Format(QueryElementFormat, strEq,
												field.InternalName, field.Type.ToString(), "");
					}
				}
				else
				{
					strQueryOperand =
						string.Format(QueryElementFormat, strEq,
												field.InternalName, field.Type.ToString(), fieldValue);
				}
			}

			return strQueryOperand;
		}

		/// <summary>
		/// Takes the operator tag as raw text, such as the Contains or Eq chosen by
		/// SearchQueryBuilder; it returns empty for a null field or an empty value under any
		/// operator.
		/// </summary>
		public static string BuildQueryOperand(SPField field, string fieldValue, string arithmeticOperator)
		{
			string strQueryOperand = "";

			if (null != field && !string.IsNullOrEmpty(fieldValue))
			{
				strQueryOperand =
					string.Format(QueryElementFormat, arithmeticOperator,
											field.InternalName, field.Type.ToString(), fieldValue);
			}

			return strQueryOperand;
		}

		/// <summary>
		/// Dispatches on the runtime type of fieldValue: lookup collections, single lookup values
		/// and multi-choice values become one operand per item, booleans become 1 or 0, and other
		/// objects are compared by their ToString text.
		/// </summary>
		public static string BuildQueryOperand(SPField field, object fieldValue,
						ArithmeticOperator arithmeticOperator, bool bUnionWhenMultiple)
		{
		    string strQueryOperand = "";

			if (null != field)
			{
				bool isGeneral = false;

			    if (null != fieldValue)
			    {
			        // Null when the field is not a lookup field; lookup values are then matched by
			        // their display text instead of their item ID.
			        SPFieldLookup fieldLookup = field as SPFieldLookup;

			        if (fieldValue is SPFieldLookupValueCollection)
			        {
			            SPFieldLookupValueCollection lookupVals = fieldValue as SPFieldLookupValueCollection;
			            if (null != lookupVals && 0 < lookupVals.Count)
			            {
			                List<string> queryLookupVals = new List<string>();
			                for (int len = 0; len < lookupVals.Count; len++)
			                {
			                    SPFieldLookupValue val = lookupVals[len];
			                    string strQueryOperand2 = (null == fieldLookup)
			                                                  ? BuildQueryOperand(field, val.LookupValue, arithmeticOperator)
			                                                  : BuildLookupQueryOperand(fieldLookup, val.LookupId, arithmeticOperator);
			                    queryLookupVals.Add(strQueryOperand2);
			                }

			                // Item operands are combined under Or when bUnionWhenMultiple is true
			                // and under And otherwise.
			                strQueryOperand = UnionOperands(queryLookupVals, (bUnionWhenMultiple ? "Or" : "And"));
			            }
			            else
			            {
			                // An empty collection falls through to the null case below and becomes
			                // IsNull or IsNotNull.
			                fieldValue = null;
			                isGeneral = true;
			            }
			        }
			        else if (fieldValue is SPFieldLookupValue)
			        {
						SPFieldLookupValue fieldLookupVal = fieldValue as SPFieldLookupValue;
                        if (null != fieldLookupVal)
                        {
                            strQueryOperand = (null == fieldLookup)
                                                  ? BuildQueryOperand(field, fieldLookupVal.LookupValue, arithmeticOperator)
                                                  : BuildLookupQueryOperand(fieldLookup, fieldLookupVal.LookupId,
                                                                            arithmeticOperator);
                        }
                        else
                        {
                            isGeneral = true;
                        }
			        }
			        else if (fieldValue is SPFieldMultiChoiceValue)
			        {
			            SPFieldMultiChoiceValue fieldMultiVal = fieldValue as SPFieldMultiChoiceValue;
			            if (null != fieldMultiVal && 0 < fieldMultiVal.Count)
			            {
			                List<string> fieldValList = new List<string>();
			                for (int cou = 0; cou < fieldMultiVal.Count; cou++)
			                {
			                    string val = fieldMultiVal[cou];
			                    string strQueryOperand2 = BuildQueryOperand(field, val, arithmeticOperator);
			                    fieldValList.Add(strQueryOperand2);
			                }

			                strQueryOperand = UnionOperands(fieldValList, (bUnionWhenMultiple ? "Or" : "And"));
			            }
			            else
			            {
			                fieldValue = null;
			                isGeneral = true;
			            }
			        }
			        else if (fieldValue is bool)
			        {
			            fieldValue = ((bool)fieldValue) ? "1" : "0";
			            isGeneral = true;
			        }
			        else
			        {
			            isGeneral = true;
			        }
			    }

			    // Null values, empty collections and empty strings become a null test: Eq or
			    // IsNull gives IsNull, and any other operator gives IsNotNull, so Neq with null
			    // matches items where the field has a value.
			    if ((null == fieldValue) || (fieldValue is string && string.IsNullOrEmpty((string)fieldValue)))
				{
					string strIsNull = (arithmeticOperator == ArithmeticOperator.Eq || arithmeticOperator == ArithmeticOperator.IsNull)
										? "IsNull" : "IsNotNull";
					strQueryOperand =
						string.Format("\r\n<{0}>\r\n    <FieldRef Name='{1}'/>\r\n</{0}>", strIsNull, field.InternalName);
				}
				else if (isGeneral)
				{
				    // Fields of type Invalid are given the value type Text; the operator enum is
				    // formatted by its member name.
				    string fieldTypeStr = (field.Type == SPFieldType.Invalid) ? "Text" : field.Type.ToString();
					strQueryOperand =
						string.Format(QueryElementFormat, arithmeticOperator,
												field.InternalName, fieldTypeStr, fieldValue.ToString());
				}
			}

			return strQueryOperand;
		}

		/// <summary>
		/// Null fields are skipped, and the rest contribute their internal names.
		/// </summary>
		public static string BuildViewFieldsPart(params SPField[] fields)
		{
			List<string> arrFieldNames = new List<string>();
			for (int i = 0; i < fields.Length; i++)
			{
				SPField field = fields[i];
				if (field != null)
				{
					arrFieldNames.Add(field.InternalName);
				}
			}

			return BuildViewFieldsPart(arrFieldNames.ToArray());
		}

		/// <summary>
		/// Returns only the FieldRef elements, with no enclosing ViewFields element, and skips
		/// empty names; Title, an empty string and ID give &lt;FieldRef
		/// Name='Title'/&gt;&lt;FieldRef Name='ID'/&gt;.
		/// </summary>
		public static string BuildViewFieldsPart(params string[] fieldInternalNames)
		{
			string strViewFields = "";

			if (0 < fieldInternalNames.Length)
			{
				const string strFieldFormat = "<FieldRef Name='{0}'/>";

				for (int i = 0; i < fieldInternalNames.Length; i++)
				{
					string fieldName = fieldInternalNames[i];

					if (!string.IsNullOrEmpty(fieldName))
					{
						strViewFields += string.Format(strFieldFormat, fieldName);
					}
				}
			}

			return strViewFields;
		}

		/// <summary>
		/// LookupId='TRUE' makes CAML compare the lookup's item ID rather than its display text; ID
		/// 5 under Eq yields an Eq element whose Lookup-typed Value is 5.
		/// </summary>
		private static string BuildLookupQueryOperand(SPField fieldLookup, int idVal, ArithmeticOperator arithmeticOperator)
		{
			string strQueryOperand =
				string.Format
					("\r\n<{0}>\r\n    <FieldRef Name='{1}' LookupId='TRUE'/>" +
                     	"\r\n    <Value Type='Lookup'>{2}</Value>\r\n</{0}>",
									arithmeticOperator, fieldLookup.InternalName, idVal);

			return strQueryOperand;
		}
	}
}
