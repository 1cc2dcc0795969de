using System.Runtime.CompilerServices;

// The tests wrap frames they draw in the stand-in Mat and Image.
[assembly: InternalsVisibleTo("OpenSesameApp.Tests")]
