using System;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.WebParts
{
    /// <summary>
    /// Settings for a calendar source that reads events from one SQL Server table.
    /// </summary>
    [CLSCompliant(false)]
    public class AggregationConfigSQL : AggregationConfigWithFieldPicker
    {
        #region AggregationConfigBase

        /// <summary>
        /// Gets an unique identifier composed from the ServerName, DatabaseName, TableName
        /// </summary>
        public override string ID
        { get{ return string.Format("SQL-{0}-{1}-{2}", ServerName, DatabaseName, DataTable);}}
        
        /// <summary>
        /// Creates the related aggregation.
        /// </summary>
        /// <param name="viewType">Type of the view.</param>
        /// <returns></returns>
        public override AggregationBase CreateRelatedAggregation(SPCalendarViewType viewType)
        {
            // Each call creates a new AggregationSQL for the given view type.
            return new AggregationSQL(viewType, this);
        }

        #endregion AggregationConfigBase

        #region Properties

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>The name of the server.</value>
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the data table.
        /// </summary>
        /// <value>The data table.</value>
        public string DataTable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use trusted conection].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use trusted conection]; otherwise, <c>false</c>.
        /// </value>
        public bool UseTrustedConection { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the user password.
        /// </summary>
        /// <value>The user password.</value>
        public string UserPassword { get; set; }

        #endregion
    }
}
