/*
 * Holds the endpoint, password and timeout used to reach a device. The host-based constructor
 * builds an IPv4 DnsEndPoint on port 10013 unless a port is given, and both constructors fall back
 * to a 30-second timeout.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace MultiSensorSetupWizard.Models
{
    public class ConnectionInfo
    {
        public const int DefaultConfigurationPort = 10013;
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        public ConnectionInfo(DnsEndPoint address, string password, TimeSpan? timeout = null)
        {
            Address = address;
            Password = password;
            Timeout = timeout ?? DefaultTimeout;
        }

        /// <summary>
        /// Chains to the endpoint constructor, so a null timeout is resolved there, and the
        /// endpoint is fixed to AddressFamily.InterNetwork.
        /// </summary>
        public ConnectionInfo(string host, string password, int? port = null, TimeSpan? timeout = null)
           : this(new DnsEndPoint(host, port ?? DefaultConfigurationPort, AddressFamily.InterNetwork), password, timeout)
        {
        }

        public DnsEndPoint Address { get; }
        public string Password { get; }
        public TimeSpan Timeout { get; }
    }
}
