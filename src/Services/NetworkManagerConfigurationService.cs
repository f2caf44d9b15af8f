/*
 * Reads and writes per-instance NM.xml files under an installation folder taken from the registry,
 * and places a MultiSensor as a node in one of up to ten instances. The constructor resolves the
 * folder and the service executable's version once, and later path and status checks reuse them.
 * AddOrUpdateMultiSensor asks GetMultiSensorNetworkManager for an instance; that method loads all
 * files through GetNetworkManagers and Deserialize. AddOrUpdateMultiSensor then edits the
 * instance's node list and writes the file back with SerializeToXml. RemoveMultiSensor rewrites
 * the file and restarts that instance's Windows service in the background through
 * IServiceStatusService.
 */
using MultiSensorSetupWizard.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace MultiSensorSetupWizard.Services
{
    public class NetworkManagerConfigurationService : INetworkManagerConfigurationService
    {
        /// <summary>
        /// Registry key used for Network Manager installations
        /// </summary>
        public const string RegistryKeyPath = @"SOFTWARE\WOW6432Node\Bellarel\Network Manager";
        /// <summary>
        /// Registry key under <see cref="RegistryKeyPath"/> for the installation folder.
        /// </summary>
        public const string InstallationFolderKey = @"ROOTDIR";
        /// <summary>
        /// Minimum required version of NM Service.exe for proper MultiSensor support, in the visible
        /// form of the file version (2.60.0.0 => 2.600).
        /// </summary>
        public static readonly Version MinimumSupportedVersion = new Version(2, 600);
        /// <summary>
        /// Shared folder name used inside the Network Manager installation folder.
        /// </summary>
        public const string ConfigFolderPrefix = "Network";
        /// <summary>
        /// Network Manager configuration file name used inside of bot the <see cref="InstallationFolder"/>  and <see cref="ConfigFolderPrefix"/> directories.
        /// </summary>
        public const string ConfigFileName = "NM.xml";
        /// <summary>
        /// File name of the Network Manager Windows service.
        /// </summary>
        public const string ServiceExeName = "NM Service.exe";
        /// <summary>
        /// NIU <see cref="CommType"/> for DCP.
        /// </summary>
        public const int NIUCommType = 3;
        /// <summary>
        /// Maximum number of Network Manager Services that may be configured.
        /// </summary>
        public const int MaxNetworkManagerServices = 10;
        /// <summary>
        /// The maximum number of devices a single Network Manager instance supports.
        /// </summary>
        public const int MaxDevicesPerService = 30;
        /// <summary>
        /// Legacy MultiSensor NM device type.
        /// </summary>
        private const string MultiSensorDeviceType = "Cf";
        /// <summary>
        /// Encoding for NM files.
        /// </summary>
        public static readonly Encoding NetworkManagerXmlEncoding = new UnicodeEncoding(false, true);

        /// <summary>
        /// Containers <see cref="NetworkManagerConfigModel"/> and instance id.
        /// </summary>
        public class NetworkManagerConfiguration
        {
            public NetworkManagerConfiguration(int instanceId, NetworkManagerConfigModel model)
            {
                Id = instanceId;
                Model = model;
            }

            /// <summary>
            /// This is the instance number n that selects the "Network n" folder and the service
            /// name suffix.
            /// </summary>
            public int Id { get; set; }
            public NetworkManagerConfigModel Model { get; set; }
        }

        private readonly IOWrapper _io;
        private readonly IServiceStatusService _serviceStatusService;
        /// <summary>
        /// A null or empty value means no installation was found; GetNetworkManagers and
        /// GetNetworkManagerInstallationStatus check for this before using the folder.
        /// </summary>
        private readonly string? _installationFolder;
        /// <summary>
        /// Null when the executable's version could not be read, which
        /// GetNetworkManagerInstallationStatus reports as VersionNotSupported.
        /// </summary>
        private readonly Version? _nmServiceVersion;

        public NetworkManagerConfigurationService(IServiceStatusService serviceStatusService, IOWrapper io)
        {
            _io = io;
            _serviceStatusService = serviceStatusService;
            // When this comes back empty, Path.Combine below yields just the executable file name
            // as the path to check.
            _installationFolder = _io.GetRegistryValue(RegistryKeyPath, InstallationFolderKey);
            // Only resolves when TryGetFileVersion returns true, which requires a non-empty
            // converted version such as "2.600", which parses to major 2, minor 600.
            _nmServiceVersion = _io.TryGetFileVersion(Path.Combine(_installationFolder, ServiceExeName), out string? nmServiceFileVersion) ? Version.Parse(nmServiceFileVersion) : null;
        }

        /// <summary>
        /// Returns null both for empty input and for any parse error, so callers treat a malformed
        /// file like a missing one.
        /// </summary>
        public NetworkManagerConfigModel? Deserialize(string xml)
        {
            NetworkManagerConfigModel? config = null;

            try
            {
                if (string.IsNullOrEmpty(xml))
                {
                    return null;
                }

                // Removes any leading U+FEFF characters, which would otherwise sit before the XML
                // declaration and make parsing fail; SerializeToXml output begins with one.
                xml = xml.TrimStart('\uFEFF');
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(NetworkManagerConfigModel));
                // DTDs are refused and no resolver is set, so the reader loads no external
                // entities, and whitespace-only nodes are skipped.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true };
                using StringReader stringReader = new StringReader(xml);
                using var reader = XmlReader.Create(stringReader, settings);
                config = (NetworkManagerConfigModel) xmlSerializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                this.LogError(ex, nameof(Deserialize));
            }

            return config;
        }

        public string? Serialize(NetworkManagerConfigModel config)
        {
            try
            {
                // This wrapper returns null instead of throwing. AddOrUpdateMultiSensor and
                // RemoveMultiSensor call SerializeToXml directly, so their failures reach their
                // own handling instead.
                return SerializeToXml(config);
            }
            catch (Exception ex)
            {
                this.LogError(ex, nameof(Serialize));
            }

            return null;
        }

        private static string SerializeToXml(NetworkManagerConfigModel config) 
        {
            var xmlSerializer = new XmlSerializer(typeof(NetworkManagerConfigModel));
            // Uses the same UTF-16 little-endian encoding with byte-order mark as reading does, so
            // the XML declaration names utf-16.
            var xmlWriterSettings = new XmlWriterSettings { Indent = true, Encoding = NetworkManagerXmlEncoding };
            var ns = new XmlSerializerNamespaces();
            // Mapping an empty prefix to an empty namespace stops XmlSerializer from adding its
            // default xsi and xsd declarations to the root.
            ns.Add(string.Empty, string.Empty);

            using MemoryStream stream = new MemoryStream();
            // The writer is disposed before the stream is read, so all buffered output is flushed
            // into it.
            using (var xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
            {
                xmlSerializer.Serialize(xmlWriter, config, ns);
            }

            // Decoding the raw bytes keeps the writer's byte-order mark as a leading U+FEFF
            // character in the string; Deserialize trims it when the file is read back.
            string toNMFormat = xmlWriterSettings.Encoding.GetString(stream.ToArray());
            // Rewrites each self-closing element as an open and close pair on two lines with the
            // same indent. For example, '<LOGGING />' becomes '<LOGGING >' followed by
            // '</LOGGING>' on the next line.
            return Regex.Replace(toNMFormat, @"^(?<indent>\s*)<(?<tag>\w+)(?<attrs>[^>]*)\s*/>", "${indent}<${tag}${attrs}>\r\n${indent}</${tag}>", RegexOptions.Multiline);
        }

        public List<NetworkManagerConfiguration> GetNetworkManagers()
        {
            var configs = new List<NetworkManagerConfiguration>();

            try
            {
                // With no known installation folder, the result is an empty list.
                if (string.IsNullOrEmpty(_installationFolder))
                {
                    return configs;
                }

                // Probes ids 1 through 10 in order, so the list is sorted by id with gaps skipped.
                // Files that fail to parse are left out rather than stopping the scan.
                for (int instanceId = 1; instanceId <= MaxNetworkManagerServices; instanceId++)
                {
                    var configPath = GetConfigXMLPath(instanceId);

                    if (_io.FileExists(configPath))
                    {
                        string xml = _io.FileRead(configPath, NetworkManagerXmlEncoding);
                        NetworkManagerConfigModel? config = Deserialize(xml);
                        if (config != null)
                        {
                            configs.Add(new(instanceId, config));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogError($"Error while retrieving network managers: {ex}", nameof(GetNetworkManagers));
            }

            return configs;
        }

        public NetworkManagerAddOrUpdateResult AddOrUpdateMultiSensor(IDeviceConfiguration config, string originalIP)
        {
            try
            {
                // The result may be an in-memory instance with no file yet; the write below then
                // creates its file.
                NetworkManagerConfiguration? networkManagerConfiguration = GetMultiSensorNetworkManager(config, originalIP);
                if (networkManagerConfiguration == null)
                {
                    this.LogInfo("No free Network Manager Services to support this MultiSensor", nameof(AddOrUpdateMultiSensor));
                    return new NetworkManagerAddOrUpdateResult(false, 0, 0);
                }

                var networkManager = networkManagerConfiguration.Model;
                // These lines fill in sections that a new or sparse file lacks. Version takes the
                // detected executable version string (for example "2.600") and stays null if none
                // was read.
                networkManager.Version ??= _nmServiceVersion?.ToString();
                networkManager.NIU ??= new NIU { CommType = NIUCommType };
                networkManager.NODES ??= new NODES();
                networkManager.NODES.NodeList ??= new List<NODE>();
                networkManager.NODES.DbVer ??= "1";

                // If the device already has an instance number, this matches the node id within
                // that same instance; otherwise it matches on originalIP.
                var node = networkManager.NODES.NodeList.FirstOrDefault(node => config.NetworkManagerInstance > 0 ? node.Id == config.NetworkManagerNode && (networkManagerConfiguration.Id == config.NetworkManagerInstance) : node.IP == originalIP);
                if (node == null)
                {
                    // Takes the lowest unused id from 1 to 30, or 0 if all are taken. For example,
                    // ids 1, 2 and 4 in use give 3.
                    var id = Enumerable.Range(1, MaxDevicesPerService).FirstOrDefault(x => !networkManager.NODES.NodeList.Any(node => node.Id == x));
                    node = new NODE { Id = id, Logging = 0 };
                    networkManager.NODES.NodeList.Add(node);
                }

                // Existing and new nodes alike are overwritten with the device's current IP, type
                // and description.
                node.IP = config.IpAddress?.ToString();
                node.Type = 0x0A00;
                node.Description = "MultiSensor";

                var configFilepath = GetConfigXMLPath(networkManagerConfiguration.Id);
                // A serialization or write failure lands in the catch below and produces a failed
                // result.
                _io.FileWrite(configFilepath, SerializeToXml(networkManager), NetworkManagerXmlEncoding);

                // These are the values RemoveMultiSensor later expects in
                // config.NetworkManagerInstance and config.NetworkManagerNode.
                return new NetworkManagerAddOrUpdateResult(true, networkManagerConfiguration.Id, node.Id);
            }
            catch (Exception ex)
            {
                this.LogError(ex, nameof(AddOrUpdateMultiSensor));
            }

            return new NetworkManagerAddOrUpdateResult(false, 0, 0);
        }

        public bool RemoveMultiSensor(IDeviceConfiguration config)
        {
            // Re-reads every file, so removal works from the state on disk. An instance number
            // with no readable file matches nothing, and the method returns false.
            var networkManager = GetNetworkManagers().FirstOrDefault(x => x.Id == config.NetworkManagerInstance);
            var nodes = networkManager?.Model?.NODES?.NodeList;
            // RemoveAll drops every node with that id, and the file is rewritten only when at
            // least one node was removed.
            if (nodes != null && nodes.RemoveAll(x => x.Id == config.NetworkManagerNode) > 0)
            {
                var path = GetConfigXMLPath(config.NetworkManagerInstance);
                _io.FileWrite(path, SerializeToXml(networkManager.Model), NetworkManagerXmlEncoding);

                this.LogInfo($"Restarting Network Manager service {config.NetworkManagerInstance}", nameof(RemoveMultiSensor));
                // The restart runs on the thread pool and is not awaited. The method therefore
                // returns true before the service is back up, and a failed restart does not show
                // up here.
                Task.Run(() => _serviceStatusService.RestartService(GetServiceName(config.NetworkManagerInstance)));
                return true;
            }

            this.LogError($"Unable to remove MultiSensor at instance {config.NetworkManagerInstance} node {config.NetworkManagerNode}", nameof(RemoveMultiSensor));
            return false;
        }

        private static string GetServiceName(int id)
        {
            // Appends the instance number after a space, so instance 3 gives the shared service
            // name followed by " 3".
            return $"{INetworkManagerConfigurationService.WindowsServiceName} {id}";
        }

        public void RestartService(int id)
        {
            var name = GetServiceName(id);
            _serviceStatusService.RestartService(name);
        }

        public void StopService(int id)
        {
            var name = GetServiceName(id);
            _serviceStatusService.StopService(name);
        }

        public NetworkManagerInstallationStatus GetNetworkManagerInstallationStatus()
        {
            if (string.IsNullOrEmpty(_installationFolder))
            {
                return NetworkManagerInstallationStatus.NotInstalled;
            }

            if (_nmServiceVersion == null)
            {
                return NetworkManagerInstallationStatus.VersionNotSupported;
            }

            // Version compares major and then minor. A converted "2.550" (minor 550) is below the
            // 2.600 minimum, while "2.610" passes.
            return _nmServiceVersion >= MinimumSupportedVersion ? NetworkManagerInstallationStatus.Installed : NetworkManagerInstallationStatus.VersionNotSupported;
        }

        private string GetConfigXMLPath(int instanceId)
        {
            // Instance 2 resolves to the installation folder, then "Network 2", then NM.xml,
            // joined with the platform separator.
            return Path.Combine(Path.Combine(_installationFolder, $"{ConfigFolderPrefix} {instanceId}"), ConfigFileName);
        }

        /// <summary>
        /// Chooses an instance in this priority order: a new instance 1 when no file was read; then
        /// a MultiSensor-type instance that already holds the device; then the lowest-id
        /// MultiSensor instance with fewer than 30 nodes; then a new instance at the lowest unused
        /// id. Returns null when ids 1 to 10 are all taken.
        /// </summary>
        private NetworkManagerConfiguration? GetMultiSensorNetworkManager(IDeviceConfiguration config, string originalIP)
        {
            var configs = GetNetworkManagers();

            // find any instances with network managers of type Cf
            if (configs.Count == 0)
            {
                // no instances found so create a new configuration and start the service
                var networkManagerConfiguration = new NetworkManagerConfiguration(1, new NetworkManagerConfigModel { Type = MultiSensorDeviceType });
                configs.Add(networkManagerConfiguration);
                return networkManagerConfiguration;
            }

            //instance found, check if the MultiSensor exists in the NM.xml
            foreach(var configuration in configs)
            {
                if(configuration.Model.Type == MultiSensorDeviceType)
                {
                    // Uses the same match rule as AddOrUpdateMultiSensor, so the node it then
                    // looks up is found in the returned instance.
                    if(configuration.Model.NODES?.NodeList?.Any(node => config.NetworkManagerInstance > 0 ? node.Id == config.NetworkManagerNode && configuration.Id == config.NetworkManagerInstance : node.IP == originalIP) == true)
                    {
                        return configuration;
                    }
                }
            }

            //instance found, but MultiSensor does not exist in the NM.xml, check if an instance has space for more nodes
            var networkManager = configs
                .Where(p => p.Model.Type == MultiSensorDeviceType && (p.Model.NODES?.NodeList?.Count ?? 0) < MaxDevicesPerService)
                .OrderBy(p => p.Id)
                .FirstOrDefault();
            if (networkManager != null)
            {
                //network manager with free nodes found
                return networkManager;
            }
            else
            {
                //no network managers with free nodes, create a new instance
                var id = Enumerable.Range(1, MaxNetworkManagerServices).FirstOrDefault(id => !configs.Any(c => c.Id == id));
                // Instances of any type count as using their id, and FirstOrDefault gives 0 when
                // none of 1 to 10 is free. For example, files for ids 1, 2 and 5 give 3.
                if(id > 0)
                {
                    var networkManagerConfiguration = new NetworkManagerConfiguration(id, new NetworkManagerConfigModel { Type = MultiSensorDeviceType });
                    configs.Add(networkManagerConfiguration);
                    return networkManagerConfiguration;
                }
            }

            return null;
        }
    }
}
