using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("PRIRONOR.Tests")]
