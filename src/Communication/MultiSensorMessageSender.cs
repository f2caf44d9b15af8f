/*
 * Wraps one TCP connection to a MultiSensor device. The constructor connects with a timeout and
 * opens the network stream. SendMessage writes a message's payload, and its generic overload then
 * reads replies until one has the expected message type. Replies of other types are logged and
 * dropped up to a lookahead count, after which InvalidOperationException is raised. Disposing
 * closes the stream and then the client.
 */
using System.Net;
using System.Net.Sockets;
using MultiSensorSetupWizard.Services;

namespace MultiSensorSetupWizard.Communication;

/// <summary>
/// Provides basic message sending functionality with MultiSensor devices via <see cref="TcpClient"/> and <see cref="NetworkStream"/>.
/// </summary>
public class MultiSensorMessageSender : IDisposable
{
    /// <summary>
    /// Read timeout passed when the stream is opened; it is separate from the connect timeout given
    /// to the constructor.
    /// </summary>
    private static readonly TimeSpan s_readTimeout = TimeSpan.FromSeconds(10);

    private const int MaxLookahead = 10;

    private readonly TcpClient _tcpClient;
    private readonly NetworkStream _stream;

    private bool _disposedValue;

    public MultiSensorMessageSender(MultiSensorConnectionInfo connectionInfo) : this(connectionInfo.Address,
        connectionInfo.Timeout)
    {
    }

    public MultiSensorMessageSender(DnsEndPoint address, TimeSpan timeout)
    {
        // Connects right away, so a failed or timed-out connect throws from the constructor.
        _tcpClient = GetTcpClient(address, timeout);
        _stream = MarshallingUtilities.GetStream(_tcpClient, s_readTimeout);
    }

    public TReturn SendMessage<TReturn>(MultiSensorMessage multiSensorMessage, MessageType expectedMessageReturnType,
        int maxLookahead = MaxLookahead)
        where TReturn : struct
    {
        _stream.Write(multiSensorMessage.Payload);

        return ReadNextMessage<TReturn>(_stream, expectedMessageReturnType, maxLookahead);
    }

    public void SendMessage(MultiSensorMessage multiSensorMessage)
    {
        _stream.Write(multiSensorMessage.Payload);
    }

    private T ReadNextMessage<T>(Stream stream, MessageType expectedMessageType, int maxLookahead)
        where T : struct
    {
        for (var i = 0; i < maxLookahead; i++)
        {
            // The returned payload is the header bytes followed by the message payload, so T is
            // built from the whole message.
            var (msg, payload) = ReadNextMessage(stream);
            var header = msg.Header;

            // Only the header's MSG_Type is compared. For example, with maxLookahead 10, nine
            // unrelated messages followed by the expected one still succeed, while ten unrelated
            // messages throw.
            if (header.MSG_Type == (uint)expectedMessageType)
            {
                return payload.ToStruct<T>();
            }

            this.LogDebug(
                $"Unexpected message {typeof(T).FullName}, SubType={expectedMessageType} : MSG_Type={header.MSG_Type}, LEN={header.LEN}, MSG_Ver={header.MSG_Ver}, Payload={Convert.ToHexString(msg.Payload)}");
        }

        throw new InvalidOperationException(
            $"Did not receive message of type '{expectedMessageType}' within {maxLookahead} messages.");
    }

    private static (MultiSensorMessage msg, byte[] payload) ReadNextMessage(Stream stream)
    {
        var message =
            MarshallingUtilities.ReadMessage(stream);

        var array = message.Header.ToBytes().Concat(message.Payload).ToArray();

        return (message, array);
    }

    private static TcpClient GetTcpClient(DnsEndPoint address, TimeSpan timeout)
    {
        var tcpClient = new TcpClient();

        // Waits on the async connect so that the connection timeout can be enforced. The client is
        // closed before throwing, on a timeout or a failed connect, so its socket is not leaked.
        try
        {
            if (!tcpClient.ConnectAsync(address.Host, address.Port).Wait(timeout))
            {
                throw new TimeoutException($"TcpClient.ConnectAsync timed out after {timeout.TotalSeconds}s");
            }
        }
        catch
        {
            tcpClient.Close();
            throw;
        }

        return tcpClient;
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls harmless; the stream is disposed before the
        // client.
        if (!_disposedValue)
        {
            if (disposing)
            {
                _stream.Dispose();
                _tcpClient.Dispose();
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
