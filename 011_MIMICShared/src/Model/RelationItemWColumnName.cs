using System;

namespace MIMICShared.Model
{
    /// <summary>
    /// This object refers to a RelationItem with a column name which
    /// is not part of classic relationship paths to databases.
    /// 
    /// This does not become part of the core /composite keys
    /// 
    /// </summary>
    public class RelationItemWColumnName
    {

        private RelationItem _rel;
        private string _colName;

        public RelationItemWColumnName(RelationItem rel)
        {
            _rel = rel;
            // An empty column name makes IsColumnSpecified false.
            _colName = string.Empty;
        }

        public RelationItemWColumnName(string relname, string reldesc, string relpath): this(relname,reldesc,relpath,string.Empty)
        {}

        public RelationItemWColumnName(string relname, string reldesc, string relpath, string colName)
        {
            _rel = new RelationItem(relname,reldesc,relpath);
            _colName = colName;
        }

        public RelationItem RelationItem { get { return _rel;} }
        public string ColName { get { return _colName; } }
        public bool IsColumnSpecified { get { return !string.IsNullOrEmpty(_colName); } }

        public string FullPath
        {
            get
            {
                // With no RelationItem, the path is empty rather than an exception.
                if (_rel != null)
                { return _rel.FullPath; }
                return string.Empty;
                
            }
        }

        /// <summary>
        /// The separator is added even with no column name. For example, "db:CL" gives "db:CL:".
        /// </summary>
        public string FullPathWColName { get { return FullPath + ":" + ColName; } }

        /// <summary>
        /// This method assumes that only Path:RelName:ColName
        /// or RelName:ColName is possible.
        /// </summary>
        /// <param name="fullPathWCol"></param>
        /// <returns></returns>
        public static string RemoveColName(string fullPathWCol)
        {
            if (string.IsNullOrEmpty(fullPathWCol)) return string.Empty;
            // Everything after the last colon is dropped, so "db:CL:Close" gives "db:CL". An input
            // without a column also loses its last segment: "db:CL" gives "db". Input with no
            // colon, or only a leading one, is returned unchanged.
            int idxOfColName = fullPathWCol.LastIndexOf(":");
            if (idxOfColName > 0) { return fullPathWCol.Substring(0, idxOfColName); }
            return fullPathWCol;
        }
    }

}
