using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Information about this assembly is defined by the following attributes.
// Change them to the values specific to your project.
[assembly: AssemblyTitle("WebParts.ShoppingCart")]
[assembly: AssemblyDescription("Online shopping web part for Sharepoint.")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("https://www.vendor.example/")]
[assembly: NeutralResourcesLanguageAttribute("en-US")]

// By default, mark all assemblies as CLSCompliant.
// See http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpconCLSCompliance.asp
[assembly: CLSCompliant(true)]
[assembly: ComVisible(false)]
