// Plain stand-in of the device: serves the TCP configuration protocol with the wizard's own
// Communication code (frames, MS_* structures, MessageHelper), keeps its state in memory and
// advertises its configuration and video services by mDNS.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Makaretu.Dns;
using MultiSensorSetupWizard.Communication;
using MultiSensorSetupWizard.Firmware;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;

namespace MultiSensorDevice;

public record DeviceOptions
{
    /// <summary>Configuration port on the device's address; 0 takes a free one (kept across restarts).</summary>
    public int Port { get; init; } = ConnectionInfo.DefaultConfigurationPort;
    public int VideoPort { get; init; } = 10009;
    public string Password { get; init; } = "";
    public string Description { get; init; } = "MULTISENSOR0012AB";
    /// <summary>The address the device reports, and its DHCP lease when DHCP is on.</summary>
    public IPAddress Address { get; init; } = IPAddress.Loopback;
    public bool Dhcp { get; init; }
    public float FirmwareVersion { get; init; } = 1.00f;
    public float UpdatedFirmwareVersion { get; init; } = 1.10f;
    public int HardwareVersion { get; init; } = 0x10;
    public TimeSpan RestartTime { get; init; } = TimeSpan.FromSeconds(2);
}

public sealed class Device : IDisposable
{
    private const int MaskLength = MS_SetMaskingConfiguration.LEN_MASKING_DATA;

    /// <summary>
    /// Time a firmware block takes before it is answered, as a real device erases and writes flash: kept
    /// small, but long enough for the wizard's progress bar and Cancel to be seen on the 3-block bundle.
    /// </summary>
    private static readonly TimeSpan s_blockWriteTime = TimeSpan.FromMilliseconds(300);

    private readonly DeviceOptions _options;
    private readonly object _lock = new();
    private readonly List<TcpClient> _clients = [];
    private readonly SortedDictionary<uint, byte[]> _firmwareBlocks = [];
    private readonly MS_CFIG _wrongPasswordConfiguration;
    private ServiceDiscovery? _serviceDiscovery;
    private TcpListener? _listener;
    private bool _disposed;

    public Device(DeviceOptions options)
    {
        _options = options;
        Port = options.Port;
        Password = options.Password;
        FirmwareVersion = options.FirmwareVersion;
        Configuration = NewConfiguration(options.Password, options.Description, options.Address, options.Dhcp);
        _wrongPasswordConfiguration = NewConfiguration("", "", IPAddress.Any, false);
    }

    public int Port { get; private set; }
    public string Password { get; private set; }
    public MS_CFIG Configuration { get; private set; }
    public byte[] AlarmMask { get; } = new byte[MaskLength];
    public byte[] PreAlarmMask { get; } = new byte[MaskLength];
    public float FirmwareVersion { get; private set; }
    public int Restarts { get; private set; }
    public IPAddress Address => new(Configuration.sNetConf.bIpAddress);

