/*
 * Declares an internal class with no members and no behaviour.
 */
namespace MIMICWPFLib.Services
{
    internal class ServiceHelper
    {
    }
}
