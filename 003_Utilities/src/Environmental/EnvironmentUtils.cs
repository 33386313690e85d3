/*
 * Finds a data folder by appending the two fixed subfolder names to the first non-empty root among
 * the LEA_HOME variable, the roaming application-data folder and USERPROFILE. It creates the
 * folder when it is missing. Environment and file-system access go through the injected wrappers,
 * so both can be replaced.
 */
using System.IO;
using Utilities.System;

namespace Utilities.Environmental
{
    public class EnvironmentUtils : IEnvironmentUtils
    {
        private const string BeldalorDir = "Pelvefen";
        private const string MimicDir = "PelvefenAddIn";

        private const string EnvUserProfile = "USERPROFILE";
        private const string LeaHome = "LEA_HOME";

        private ISysEnvironment SysEnvironment { get; }
        private ISysDirectory SysDirectory { get; }

        public EnvironmentUtils(ISysEnvironment sysEnvironment, ISysDirectory sysDirectory)
        {
            SysEnvironment = sysEnvironment;
            SysDirectory = sysDirectory;
        }

        /// <summary>
        /// Example: with LEA_HOME set to R, the result is R\Pelvefen\PelvefenAddIn even when the
        /// other roots exist; with all three roots empty, the result is an empty string.
        /// </summary>
        public string GetPathFromEnv()
        {
            var dataPath = string.Empty;
            var leaPath = SysEnvironment.GetEnvironmentVariable(LeaHome);
            if (!string.IsNullOrEmpty(leaPath))
            {
                dataPath = Path.Combine(Path.Combine(leaPath, BeldalorDir), MimicDir);
            }
            else
            {
                var localSettingPath = SysEnvironment.GetApplicationFolderPath();
                if (!string.IsNullOrEmpty(localSettingPath))
                {
                    dataPath = Path.Combine(Path.Combine(localSettingPath, BeldalorDir), MimicDir);
                }
                else
                {
                    var profilePath = SysEnvironment.GetEnvironmentVariable(EnvUserProfile);
                    if (!string.IsNullOrEmpty(profilePath))
                    {
                        dataPath = Path.Combine(Path.Combine(profilePath, BeldalorDir), MimicDir);
                    }
                }
            }
            // The empty check means the directory wrapper is never asked to create an empty path
            // when no root was found.
            if (!string.IsNullOrEmpty(dataPath) && !SysDirectory.Exists(dataPath))
            {
                SysDirectory.CreateDirectory(dataPath);
            }
            return dataPath;
        }
    }
}
