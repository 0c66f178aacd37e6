/*
 * Provides the application path and the app-relative path of the executing file.
 */
using System.Web;

namespace Torrinor.MvcInfrastructure
{
    public interface IWebAppPathReader
    {
        string ApplicationPath { get; }
        string AppRelativeCurrentExecutionFilePath { get; }
    }
}
