using System.Runtime.CompilerServices;

// The tests reach the request queue and the result store (internal classes of the worksheet-function engine).
[assembly: InternalsVisibleTo("CommodityAddIn.Tests")]
