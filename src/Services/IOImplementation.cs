using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace MultiSensorSetupWizard.Services
{
    public class IOImplementation : IOWrapper
    {
        public bool FileExists(string path) => File.Exists(path);

        public string FileRead(string path, Encoding encoding) => File.ReadAllText(path, encoding);

        public void FileWrite(string path, string text, Encoding encoding)
        {
            // Creates the "Network n" folder when the target is a new instance.
            new FileInfo(path).Directory?.Create(); 
            File.WriteAllText(path, text, encoding);
        }

        public bool TryGetFileVersion(string path, out string version)
        {
            try
            {
                var nmServiceExeVersionInfo = FileVersionInfo.GetVersionInfo(path);
                version = ConvertFileVersion(nmServiceExeVersionInfo.FileVersion);
            }
            catch 
            {
                // A missing file or unreadable version info counts as "no version" rather than
                // throwing.
                version = string.Empty;
            }

            return !string.IsNullOrEmpty(version);
        }

        /// <summary>
        /// Converts the version we get from FileVersionInfo.FileVersion to the visible version.
        /// </summary>
        /// <param name="version"></param>
        /// <returns>
        /// Converted string without second '.' i.e. two's place is zero. Empty string if format wasn't correct.
        /// </returns>
        /// <example>
        /// '2.55.0.1' => '2.550'
        /// '2.60.0.0' => '2.600'
        /// </example>
        private static string ConvertFileVersion(string? version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return string.Empty;
            }

            string[] versions = version.Split('.');
            if (versions.Length < 3)
            {
                return string.Empty;
            }

            // usually (2.60.0.0), however, some old versions might be (2.5.5.1)
            return versions[0] + '.' + versions[1] + versions[2];
        }

        /// <summary>
        /// Gets a registry value.
        /// </summary>
        /// <param name="registryPath"></param>
        /// <param name="keyName"></param>
        /// <returns>Key value as a string. Empty string if no value or not on Windows.</returns>
        public string GetRegistryValue(string registryPath, string keyName)
        {
            // Off Windows, this returns empty, which the configuration service treats as Network
            // Manager not being installed.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return string.Empty;
            }

            using (RegistryKey? key = Registry.LocalMachine.OpenSubKey(registryPath))
            {
                if (key == null)
                {
                    return string.Empty;
                }

                string? value = key.GetValue(keyName)?.ToString();
                // A missing key or value is returned as an empty string, never null.
                return string.IsNullOrEmpty(value) ? string.Empty : value;
            }
        }
    }
}
