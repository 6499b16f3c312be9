/*
 * Defines the KPI exception and a formula-specific subtype, each passing its message and optional
 * inner exception straight to the base constructor.
 */
using System;
using System.Resources;

namespace CysaRix.SiteColumns
{
    class KPIException : Exception
    {
        public KPIException( string message ) : base( message )
        {
        }

        public KPIException( string message, Exception innerException ) : base( message, innerException )
        {
        }
    }

    /// <summary>
    /// Derives from KPIException, so a handler catching KPIException also receives formula errors.
    /// </summary>
    class KPIFormulaException : KPIException
    {
        public KPIFormulaException( string message ) : base( message )
        {
        }

        public KPIFormulaException( string message, Exception innerException ) : base( message, innerException )
        {
        }
    }
}
