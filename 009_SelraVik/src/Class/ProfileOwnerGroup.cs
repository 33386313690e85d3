/*
 * Keeps the process-wide map from owner to profile name to ProfileName that the profile tree
 * reads. The downloader clears it and refills it from the server list, while the upload and delete
 * queries add or remove single entries after successful requests. Owners are stored trimmed and
 * lowercased and names only trimmed, so lookups ignore the case of the owner but not of the name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SelraVik.Class
{
    public class ProfileOwnerGroup
    {
        /// <summary>
        /// Short type codes stored in ProfileName.Type: "cu" for curve profiles and "ts" for
        /// time-series profiles.
        /// </summary>
        public static readonly string CU_TYPE = "cu";
        public static readonly string TS_TYPE = "ts";

        private readonly Dictionary<string, Dictionary<string, ProfileName>> profileOwners =
            new Dictionary<string, Dictionary<string, ProfileName>>();

        private static ProfileOwnerGroup _instance = new ProfileOwnerGroup();

        protected ProfileOwnerGroup() { }

        public static ProfileOwnerGroup GetInstance()
        {
            return _instance;
        }

        public void ClearOwnerGroup()
        {
            profileOwners.Clear();
        }

        public bool DeleteOwnerGroup(String profileName, string ownerName)
        {
            if (string.IsNullOrWhiteSpace(ownerName) || string.IsNullOrWhiteSpace(profileName)) return false;
            // Keys are normalized the same way as in AddOwnerGroup; true means an entry was
            // actually removed.
            ownerName = ownerName.Trim().ToLower();
            profileName = profileName.Trim();

            Dictionary<string, ProfileName> ownerGroup = null;
            //update the owner and profile name mapping
            if (profileOwners.ContainsKey(ownerName))
            {
                ownerGroup = profileOwners[ownerName];
            }
            else  //owner is not owner map, nothing to delete
            {
                return false;
            }

            if (ownerGroup != null && ownerGroup.ContainsKey(profileName))
            {
                ownerGroup.Remove(profileName);
                return true; //remove sucuess
            }
            return false;
        }

        public bool AddOwnerGroup(Profile profile)
        {
            string type = "";
            // Any other profile type leaves the code empty, which the overload below rejects with
            // false.
            if (profile.type == ProfileType.Curve)
            {
                type = ProfileOwnerGroup.CU_TYPE;
            }
            else if (profile.type == ProfileType.TimeSeries)
            {
                type = ProfileOwnerGroup.TS_TYPE;
            }
            return AddOwnerGroup(profile.owner, profile.name, type);
        }

        public bool AddOwnerGroup(String ownerName, String profileName, string type)
        {
            if (string.IsNullOrWhiteSpace(ownerName) || string.IsNullOrWhiteSpace(profileName) 
                || string.IsNullOrWhiteSpace(type)  ) return false;
            ownerName = ownerName.Trim().ToLower();
            profileName = profileName.Trim();
            type = type.Trim().ToLower();

            Dictionary<string, ProfileName> ownerGroup = new Dictionary<string, ProfileName>();
            //update the owner and profile name mapping
            if (profileOwners.ContainsKey(ownerName))
            {
                ownerGroup = profileOwners[ownerName];
            }
            else
            {
                // The new inner map is stored before the entry is added, so both branches put the
                // entry into the map held in profileOwners.
                profileOwners[ownerName] = ownerGroup;
            }

            ProfileName pn = new ProfileName(ownerName, profileName, type);
            // Example: adding (" UserA ", "Oil ", " CU ") stores a ProfileName under owner usera
            // and name Oil with Type cu, replacing any earlier entry of that name.
            ownerGroup[profileName] = pn; //override the value if the key already exists

            return true; //add sucuess
        }

        public List<ProfileName> GetProfileNames()
        {
            List<ProfileName> result = new List<ProfileName>();
            foreach (Dictionary<string, ProfileName> profileGroup in profileOwners.Values)
            {
                if (profileGroup == null) continue;
                foreach (ProfileName pn in profileGroup.Values)
                {
                    if (pn == null) continue;
                    result.Add(pn);
                }
            }
            return result;
        }

        public Dictionary<string, Dictionary<string, ProfileName>> GetAllProfileNames()
        {
            // Returns the live dictionary, not a copy, so changes made by the caller alter the
            // shared registry.
            return this.profileOwners;
        }
    }
}
