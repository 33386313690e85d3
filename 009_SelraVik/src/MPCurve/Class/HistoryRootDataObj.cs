/*
 * Pairs a version string with a list of RootObj exposed as symbols; the constructor stores the
 * given list reference.
 */
using System.Collections.Generic;
using SelraVik.Models;


namespace SelraVik.MPCurve.Class
{
    public class HistoryRootDataObj
    {
        public HistoryRootDataObj(string version, List<RootObj> roots)
        {
            this.version = version;
            symbols = roots;
        }

        public string version { get; set; }

        public List<RootObj> symbols { get; set; }
    }
}
