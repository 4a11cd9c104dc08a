using System.Reflection;
using System.Runtime.InteropServices;
[assembly: System.Reflection.AssemblyTitle("DALNOREX")]
[assembly: System.Reflection.AssemblyDescription("OBI GDE für Hotelfernsprechanlage")]
[assembly: System.Reflection.AssemblyVersion("3.7.0.0")]
[assembly: GuidAttribute("f95d9339-e64b-4b70-9421-3dbdd4ca4b69")]
[assembly: System.Reflection.AssemblyConfiguration("Release")]
[assembly: AssemblyProduct("DALNOREX-3.7.0.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DALNOREX.Tests")]
