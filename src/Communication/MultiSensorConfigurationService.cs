/*
 * Configures a MultiSensor device over the network by building request messages with MessageHelper
 * and sending each one over a new MultiSensorMessageSender connection. Each public operation that
 * contacts the device first reads the configuration with the caller's password. That read fails
 * with UnauthorizedAccessException when the configuration's IP address equals s_emptyIPAddress or
 * when an ArgumentException is raised. Writes are then checked by reading back: Save reloads the
 * configuration, and SaveMaskingData compares the mask bytes the device returns. Firmware download
 * instead keeps one connection open for all blocks and ends with an update message carrying the
 * byte count and CRC. Connection details travel in MultiSensorConnectionInfo, and the class keeps
 * no state between calls.
 */
using System;
using System.Net;
using System.Threading;
using MultiSensorSetupWizard.Services;

namespace MultiSensorSetupWizard.Communication;

/// <summary>
/// Provides functionality to configure MultiSensor devices.
/// </summary>
/// <remarks>
/// <para> 
/// This class encapsulates functionality to configure MultiSensor devices in an accessible manner.
/// </para>
/// <para>
/// Not intended to be thread safe. Thread access should be implemented at a higher level.
/// </para>
/// </remarks>
public class MultiSensorConfigurationService : IMultiSensorConfigurationService, IMultiSensorFirmwareService
{
    /// Represents a default, empty IP address.
    private static readonly IPAddress s_emptyIPAddress = new([0x00, 0x00, 0x00, 0x00]);

    public MultiSensorConnectionInfo ChangePassword(MultiSensorConnectionInfo connectionInfo, string newPassword)
    {
        // An unchanged password returns the same info without opening any connection, so the old
        // password is not checked in that case.
        if (connectionInfo.Password == newPassword)
        {
            return connectionInfo;
        }

        // Checks the old password by reading the configuration; if this throws
        // UnauthorizedAccessException, no change message is sent.
        VerifyPasswordValid(connectionInfo);

        // Fast-path to change only password.
        var multiSensorMessage = MessageHelper.CreateChangePasswordMessage(connectionInfo.Password, newPassword);
        var multiSensorReturn = SendMessage<MS_ChangePassword_Return>(connectionInfo.Address, multiSensorMessage, connectionInfo.Timeout, MessageType.ChangePassword);
        // Only the PasswordChangeSuccess return code counts as success; any other code raises
        // InvalidOperationException, and the caller's info keeps the old password.
        if (multiSensorReturn.ReturnCode != (uint)MessageReturnCode.PasswordChangeSuccess)
        {
            throw new InvalidOperationException("Password could not be saved.");
        }

        // Returns new info with the same endpoint and timeout, so later calls authenticate with
        // the new password.
        return new MultiSensorConnectionInfo(connectionInfo.Address, newPassword, connectionInfo.Timeout);
    }

    public MultiSensorConfigurationDto Load(MultiSensorConnectionInfo connectionInfo)
    {
        // The configuration read that checks the password is reused as the result; three more
        // connections then fill in the pre-alarm mask, the alarm mask and the device info, in that
        // order.
        var configurationData = VerifyPasswordValid(connectionInfo);
        configurationData.PreAlarmMaskData = ReadMaskingData(connectionInfo, MaskingType.PreAlarm);
        configurationData.AlarmMaskData = ReadMaskingData(connectionInfo, MaskingType.Alarm);
        configurationData.DeviceInfo = ReadDeviceInfoMessage(connectionInfo);
        return configurationData;
    }