    public void Start()
    {
        lock (_lock)
        {
            _listener = new TcpListener(Address, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = AcceptAsync(_listener);
            Advertise();
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            _disposed = true;
            Stop();
        }
    }

    private static MS_CFIG NewConfiguration(string password, string description, IPAddress address, bool dhcp)
    {
        var dto = new MultiSensorConfigurationDto
        {
            SerialNumber = long.TryParse(description.Replace("MULTISENSOR", ""), System.Globalization.NumberStyles.HexNumber, null, out var serial) ? serial : 0,
            Description = description,
            NetworkConfiguration = new MultiSensorNetworkConfigurationDto
            {
                IPAddress = address,
                Subnet = IPAddress.Parse("255.0.0.0"),
                Gateway = IPAddress.Loopback,
                BitField = dhcp ? 0 : (int)NetworkConfigurations.DisableDhcp,
                MACAddress = new PhysicalAddress([0x00, 0x50, 0xC2, .. address.GetAddressBytes()[1..]]),
            },
            RadarConfiguration = new MultiSensorRadarConfigurationDto { PassFilter = [new(), new()] },
            PIRConfiguration = [new(), new()],
        };
        return MultiSensorConfigurationDtoConverter.ToMS_CFIG(password, dto);
    }

    private void Stop()
    {
        _listener?.Stop();
        _listener = null;
        foreach (var client in _clients)
        {
            client.Close();
        }

        _clients.Clear();
        _serviceDiscovery?.Unadvertise();
        _serviceDiscovery?.Dispose();
        _serviceDiscovery = null;
    }

    /// <summary>Drops every connection and answers again after the restart time.</summary>
    private void Restart(float? firmwareVersion = null)
    {
        Stop();
        Task.Delay(_options.RestartTime).ContinueWith(_ =>
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }

                var configuration = Configuration;
                if (((NetworkConfigurations)configuration.sNetConf.nBitField).HasFlag(NetworkConfigurations.DisableDhcp) == false)
                {
                    configuration.sNetConf.bIpAddress = _options.Address.GetAddressBytes();
                    Configuration = configuration;
                }

                FirmwareVersion = firmwareVersion ?? FirmwareVersion;
                Restarts++;
            }

            Start();
        });
    }

    private void Advertise()
    {
        _serviceDiscovery = new ServiceDiscovery();
        foreach (var (service, port) in new[] { ("_MultiSensorNMS._tcp", Port), ("_MultiSensorVideo._tcp", _options.VideoPort) })
        {
            var profile = new ServiceProfile(MessageHelper.FromStringBytes(Configuration.szDesc), service, (ushort)port, [Address]);
            _serviceDiscovery.Advertise(profile);
            _serviceDiscovery.Announce(profile);
        }
    }

    private async Task AcceptAsync(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }

            lock (_lock)
            {
                _clients.Add(client);
            }

            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    private void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                while (true)
                {
                    var message = ReadRequest(stream);
                    byte[]? reply;
                    lock (_lock)
                    {
                        reply = Handle(message);
                    }

                    if (reply != null)
                    {
                        stream.Write(reply);
                    }
                }
            }
            catch (Exception)
            {
                // The peer closed the connection, or the device restarted.
            }
            finally
            {
                lock (_lock)
                {
                    _clients.Remove(client);
                }
            }
        }
    }

    /// <summary>Like MarshallingUtilities.ReadMessage, which needs a payload; a device info request has none.</summary>
    private static MultiSensorMessage ReadRequest(Stream stream)
    {
        var header = stream.Read<MS_MessageHeader>();
        var payload = new byte[header.LEN - sizeof(int) - sizeof(int)];
        stream.ReadExactly(payload);
        return header.STX == 0x34E0 ? new MultiSensorMessage(header, payload) : throw new InvalidDataException("Unexpected message prefix.");
    }

    private byte[]? Handle(MultiSensorMessage message)
    {
        var payload = message.Payload;
        var subtype = payload.Length >= 4 ? (MessageSubtype)BitConverter.ToUInt32(payload) : MessageSubtype.None;
        switch ((MessageType)message.Header.MSG_Type)
        {
            case MessageType.RequestReadConfiguration when subtype is MessageSubtype.ReadAlarmMaskConfiguration or MessageSubtype.ReadPreAlarmMaskConfiguration:
                var read = payload.ToStruct<MS_ReadMaskingConfiguration>();
                return Reply(MessageType.Configuration, new MS_MaskingConfiguration_Return
                {
                    Subtype = (int)subtype,
                    MaskData = IsPassword(read.nPassword) ? Mask(subtype).ToArray() : new byte[MaskLength]
                });

            case MessageType.RequestReadConfiguration:
                var request = payload.ToStruct<MS_CFIG_PasswordOnly>();
                return Reply(MessageType.Configuration, new MS_ReadWriteConfiguration_Return
                {
                    Subtype = (int)subtype,
                    CurrentConfiguration = IsPassword(request.nPassword) ? Configuration : _wrongPasswordConfiguration
                });

            case MessageType.Configuration when subtype == MessageSubtype.WriteConfiguration:
                var write = payload.ToStruct<MS_WriteConfiguration>();
                if (IsPassword(write.Configuration.nPassword))
                {
                    Configuration = write.Configuration;
                }

                return null;

            case MessageType.Configuration:
                var mask = Mask(subtype);
                payload.ToStruct<MS_SetMaskingConfiguration>().MaskData.CopyTo(mask, 0);
                return Reply(MessageType.Configuration, new MS_MaskingConfiguration_Return { Subtype = (int)subtype, MaskData = mask });

            case MessageType.ChangePassword:
                var change = payload.ToStruct<STR_MSG_1_setPassword>();
                var changed = IsPassword(change.oldPassword);
                if (changed)
                {
                    Password = MessageHelper.FromStringBytes(change.newPassword);
                    var configuration = Configuration;
                    configuration.nPassword = MessageHelper.ToStringBytes(Password, 64);
                    Configuration = configuration;
                }

                return Reply(MessageType.ChangePassword, new MS_ChangePassword_Return
                {
                    ReturnCode = (uint)(changed ? MessageReturnCode.PasswordChangeSuccess : MessageReturnCode.PasswordChangeFailure)
                });

            case MessageType.RequestDeviceInfo:
                return Reply(MessageType.DeviceInfo, new MS_DeviceInfoReturn
                {
                    nDeviceType = 1,
                    nHardwareVersion = _options.HardwareVersion,
                    fFirmwareVersion = FirmwareVersion
                });

            case MessageType.Firmware when subtype == MessageSubtype.DownloadFirmwareAndErase:
                var block = payload.ToStruct<MS_DownloadFirmware>();
                _firmwareBlocks[block.Address] = block.Payload;
                Thread.Sleep(s_blockWriteTime);
                return Reply(MessageType.Firmware, new MS_DownloadFirmwareReturn { Subtype = (int)subtype, Address = block.Address });

            case MessageType.Firmware when subtype == MessageSubtype.UpdateFirmware:
                var update = payload.ToStruct<MS_UpdateFirmware>();
                var image = _firmwareBlocks.Values.SelectMany(x => x).ToArray();
                _firmwareBlocks.Clear();
                if (update.Size == image.Length && update.CRC == CRC.CalcResult(image))
                {
                    Restart(_options.UpdatedFirmwareVersion);
                }

                return null;

            case MessageType.Restart:
                Restart();
                return null;
        }

        return null;
    }

    private bool IsPassword(byte[] password) => MessageHelper.FromStringBytes(password) == Password;

    private byte[] Mask(MessageSubtype subtype) =>
        subtype is MessageSubtype.ReadPreAlarmMaskConfiguration or MessageSubtype.SetPreAlarmMaskConfiguration ? PreAlarmMask : AlarmMask;

    /// <summary>Replies begin with the message header, which LEN does not count beyond type and version.</summary>
    private static byte[] Reply<T>(MessageType messageType, T reply) where T : struct
    {
        var bytes = reply.ToBytes();
        var headerSize = Marshal.SizeOf<MS_MessageHeader>();
        var header = new MS_MessageHeader
        {
            STX = 0x34E0,
            LEN = sizeof(int) + sizeof(int) + bytes.Length - headerSize,
            MSG_Type = (int)messageType,
        };
        header.ToBytes().CopyTo(bytes, 0);
        return bytes;
    }
}
