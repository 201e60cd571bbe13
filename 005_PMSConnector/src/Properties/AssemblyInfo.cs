using System.Runtime.CompilerServices;

// The tests call the exchange file parser (InputFile) directly.
[assembly: InternalsVisibleTo("Tests")]
