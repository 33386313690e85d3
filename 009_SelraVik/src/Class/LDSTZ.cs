/*
 * Holds a TimeZoneInfo and a JavaTZNotFoundinTZDB value, with properties reporting whether each
 * one is non-null.
 */
using System;
using SelraVik.ViewModels;

namespace SelraVik.Class
{
    public class LDSTZ
    {
        public bool FoundWinTZ
        {
            get { return WinTZ != null; }
        }

        public bool FoundJavaTZ
        {
            get { return JavaTZ != null; }
        }

        public TimeZoneInfo WinTZ;

        public JavaTZNotFoundinTZDB JavaTZ;
    }
}
