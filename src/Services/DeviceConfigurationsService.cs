using MultiSensorSetupWizard.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MultiSensorSetupWizard.Services;

public class DeviceConfigurationsService : IDeviceConfigurationsService
{
    private readonly IOWrapper _io;
    
    private const string MultiSensorsProperty = "multisensors";
    private const string NameProperty = "name";
    private const string IpAddressProperty = "ip";
    private const string MacAddressProperty = "macAddress";
    private const string MdnsNameProperty = "mDNSName";
    private const string RtspProperty = "rtsp";
    private const string EndpointProperty = "endpoint";
    private const string NetworkManagerProperty = "networkManager";
    private const string InstanceProperty = "instance";
    private const string NodeProperty = "node";
    
    // We don't want to lose any other data that may have been there before us
    private JsonObject _configurationsRoot = new JsonObject();

    // Real strongly typed list of our devices to spread around
    private List<DeviceConfiguration> _deviceConfigurations = [];

    // Set when the file exists but could not be read or parsed, so that Save does not overwrite it
    private Exception? _loadError;
    
    public DeviceConfigurationsService(IOWrapper io)
    {
        _io = io;
        Reload();
    }

    public void Reload()
    {
        // Replaces the whole tree, so unsaved additions or removals made since the last load are
        // dropped.
        _configurationsRoot = LoadConfigurations();
        
        // All we care about is the multisensor devices
        if (_configurationsRoot[MultiSensorsProperty] is not JsonArray multiSensorDevices)
        {
            // Creating the array here keeps the invariant that the root always holds a
            // multisensors array, which AddConfiguration and RemoveConfiguration rely on.
            multiSensorDevices = [];
            _configurationsRoot[MultiSensorsProperty] = multiSensorDevices;
        }
        
        // Only object entries become configurations; other array elements stay in the array
        // untouched and are written back on save, but cannot be reached through the indexer.
        _deviceConfigurations = (from obj in multiSensorDevices.OfType<JsonObject>() select new DeviceConfiguration(obj)).ToList();
    }

    public void Save()
    {
        // A file that could not be read is kept as it is rather than replaced by the empty root.
        if (_loadError != null)
            throw new IOException($"Not saved, because {ConfigurationsFilePath} could not be read", _loadError);
        SaveConfigurations(_configurationsRoot);
    }

    ///////////////////////////////////////////  DICTIONARY /////////////////////////////////////////////////
    public int Count => _deviceConfigurations.Count;

    public IDeviceConfiguration this[int index] => _deviceConfigurations[index];
    
    ///////////////////////////////////////////  ENUMERABLE /////////////////////////////////////////////////
    public IEnumerator<IDeviceConfiguration> GetEnumerator() => _deviceConfigurations.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _deviceConfigurations.GetEnumerator();

    ///////////////////////////////////////////  HELPER STUFF /////////////////////////////////////////////////
    // Adjusts the collection but doesn't save it
    public IDeviceConfiguration AddConfiguration()
    {
        // The new entry starts empty, so every property reads back its default until set; it
        // reaches the file only when Save is called.
        var configuration = new DeviceConfiguration(new JsonObject());
        if(_configurationsRoot[MultiSensorsProperty] is JsonArray array)
            array.Add(configuration.Root);
        _deviceConfigurations.Add(configuration);
        return configuration;
    }
    
    // Adjusts the collection but doesn't save it
    public void RemoveConfiguration(IDeviceConfiguration configuration)
    {
        // Only instances created by this service carry the JsonObject that must be removed from
        // the tree.
        if (configuration is not DeviceConfiguration deviceConfiguration)
            throw new ArgumentException("IDeviceConfiguration from other source", nameof(configuration));
        
        // Removal is by reference, so only an object that came from this service's own tree is
        // taken out of the JSON array.
        _deviceConfigurations.Remove(deviceConfiguration);
        if(_configurationsRoot[MultiSensorsProperty] is JsonArray array)
            array.Remove(deviceConfiguration.Root);
    }
    
    ///////////////////////////////////////////  IMPLEMENTATION CODE /////////////////////////////////////////////////
    
