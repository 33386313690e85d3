/*
 * Wraps environment-variable lookup and the roaming application-data folder path behind
 * ISysEnvironment, so callers such as EnvironmentUtils can be given substitutes.
 */
using System;

namespace Utilities.System
{
    public class SysEnvironment : ISysEnvironment
    {
        public string GetEnvironmentVariable(string variable)
        {
            return Environment.GetEnvironmentVariable(variable);
        }

        public string GetApplicationFolderPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
    }
}
