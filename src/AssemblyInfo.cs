// The build writes no assembly attributes (GenerateAssemblyInfo is off), so the csproj's InternalsVisibleTo item
// is not emitted: the tests see the driver's internals through this attribute.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("TRxModule.Tests")]
