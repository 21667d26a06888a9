using System.Runtime.CompilerServices;

// The tests reach the program's internal plugins (MjpegMemoryPlugin and the like).
[assembly: InternalsVisibleTo("LSS4.Tests")]