    public MultiSensorConnectionInfo Save(MultiSensorConnectionInfo connectionInfo,
        MultiSensorConfigurationDto configurationData, bool restart = false, TimeSpan? restartDelay = default)
    {
        // 1. Ensure connection success with old password before attempting password update.
        VerifyPasswordValid(connectionInfo);

        // 2. Update the configuration.
        var multiSensorMessage = MessageHelper.CreateConfigurationWriteMessage(
            MultiSensorConfigurationDtoConverter.ToMS_CFIG(connectionInfo.Password, configurationData));
        // Sent without waiting for a reply; whether it worked is judged by the read-back in step
        // 4.
        SendMessage(connectionInfo.Address, multiSensorMessage, connectionInfo.Timeout);

        // 3. Update the masks
        WriteMaskingData(connectionInfo, MaskingType.PreAlarm, configurationData.PreAlarmMaskData);
        // The mask bytes returned for both mask writes are discarded here.
        WriteMaskingData(connectionInfo, MaskingType.Alarm, configurationData.AlarmMaskData);

        // 4. Ensure successful update after password/configuration write.
        var savedConfiguration = LoadConfiguration(connectionInfo.Address, connectionInfo.Password, connectionInfo.Timeout);
        // Reads back from the endpoint in connectionInfo, with the same password and before any
        // restart; any difference by the DTO's inequality operator raises
        // InvalidOperationException.
        if (configurationData != savedConfiguration)
        {
            throw new InvalidOperationException("Configuration could not be saved.");
        }

        // 5. Restart device if required
        if (restart)
        {
            SendRestartDevice(connectionInfo);
            // Blocks the calling thread for restartDelay, or for DefaultRestartDelay when it is
            // null, before returning.
            Thread.Sleep(restartDelay ?? IMultiSensorConfigurationServiceExtensions.DefaultRestartDelay);
        }

        // The returned endpoint uses the IP address just written with the original port, so a
        // caller that changed the network settings reconnects at the new address.
        return new MultiSensorConnectionInfo(
            new DnsEndPoint(configurationData.NetworkConfiguration.IPAddress.ToString(), connectionInfo.Address.Port),
            connectionInfo.Password, connectionInfo.Timeout);
    }

    /// <summary>
    /// Checks the password over one connection and then reads the mask over a second one.
    /// </summary>
    public byte[] LoadMaskingData(MultiSensorConnectionInfo connectionInfo, MaskingType maskingType)
    {
        VerifyPasswordValid(connectionInfo);
        return ReadMaskingData(connectionInfo, maskingType);
    }

    public void SaveMaskingData(MultiSensorConnectionInfo connectionInfo, MaskingType maskingType, byte[] maskingData)
    {
        VerifyPasswordValid(connectionInfo);

        var savedMasking = WriteMaskingData(connectionInfo, maskingType, maskingData);
        // The device answers the set request with mask bytes; a mismatch in length or in any byte
        // raises InvalidOperationException.
        if (!maskingData.SequenceEqual(savedMasking))
        {
            throw new InvalidOperationException("Masking data could not be saved.");
        }
    }

    public bool FirmwareDownload(MultiSensorConnectionInfo connectionInfo, FirmwareDownload firmwareDownload,
        Action<int, FirmwareDownload> blockProcessedCallback,
        CancellationToken cancellationToken)
    {
        VerifyPasswordValid(connectionInfo);

        uint numBytes = 0;
        int blockNumber = 0;

        // One connection serves every block and the final update message, unlike the
        // one-connection-per-message helpers below.
        using var messageSender = GetMessageSender(connectionInfo.Address, connectionInfo.Timeout);
        foreach (var firmwareBlock in firmwareDownload.Blocks)
        {
            // Checked before each block, so cancellation takes effect between blocks; returning
            // false skips the update message.
            if (cancellationToken.IsCancellationRequested)
            {
                this.LogDebug($"Cancellation requested after {blockNumber} blocks.");
                return false;
            }

            var message =
                MessageHelper.CreateDownloadFirmwareMessage(firmwareBlock.Address, firmwareBlock.Data);
            // Up to 10 replies of other message types are skipped while waiting for this one.
            var response = messageSender.SendMessage<MS_DownloadFirmwareReturn>(message,
                MessageType.Firmware, 10);
            // The reply must echo the DownloadFirmwareAndErase subtype and this block's address;
            // anything else raises InvalidOperationException before the update message is sent.
            if (response.Subtype != (int)MessageSubtype.DownloadFirmwareAndErase ||
                response.Address != firmwareBlock.Address)
            {
                throw new InvalidOperationException(
                    $"Firmware download rejected. Expected Subtype={(int)MessageSubtype.DownloadFirmwareAndErase}, Address={firmwareBlock.Address}; " +
                    $"received Subtype={response.Subtype}, Address={response.Address}");
            }

            // Called only after the block is accepted, with its zero-based index, so the first
            // call gets 0.
            blockProcessedCallback(blockNumber, firmwareDownload);
            blockNumber++;
            // Running total of sent block lengths; for example, three blocks of 256 bytes give
            // numBytes 768 in the update message.
            numBytes += (uint)(firmwareBlock.Data.Length);
        }

        var crcResult = firmwareDownload.CRC;
        this.LogDebug(
            $"Finished download firmware blocks, sending update of numBytes={numBytes}, crcResult={crcResult:X}");

        var updateFirmwareMessage = MessageHelper.CreateUpdateFirmwareMessage(numBytes, crcResult);
        // Written without reading a reply, so true means every block was accepted and the update
        // message was written.
        messageSender.SendMessage(updateFirmwareMessage);
        return true;
    }

