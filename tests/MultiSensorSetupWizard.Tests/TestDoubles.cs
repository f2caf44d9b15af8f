/*
 * Three IO and service implementations for the tests. MemoryIO keeps files in a dictionary and can
 * refuse writes, FolderIO passes file access through to IOImplementation but fixes the service
 * version and registry answer, and ServiceStatusDouble reports Unknown and ignores stop and
 * restart.
 */
using System.Text;
using MultiSensorSetupWizard.Services;

namespace MultiSensorSetupWizard.Tests;

/// <summary>Files kept in memory, or refused as a folder without write access refuses them; no registry.</summary>
public class MemoryIO : IOWrapper
{
    public Dictionary<string, string> Files { get; } = new();
    public bool RefuseWrites { get; set; }
    public bool FileExists(string path) => Files.ContainsKey(path);
    /// <summary>
    /// Reading a path that was never written throws KeyNotFoundException from the dictionary
    /// indexer.
    /// </summary>
    public string FileRead(string path, Encoding encoding) => Files[path];
    /// <summary>
    /// The throw expression runs before the assignment, so a refused write leaves Files unchanged.
    /// </summary>
    public void FileWrite(string path, string text, Encoding encoding) => Files[path] = RefuseWrites ? throw new UnauthorizedAccessException(path) : text;
    /// <summary>
    /// Never reports a file version.
    /// </summary>
    public bool TryGetFileVersion(string path, out string version) { version = ""; return false; }
    public string GetRegistryValue(string registryPath, string keyName) => "";
}

/// <summary>Real files; the registry answers with a temporary folder, the service with the given version.</summary>
public class FolderIO(string folder, string serviceVersion = "2.600") : IOWrapper
{
    private readonly IOImplementation _io = new();
    public bool FileExists(string path) => _io.FileExists(path);
    public string FileRead(string path, Encoding encoding) => _io.FileRead(path, encoding);
    public void FileWrite(string path, string text, Encoding encoding) => _io.FileWrite(path, text, encoding);
    /// <summary>
    /// An empty serviceVersion makes this return false, which models a service with no readable
    /// version.
    /// </summary>
    public bool TryGetFileVersion(string path, out string version) { version = serviceVersion; return version != ""; }
    /// <summary>
    /// Every registry lookup, whatever its path and key, answers with the test folder, so files the
    /// services build from it stay inside that folder.
    /// </summary>
    public string GetRegistryValue(string registryPath, string keyName) => folder;
}

public class ServiceStatusDouble : IServiceStatusService
{
    /// <summary>
    /// Emits Unknown once and then completes.
    /// </summary>
    public IObservable<ServiceStatus> GetServiceStatus(string serviceName) => System.Reactive.Linq.Observable.Return(ServiceStatus.Unknown);
    public void StopService(string serviceName) { }
    public void RestartService(string serviceName) { }
}
