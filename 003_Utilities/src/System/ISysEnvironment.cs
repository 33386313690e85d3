namespace Utilities.System
{
    /// <summary>
    /// Abstraction over environment variables and the application data folder.
    /// </summary>
    public interface ISysEnvironment
    {
        string GetEnvironmentVariable(string variable);
        string GetApplicationFolderPath();
    }
}