    private static void SendRestartDevice(MultiSensorConnectionInfo connectionInfo)
    {
        var multiSensorMessage = MessageHelper.CreateRestartDeviceMessage();
        SendMessage(connectionInfo.Address, multiSensorMessage, connectionInfo.Timeout);
    }

    private static byte[] ReadMaskingData(MultiSensorConnectionInfo connectionInfo, MaskingType maskingType)
    {
        var multiSensorMessage = MessageHelper.CreateReadMaskingMessage(connectionInfo.Password, maskingType);
        var maskingConfiguration = SendMessage<MS_MaskingConfiguration_Return>(connectionInfo.Address,
            multiSensorMessage, connectionInfo.Timeout, MessageType.Configuration);
        return maskingConfiguration.MaskData;
    }

    private static byte[] WriteMaskingData(MultiSensorConnectionInfo connectionInfo, MaskingType maskingType,
        byte[] maskingData)
    {
        var multiSensorMessage = MessageHelper.CreateSetMaskingMessage(maskingType, maskingData);
        var maskingConfiguration = SendMessage<MS_MaskingConfiguration_Return>(connectionInfo.Address,
            multiSensorMessage, connectionInfo.Timeout, MessageType.Configuration);
        return maskingConfiguration.MaskData;
    }

    private static MultiSensorDeviceInfo ReadDeviceInfoMessage(MultiSensorConnectionInfo connectionInfo)
    {
        var multiSensorMessage = MessageHelper.CreateReadDeviceInfoMessage();
        var deviceInfo = SendMessage<MS_DeviceInfoReturn>(connectionInfo.Address, multiSensorMessage,
            connectionInfo.Timeout, MessageType.DeviceInfo);

        return new MultiSensorDeviceInfo
        {
            DeviceType = deviceInfo.nDeviceType,
            HardwareVersion = deviceInfo.nHardwareVersion,
            FirmwareVersion = deviceInfo.fFirmwareVersion
        };
    }

    /// <summary>
    /// An empty configuration and any ArgumentException from reading or converting both become
    /// UnauthorizedAccessException, so callers see one failure type for a rejected password.
    /// </summary>
    private static MultiSensorConfigurationDto VerifyPasswordValid(MultiSensorConnectionInfo connectionInfo)
    {
        // Attempt to read 
        try
        {
            var sensorConfiguration =
                LoadConfiguration(connectionInfo.Address, connectionInfo.Password, connectionInfo.Timeout);
            if (IsEmptyConfiguration(sensorConfiguration))
            {
                throw new UnauthorizedAccessException("Password is not valid.");
            }

            return sensorConfiguration;
        }
        catch (ArgumentException)
        {
            throw new UnauthorizedAccessException("Password is not valid.");
        }
    }

    private static bool IsEmptyConfiguration(
        MultiSensorConfigurationDto configurationData)
    {
        // A configuration counts as empty when its network IP address equals s_emptyIPAddress.
        return configurationData.NetworkConfiguration.IPAddress.Equals(s_emptyIPAddress);
    }

    private static MultiSensorConfigurationDto LoadConfiguration(DnsEndPoint address,
        string password,
        TimeSpan timeout)
    {
        // The password goes into the read request, and the reply's CurrentConfiguration is
        // converted to the DTO.
        var multiSensorMessage = MessageHelper.CreateConfigurationReadMessage(password);
        var response =
            SendMessage<MS_ReadWriteConfiguration_Return>(address, multiSensorMessage, timeout,
                MessageType.Configuration);

        return MultiSensorConfigurationDtoConverter.ToMultiSensorConfigurationDto(response.CurrentConfiguration);
    }

    private static void SendMessage(
        DnsEndPoint address,
        MultiSensorMessage multiSensorMessage,
        TimeSpan timeout)
    {
        // Opens a new TCP connection for this one message and closes it on return.
        using var sender = GetMessageSender(address, timeout);
        sender.SendMessage(multiSensorMessage);
    }

    private static TReturn SendMessage<TReturn>(
        DnsEndPoint address,
        MultiSensorMessage multiSensorMessage,
        TimeSpan timeout,
        MessageType expectedReturnMessageType) where TReturn : struct
    {
        using var sender = GetMessageSender(address, timeout);
        // With a lookahead of 10, up to that many replies of other types are skipped before
        // InvalidOperationException.
        return sender.SendMessage<TReturn>(multiSensorMessage, expectedReturnMessageType,
            10);
    }

    private static MultiSensorMessageSender GetMessageSender(DnsEndPoint address, TimeSpan timeout)
    {
        return new MultiSensorMessageSender(address, timeout);
    }
}
