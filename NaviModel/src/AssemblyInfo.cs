using System;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Resources;

// Information about this assembly is defined by the following attributes.
// Change them to the values specific to your project.

#pragma warning disable CS0598
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
#pragma warning restore CS0598
[assembly: AssemblyCompany("Alvetro")]
#pragma warning disable CS0598
[assembly: AssemblyCopyright("Copyright ©  2009")]
#pragma warning restore CS0598
[assembly: AssemblyTrademark("")]
#pragma warning disable CS0598
[assembly: AssemblyCulture("")]
#pragma warning restore CS0598

#pragma warning disable CS0598

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("c05c9712-808a-4f89-9363-d4b9fc5c3947")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("4.13.0.0")]
[assembly: AssemblyFileVersion("4.13.0.0")]


// No ThemeInfo: the assembly has no theme or generic resource dictionaries (no Themes/Generic.xaml), and
// on Mono, which has no WPF, its PresentationFramework type fails every read of the assembly's attributes.

#pragma warning restore CS0598
