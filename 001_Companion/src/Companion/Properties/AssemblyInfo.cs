using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Title, company and copyright are read without a null check by ObveRix.Utilities.ApplicationInfo; the title is the
// window title, the reader's "connected" message and the application name sent to the update service.
[assembly: AssemblyTitle("Companion")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Valnenix")]
[assembly: AssemblyProduct("Companion")]
[assembly: AssemblyCopyright("Copyright © Valnenix")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]

[assembly: InternalsVisibleTo("Valnenix.Tests")]

// Major and minor go to the update service as bytes and are shown as {0}.{1:00}.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
