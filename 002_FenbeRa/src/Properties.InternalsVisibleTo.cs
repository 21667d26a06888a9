using System.Runtime.CompilerServices;

// The tests reach the device classes the program keeps internal.
[assembly: InternalsVisibleTo("LSS4.Tests")]
