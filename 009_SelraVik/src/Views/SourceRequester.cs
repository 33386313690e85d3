/*
 * Declares an empty SourceRequester class in the Views namespace.
 */
namespace SelraVik.Views
{

    using System.Windows;

    class SourceRequester
    {
        public SourceRequester()
        {
        }

    }
}
