using System.Runtime.CompilerServices;

// The tests reach the library's internal classes (messages, callbacks, pages).
[assembly: InternalsVisibleTo("PRIRONOR.Tests")]
