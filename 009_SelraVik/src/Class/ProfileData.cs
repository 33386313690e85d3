/*
 * Keeps a process-wide, eagerly created store of uploaded Profile objects keyed first by owner and
 * then by profile name. The uploader adds entries after a successful upload, and the delete query
 * removes them after a successful delete.
 */
using System;
using System.Collections.Generic;

namespace SelraVik.Class
{
    public class ProfileData
    {
        private readonly Dictionary<string, Dictionary<string, Profile>> profiles = new Dictionary<string, Dictionary<string, Profile>>();
        private static ProfileData _instance = new ProfileData();

        protected ProfileData() { }

        public static ProfileData GetInstance()
        {
            return _instance;
        }

        public void DeleteProfile(string name, string owner)
        {
            // The owner is trimmed but the name is used as given. An unknown owner or name is a
            // no-op, and an owner whose last profile is removed keeps an empty inner map.
            if (string.IsNullOrWhiteSpace(owner) || string.IsNullOrWhiteSpace(name)) return;
            owner = owner.Trim();

            Dictionary<string, Profile> profileGroup = null;
            if (profiles.ContainsKey(owner))
            {
                profileGroup = profiles[owner];
            }
            else  //owner is not owner map, nothing to delete
            {
                return;
            }

            if (profileGroup != null && profileGroup.ContainsKey(name))
            {
                profileGroup.Remove(name);
            }
        }

        public void AddProfile(string owner, string name, Profile profile)
        {
            if (string.IsNullOrWhiteSpace(owner) || string.IsNullOrWhiteSpace(name) || profile == null) return;
            owner = owner.Trim();

            Dictionary<string, Profile> profileGroup = new Dictionary<string, Profile>();
            if (profiles.ContainsKey(owner))
            {
                profileGroup = profiles[owner];
            }
            else
            {
                profiles.Add(owner, profileGroup);
            }
            // A second add with the same owner and name replaces the stored profile.
            profileGroup[name] = profile; //override the value if the key already exists
        }

        public Profile GetProfile(string owner, string name)
        {
            if (string.IsNullOrWhiteSpace(owner) || string.IsNullOrWhiteSpace(name)) return null;

            // The owner is not trimmed here, unlike in AddProfile, so a padded owner finds nothing
            // and null is returned.
            if (!profiles.ContainsKey(owner)) return null;

            Profile profile;
            if (!profiles[owner].TryGetValue(name, out profile)) return null;
            return profile;
        }
    }   
}
