/*
 * Declares the contract for reading and changing user profiles, named profiles and their aliases
 * (ShortcutRelationItem entries). Most operations report back through a callback that receives a
 * WebServiceResult, together with the data read where there is any. The members ending in Sync
 * take the same inputs but return the WebServiceResult directly instead of using a callback.
 */
using MIMICShared.Services;
using MIMICWPFLib.Model.Shortcuts;
using System;
using System.Collections.Generic;

namespace MIMICWPFLib.Services
{

    public interface IShortcutService
    {
        
        //User Profiles
        void readUser(Action<UserProfiles, WebServiceResult> callback);
        /// <summary>
        /// createUser and updateUser take no callback and return no WebServiceResult, unlike the
        /// other user operations.
        /// </summary>
        UserProfiles createUser();
        void updateUser(UserProfiles user);
        void deleteUser(Action<WebServiceResult> callback);
        
        //Profiles
        void createProfile(Profile newProfile, Action<WebServiceResult> callback);
        WebServiceResult createProfileSync(Profile newProfile);
        void deleteProfile(String profileName, Action<WebServiceResult> callback);
        WebServiceResult deleteProfileSync(String profileName);
        void readProfiles(Action<UserProfiles, WebServiceResult> callback);
        /// <summary>
        /// A profile is picked here by both its profile name and a profile user name.
        /// </summary>
        void readProfile(String profileName, String profileUserName, Action<Profile, WebServiceResult> callback);
        void updateProfile(Profile profile, Action<WebServiceResult> callback);
        WebServiceResult updateProfileSync(Profile profile, String name);
        void readPublicProfiles(Action<PublicProfiles, WebServiceResult> callback);


        //Alias
        void readAlias(Profile profile, string wsPath, Action<List<ShortcutRelationItem>, WebServiceResult> callback);
        /// <summary>
        /// This updateAlias overload takes an alias name; the other takes a profile name plus a
        /// queryParam string.
        /// </summary>
        void updateAlias(String aliasName, String wsPath, ShortcutRelationItem newAlias, Action<WebServiceResult> callback);
        void createAlias(string profileName, ShortcutRelationItem alias, Action<WebServiceResult> callback);
        void deleteAlias(string aliasName, string wsPath, Action<WebServiceResult> callback);
        void updateAlias(string profileName, string wsPath, ShortcutRelationItem alias, string queryParam, Action<WebServiceResult> callback);
        WebServiceResult createAliasSync(String profileName, ShortcutRelationItem alias);
        WebServiceResult deleteAliasSync(String profileName, String aliasPath);
        /// <summary>
        /// Takes the same inputs as the updateAlias overload with queryParam, but returns the
        /// result instead of calling back.
        /// </summary>
        WebServiceResult updateAliasSync(String profileName, String wsPath, ShortcutRelationItem alias, String queryParam);
    }
}