    private static string ConfigurationsFilePath =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Bellarel", "MultiSensor", "config.json");
    /// <summary>
    /// A missing file or a top-level value that is not an object yields an empty root, so a later
    /// Save overwrites the file with just the multisensors array. A file that cannot be read or
    /// parsed also yields an empty root, but Save then refuses to overwrite it.
    /// </summary>
    private JsonObject LoadConfigurations()
    {
        _loadError = null;
        try
        {
            var filePath = ConfigurationsFilePath;
            this.LogInfo($"Loading from: {filePath}");
            if (!_io.FileExists(filePath))
               return new JsonObject();

            var json = _io.FileRead(filePath, Encoding.UTF8);
            var options = new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip
            };
            // Comments in a hand-edited file are skipped instead of failing the parse; they are
            // not written back on save.
            return JsonNode.Parse(json, documentOptions: options) as JsonObject ?? new JsonObject();
        }
        catch (Exception exc)
        {
            this.LogError(exc);
            _loadError = exc;
            return new JsonObject();
        }
    }
    
    /// <summary>
    /// Errors are logged and rethrown, so a caller knows that the changes were not saved.
    /// </summary>
    private void SaveConfigurations(JsonObject configurations)
    {
        try
        {
            var filePath = ConfigurationsFilePath;
            this.LogInfo($"Saving to: {filePath}");
            var text = configurations.ToJsonString(new JsonSerializerOptions
            {
                WriteIndented = true,
                IndentCharacter = ' ',
                IndentSize = 2
            });
            _io.FileWrite(filePath, text, Encoding.UTF8);
        }
        catch (Exception exc)
        {
            this.LogError(exc);
            throw;
        }
    }

    ///////////////////////////////////////////  IMPLEMENTATION CLASS /////////////////////////////////////////////////

    // Make this just really easy to follow implementation wise
    
    private sealed class DeviceConfiguration(JsonObject configurationRoot) : IDeviceConfiguration
    {
        /// <summary>
        /// The configuration reads and writes this node in place, so changes show up in the shared
        /// root and are saved with it.
        /// </summary>
        public JsonObject Root => configurationRoot;
        
        // Name (our preferred one)
        public string Name
        {
            get => Get(string.Empty, NameProperty);
            set => Set(value,NameProperty);      
        }
        
        // IPAddress -it would be nice to be able to extend to multiple or NICs, if we take that path early on it is best to adjust the schema
        public IPAddress? IpAddress
        {
            get
            {
                // A missing, empty or unparsable address reads as null rather than throwing.
                if (!IPAddress.TryParse(Get(string.Empty, IpAddressProperty), out var ipAddress))
                    return null;
                return ipAddress;
            }
            set => Set(value?.ToString(),IpAddressProperty);
        }
        
        // Serial numbers are a MAC address
        public PhysicalAddress MacAddress
        {
            get
            {
                // An unparsable or missing value reads as PhysicalAddress.None.
                if(!PhysicalAddress.TryParse(Get(string.Empty, MacAddressProperty), out var serialNumber)) 
                    return PhysicalAddress.None;
                return serialNumber; 
            }
            // Stored in PhysicalAddress.ToString form, hex digits with no separators.
            set => Set(value.ToString(),MacAddressProperty);
        }
        
        // mDNSServiceName so we can have multiple streamers on the same device we always need to include this item
        public string MdnsName
        {
            get => Get(string.Empty, MdnsNameProperty);
            set => Set(value,MdnsNameProperty);      
        }
        
        // rtsp://ipaddress/channel#_0 //2
        public string RtspEndpoint
        {
            get => Get(string.Empty, RtspProperty, EndpointProperty);
            set => Set(value,RtspProperty, EndpointProperty);
        }
        
        // This may just seem odd, but it would be typical for a system integrator to set up and device and have the network manager data for downstream consumers
        // By having GStreamer and Subscriber both read this, we only have to set it once
        public int NetworkManagerInstance
        {
            // Zero doubles as the value for a missing entry, so it cannot be told apart from an
            // explicitly stored zero.
            get => Get(0, NetworkManagerProperty, InstanceProperty);
            set => Set(value,NetworkManagerProperty, InstanceProperty);
        }
        
        // This may just seem odd, but it would be typical for a system integrator to set up and device and have the network manager data for downstream consumers
        // By having GStreamer and Subscriber both read this, we only have to set it once
        public int NetworkManagerNode
        {
            get => Get(0, NetworkManagerProperty, NodeProperty);
            set => Set(value,NetworkManagerProperty, NodeProperty);
        }

        /// <summary>
        /// Generic method to get a value from the JSON node tree
        /// </summary>
        /// <param name="defaultValue">The default value</param>
        /// <param name="path">The path to the desired value from the root of the file</param>
        /// <typeparam name="T">Type of value</typeparam>
        /// <returns>The default if it doesn't exist otherwise the value at the requested path</returns>
        /// <exception cref="ArgumentException"></exception>
        private T Get<T>(T defaultValue, params string[] path)
        {
            if (path.Length == 0)
                throw new ArgumentException("cannot have empty path");

            // A missing or non-object step turns location into null, which then stays null through
            // the rest of the path.
            JsonNode? location = configurationRoot;
            foreach (var property in path)
            {
                var jsonObject = location as JsonObject;
                location = jsonObject?[property];
            }
            // We might be here if a sub property is missing
            if (location is null) 
                return defaultValue;

            try
            {
                // The conversion may fail if it can't convert, or if a parent value is a number
                return location.GetValue<T>();
            }
            catch
            {
                // just treat bad values like a missing value
                return defaultValue;
            }
        }
        
        /// <summary>
        /// Generic method to set a value (file is not updated until configuration is saved) 
        /// </summary>
        /// <param name="value">Value to set (Standard JSON types, numbers, strings, or char)</param>
        /// <param name="path">The path to the item of interest</param>
        /// <typeparam name="T">Type of value</typeparam>
        /// <exception cref="ArgumentException"></exception>
        private void Set<T>(T value, params string[] path)
        {
            if (path.Length == 0)
                throw new ArgumentException("cannot have empty path");
            
            JsonObject location = configurationRoot; 
            // Right up until the last item, we 'Get' it, if it isn't there we create new JsonObjects that need to be inserted
            for (int i = 0; i < path.Length - 1; i++)
            {
                // A non-object value in the way, such as a number, is replaced by a new object, so
                // its old value is lost.
                if (location[path[i]] is JsonObject jsonObject)
                {
                    location = jsonObject;
                    continue;
                }
                var newObj = new JsonObject();
                location[path[i]] = newObj;
                location = newObj;
            }
            // Now that we are at the parent of interest just assign it
            location[path[^1]] = JsonValue.Create(value);
        }
    }
}
