// The csproj's InternalsVisibleTo item is not emitted while GenerateAssemblyInfo is off: the tests see the internals through this.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("TRxModule.Tests")]
