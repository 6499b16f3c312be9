/*
 * Rewrites one list field's `Field` element in a view's list schema XML, for fields the subclass
 * selects. `ConfigureSchemaXml` first asks `IsTargetCysaRixColumn`, then `ConfigureFieldSchemaXml`
 * either marks the node hidden or swaps in a replacement `Type` and `ReadOnly` value. Subclasses
 * steer both choices through the virtual hooks. The return value tells the caller whether the node
 * was modified.
 */
using System;
using Microsoft.SharePoint;
using System.Xml;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// With the default hooks the node is never changed, because nothing is hidden and the empty
    /// replacement type is skipped.
    /// </summary>
    public abstract class ColumnDatabaseImpl
    {
        /// <summary>
        /// Gate for every rewrite: fields for which this returns false are passed through
        /// untouched.
        /// </summary>
        protected internal abstract bool IsTargetCysaRixColumn(SPField field);
        
        protected virtual bool IsHiddenInDatabase(SPField field)
        {
            return false;
        }

        protected virtual bool IsReadOnlyInDatabase(SPField field)
        {
            return false;
        }

        protected virtual string GetFieldTypeInDatabase(SPField field)
        {
            return "";
        }

        public virtual bool ConfigureSchemaXml(SPField field, XmlNode nodeField)
        {
            bool changed = false;
            if (IsTargetCysaRixColumn(field))
            {
                changed = ConfigureFieldSchemaXml(field, nodeField);
            }
            return changed;
        }

        /// <summary>
        /// The whole rewrite runs inside `TryCatch.RunWithoutException`. `changed` is set only
        /// after an attribute has been written.
        /// </summary>
        protected virtual bool ConfigureFieldSchemaXml(SPField field, XmlNode nodeField)
        {
            bool changed = false;
            TryCatch.RunWithoutException(delegate
            {
                if (IsHiddenInDatabase(field))
                {
                    string strAttrHidden = XMLUtility.GetNodeAttribute(nodeField,
                        "Hidden");
                    // `Hidden` is written only when it is absent or is not "true" in any case. An
                    // existing "True" or "TRUE" leaves the node alone and reports no change.
                    if (string.IsNullOrEmpty(strAttrHidden)
                        || !strAttrHidden.Equals("true", 
                            StringComparison.InvariantCultureIgnoreCase))
                    {
                        XMLUtility.SetNodeAttribute(nodeField, "Hidden", "TRUE");
                        changed = true;
                    }
                }
                else
                {
                    // An empty type name means "keep the field as is", so `ReadOnly` is also left
                    // untouched in that case.
                    string strFieldTypeName = GetFieldTypeInDatabase(field);
                    if (!string.IsNullOrEmpty(strFieldTypeName))
                    {
                        XMLUtility.SetNodeAttribute(nodeField, 
                            "Type", strFieldTypeName);
                        XMLUtility.SetNodeAttribute(nodeField, 
                            "ReadOnly", IsReadOnlyInDatabase(field) ? "TRUE" : "FALSE");
                        changed = true;
                    }
                }
            });
            return changed;
        }
    }
}
