/*
 * Pairs a search text with a SearchType value.
 */
using System;

namespace MIMICWPFLib.Model
{
    public class SearchParameter
    {
        public string Text { get; set; }
        public SearchType Type { get; set; }
    }   
}
