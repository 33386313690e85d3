/*
 * Represents one node of the profile tree, linked to its parent by ParentId and to its own
 * children by GroupId, with flags that decide which row menus appear.
 */
using System;
using System.Windows.Forms;

namespace SelraVik.Class
{
    public class ProfileNameDisplay
    {
        public static readonly string ROOT_GROUP_ID = "0";

        private ProfileNameDisplay() { }

        public ProfileNameDisplay(string parentId, string groupId , string groupName, string owner)
        {
            this.ParentId = parentId;
            this.GroupId = groupId;
            this.GroupName = groupName;
            this.Owner = owner;
            // The row cell menu appears only for a node that has a parent id.
            this.IsShowRowCellMenu = string.IsNullOrEmpty(parentId) ? false : true;
        }
      
        public ProfileNameDisplay(string parentId, string groupName, string owner) : this(parentId, groupName, owner, false) { }

        public ProfileNameDisplay(string parentId, string groupName, string owner, bool isLoginUser)
        {
            // A blank parent id is replaced by ROOT_GROUP_ID, but the menu flag below still tests
            // the original value with IsNullOrEmpty, so a parent id of spaces gets ParentId "0"
            // and a visible row cell menu.
            if (string.IsNullOrWhiteSpace(parentId))
            {
                this.ParentId = ROOT_GROUP_ID;
            }
            else
            {
                this.ParentId = parentId;
            }
            // Each node from this constructor gets a fresh GUID, so IsTopGroup is false for it
            // unless GroupId is later set to "0".
            this.GroupId = System.Guid.NewGuid().ToString();
            this.GroupName = groupName;
            this.Owner = owner;
            this.IsShowRowCellMenu = string.IsNullOrEmpty(parentId) ? false : true;
            this.IsShowDeleteMenu = isLoginUser;
        }

        public string ParentId { get; set; }

        public string GroupId { get; set; }

        public string GroupName { get; set; }

        public string Owner { get; set; }

        public bool IsTopGroup
        {
            get
            {
                return GroupId == ROOT_GROUP_ID;
            }
        }

        public bool IsShowRowCellMenu { get; set; }

        public bool IsShowDeleteMenu { get; set; }

        public override string ToString()
        {
            return GroupName;
        }
    }
}
