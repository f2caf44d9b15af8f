// Plain stand-in of the device, a console program. Options:
//   --port N  --password TEXT  --description MULTISENSOR0012AB  --ip 127.0.0.1  --dhcp
//   --firmware 1.00  --updated-firmware 1.10  --restart-seconds 2
using System.Globalization;
using System.Net;
using MultiSensorDevice;

var options = new DeviceOptions();
for (var i = 0; i < args.Length; i++)
{
    string Next() => args[++i];
    float NextFloat() => float.Parse(Next(), CultureInfo.InvariantCulture);
    options = args[i] switch
    {
        "--port" => options with { Port = int.Parse(Next(), CultureInfo.InvariantCulture) },
        "--password" => options with { Password = Next() },
        "--description" => options with { Description = Next() },
        "--ip" => options with { Address = IPAddress.Parse(Next()) },
        "--dhcp" => options with { Dhcp = true },
        "--firmware" => options with { FirmwareVersion = NextFloat() },
        "--updated-firmware" => options with { UpdatedFirmwareVersion = NextFloat() },
        "--restart-seconds" => options with { RestartTime = TimeSpan.FromSeconds(NextFloat()) },
        _ => throw new ArgumentException($"Unknown option {args[i]}"),
    };
}

using var device = new Device(options);
device.Start();
Console.WriteLine($"{options.Description} at {device.Address}, configuration port {device.Port}");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;
