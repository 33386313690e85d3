/*
 * Native kernel32 last-error access, with a named constant for one error code.
 */
using System.Runtime.InteropServices;

namespace Utilities.ExternalFunctions
{
    public static class ExternKernel32
    {
        public const int ERROR_NO_MORE_ITEMS = 259;

        [DllImport("kernel32.dll")]
        public static extern int GetLastError();
    }
}
