/*
 * Groups file existence checks, text reads and writes, file version lookup and registry value
 * reads behind one interface.
 */
using System.ServiceProcess;
using System.Text;

namespace MultiSensorSetupWizard.Services
{
    /// <summary>
    /// Wrapper for IO services.
    /// </summary>
    public interface IOWrapper
    {
        bool FileExists(string path);
        string FileRead(string path, Encoding encoding);
        void FileWrite(string path, string text, Encoding encoding);
        /// <summary>
        /// Follows the Try pattern: the bool reports success, and version holds the result.
        /// </summary>
        bool TryGetFileVersion(string path, out string version);
        string GetRegistryValue(string registryPath, string keyName);
    }
}
