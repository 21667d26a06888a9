using System.Runtime.CompilerServices;

// The tests drive the internal capture pipeline and texture reader through fake backends, since
// the real ones need Windows or macOS devices.
[assembly: InternalsVisibleTo("LSS4.Tests")]
