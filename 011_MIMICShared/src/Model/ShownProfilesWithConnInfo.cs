/*
 * Serializable data holders that pair a connection string and user with a list of ShownProfile
 * entries. Each entry is an XML-attribute triple of user name, shortcut name and shortcut id.
 */
using System;
using System.Collections.Generic;

namespace MIMICShared.Model
{
    [Serializable]
    public class ShownProfilesWithConnInfo
    {
        public string ConnectionString { get; set; }
        public string ConnectionUser { get; set; }
        public List<ShownProfile> DisplayLists { get; set; }

        public ShownProfilesWithConnInfo()
        {
            // The parameterless constructor, which the other one chains to, starts with an empty
            // list, so DisplayLists stays non-null until a caller assigns null.
            DisplayLists = new List<ShownProfile>();
        }
        public ShownProfilesWithConnInfo(string conn, string connuser):this()
        {
            ConnectionString = conn;
            ConnectionUser = connuser;
        }
    }

    [Serializable]
    public class ShownProfile
    {
        [System.Xml.Serialization.XmlAttribute]
        public string UserName { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string ShortcutName { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string ShortcutId { get; set; }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(ShownProfile)) return false;
            return Equals((ShownProfile)obj);
        }

        public bool Equals(ShownProfile other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Two profiles are equal when their user names match and either this profile's
            // non-empty ShortcutName equals the other's or its non-empty ShortcutId does. Example:
            // same user, names "A" and "B", ids "7" and "7" are equal. When this profile has both
            // fields empty, nothing can match and the result is false.
            return Equals(other.UserName, UserName) && ((!string.IsNullOrEmpty(ShortcutName) && Equals(other.ShortcutName, ShortcutName)) || (!string.IsNullOrEmpty(ShortcutId) && Equals(other.ShortcutId, ShortcutId)));
        }

        public override int GetHashCode()
        {
            // Only UserName: Equals lets either ShortcutName or ShortcutId differ, so neither may
            // take part.
            return UserName != null ? UserName.GetHashCode() : 0;
        }
    }
}
