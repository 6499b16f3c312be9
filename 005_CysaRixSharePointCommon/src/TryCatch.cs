using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Reflection;

namespace CysaRix.SharePoint.Common
{
    public static class TryCatch
    {
        #region Method: RunWithoutException

        public static void RunWithoutException(RunCode runCode)
        {
            Run(runCode, delegate(Exception e) { });
        }

        #endregion

        #region Method: Run

        public static void Run(RunCode runCode)
        {
            Run(runCode, ThrowException);
        }

        public static void Run(RunCode runCode, CatchCode catchCode)
        {
            try
            {
                runCode();
            }
            catch (Exception e)
            {
                // Logging comes before catchCode so that the error is recorded even when the
                // handler rethrows.
                LoggingService.LogError(e.ToString());
                catchCode(e);
            }
        }

        #endregion

        #region Method: ThrowException

        public static void ThrowException(Exception e)
        {
            throw e;
        }

        #endregion

        #region Method: GetAssemblyProductAttribute

        private static string GetAssemblyProductAttribute(Assembly assembly)
        {
            // Stays empty when the assembly has neither a product attribute nor a full name.
            string productName = "";
            object[] productCustomAttributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            // If the assembly defines a product name, then use it
            if (0 < productCustomAttributes.Length)
            {
                productName = ((AssemblyProductAttribute)productCustomAttributes[0]).Product;
            }
            else
            {
                string assemblyFullName = assembly.FullName;
                // If the assembly does not define a product name, then try to guess from the assembly name
                if (!string.IsNullOrEmpty(assemblyFullName))
                {
                    // Assembly name is a prefix of the full name
                    productName = assemblyFullName.Split(',')[0];
                }
            }
            return productName;
        }

        #endregion

        #region Delegates

        public delegate void RunCode();

        public delegate void CatchCode(Exception e);

        #endregion
    }
}
