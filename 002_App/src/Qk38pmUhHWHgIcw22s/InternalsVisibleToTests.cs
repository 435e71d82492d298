using System.Runtime.CompilerServices;

// The tests (assembly Tests) start the program's parts directly, behind the licence check.
[assembly: InternalsVisibleTo("Tests")]
