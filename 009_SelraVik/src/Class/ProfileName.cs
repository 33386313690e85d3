/*
 * Describes one profile entry in the owner registry by owner, display name and type code;
 * ProfileOwnerGroup builds these with a lowercased owner and a trimmed name.
 */
using System;

namespace SelraVik.Class
{
    public class ProfileName
    {

        private ProfileName()
        {
        }

        public ProfileName(string ownerName, string name, string type)
        {
            this.OwnerName = ownerName;
            this.ProfileID = name; //use name until a GUID is assigned as the ProfileID
            this.Name = name;
            this.Type = type;
        }
         
        public string OwnerName { get; set; }

        public string ProfileID { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }
    }
}
