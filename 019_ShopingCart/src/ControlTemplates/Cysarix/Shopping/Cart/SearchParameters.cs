/*
 * A plain holder for category id, subcategory id, search text and sort id, with a compact text
 * form. ToSearchParametersString writes only the fields that are not at their default, as
 * "{Key=value,...}". ToSearchParameters reads that form back, and any key it does not write stays
 * at its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    public class SearchParameters
    {

        #region Props
       
        public int CategoryId { get; set; }

        public int SubCategoryId { get; set; }

        public string SearchPattern { get; set; }

        public int OrderById { get; set; }

        #endregion

        #region Methods

        public void Init(int categoryId, int subCategoryId, string searchPattern, int orderById)
        {
            this.CategoryId = categoryId;
            this.SubCategoryId = subCategoryId;
            this.SearchPattern = searchPattern;
            this.OrderById = orderById;
        }

        /// <summary>
        /// Example: CategoryId 3, SubCategoryId 0, SearchPattern "red shoe", OrderById 2 appends
        /// "CategoryId=3,", skips the subcategory, then appends "SearchPattern=red shoe," and
        /// "OrderById=2". Wrapping gives "{CategoryId=3,SearchPattern=red shoe,OrderById=2}". When
        /// every field is at its default, the result is "".
        /// </summary>
        public string ToSearchParametersString()
        {
            var searchParameters = new StringBuilder();

            if (this != null)
            {
                if (this.CategoryId != (int)default(int))
                {
                    searchParameters.Append(string.Format("{0}={1},", "CategoryId", this.CategoryId));
                }
                if (this.SubCategoryId != (int)default(int))
                {
                    searchParameters.Append(string.Format("{0}={1},", "SubCategoryId", this.SubCategoryId));
                }
                if (this.SearchPattern != string.Empty)
                {
                    searchParameters.Append(string.Format("{0}={1},", "SearchPattern", this.SearchPattern));
                }
                if (this.OrderById != (int)default(int))
                {
                    searchParameters.Append(string.Format("{0}={1}", "OrderById", this.OrderById));
                }
                if (searchParameters.Length > 0)
                {
                    searchParameters.Insert(0, "{");
                    // Every field except OrderById is written with a trailing comma, so when
                    // OrderById is 0 the last comma is removed before the closing brace.
                    if (searchParameters[searchParameters.Length - 1] == ',')
                    {
                        searchParameters.Remove(searchParameters.Length - 1, 1);
                    }
                    searchParameters.Append("}");
                }
            }

            return searchParameters.ToString();
        }

        /// <summary>
        /// An empty string gives a new instance with ids 0 and SearchPattern null.
        /// </summary>
        public static SearchParameters ToSearchParameters(string searchParameters)
        {
            var searchParametersDeserialized = new SearchParameters();

            if (searchParameters != string.Empty)
            {
                // Strips the first and last character, which are the braces written by
                // ToSearchParametersString.
                searchParameters = searchParameters.Substring(1, searchParameters.Length-2);
                var subParameters = searchParameters.Split(new char[] { ',' });
                foreach (var subParameter in subParameters)
                {
                    var value = subParameter.Split(new char[] { '=' });
                    // Each part is split at '=' and matched by key name, and unknown keys are
                    // ignored. Example: "{CategoryId=3,OrderById=2}" sets CategoryId 3 and
                    // OrderById 2, and leaves SearchPattern null.
                    switch (value[0])
                    {
                        case "CategoryId":
                            searchParametersDeserialized.CategoryId = value[1].ParseAsInt();
                            break;
                        case "SubCategoryId":
                            searchParametersDeserialized.SubCategoryId = value[1].ParseAsInt();
                            break;
                        case "SearchPattern":
                            searchParametersDeserialized.SearchPattern = value[1];
                            break;
                        case "OrderById":
                            searchParametersDeserialized.OrderById = value[1].ParseAsInt();
                            break;
                    }
                }
            }

            return searchParametersDeserialized;
        }

        #endregion

    }
}
