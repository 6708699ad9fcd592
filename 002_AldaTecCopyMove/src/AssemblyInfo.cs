using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Microsoft.SharePoint.Administration;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("AldaTec.CopyMove Utility")]
[assembly: AssemblyDescription("Utility related to Copy and Move operations in SharePoint, including retry-operations based on system conditions.")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("AldaTec.CopyMove")]
[assembly: AssemblyCopyright("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The tests reach the processor's internal run, behind the licence check.
[assembly: InternalsVisibleTo("AldaTec.Tests")]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("09597fcd-fced-4038-bef8-e5e0a57ca8d1")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]
