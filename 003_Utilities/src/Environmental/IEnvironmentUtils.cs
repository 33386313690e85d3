/*
 * Contract for resolving the data folder path, creating it if needed.
 */
namespace Utilities.Environmental
{
    public interface IEnvironmentUtils
    {
        string GetPathFromEnv();
    }
}
