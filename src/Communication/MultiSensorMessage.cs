/*
 * Builds outgoing MultiSensor protocol messages. Each public factory fills a protocol struct with
 * a subtype and its fields, then calls the generic CreateMessage. That method serializes the
 * struct with ToBytes and passes the bytes to the byte-array overload, which builds the header and
 * frames everything. Text fields such as passwords go through ASCII buffers of a fixed length,
 * which is 64 bytes for every password here. The only shared state is the static encoding used by
 * both string helpers.
 */
using System.Runtime.InteropServices;
using MultiSensorSetupWizard.Services;

namespace MultiSensorSetupWizard.Communication
{
    /// <summary>
    /// MultiSensor protocol message.
    /// </summary>
    public record MultiSensorMessage(MS_MessageHeader Header, byte[] Payload);

    /// <summary>
    /// Helper class for creating juggling messages between raw and marshalled packets.
    /// </summary>
    public static class MessageHelper
    {
        #region Fields

        /// <summary>
        /// Shared by ToStringBytes and FromStringBytes, so encoding and decoding use the same ASCII
        /// mapping.
        /// </summary>
        private static readonly System.Text.Encoding s_passwordEncoding = System.Text.Encoding.ASCII;

        #endregion

        #region Public methods

        /// <summary>
        /// Reverses ToStringBytes: the zero padding decodes to NUL characters, and the text is cut
        /// at the first one. For example, the bytes "ab" followed by two zeros give "ab". Without
        /// any NUL, the whole decoded string is returned.
        /// </summary>
        public static string FromStringBytes(byte[] data)
        {
            string text = s_passwordEncoding.GetString(data);

            int nullIndex = text.IndexOf('\0');

            if (nullIndex != -1)
                return text.Substring(0, nullIndex);
            else
                return text;
        }

        public static byte[] ToStringBytes(string data, int length)
        {
            byte[] buffer = new byte[length];
            // Bytes past the encoded text stay zero, giving the NUL padding that FromStringBytes
            // strips. If the text needs more than length bytes, GetBytes throws instead of
            // truncating.
            s_passwordEncoding.GetBytes(data, buffer);
            return buffer;
        }

        public static MultiSensorMessage CreateDownloadFirmwareMessage(uint address, byte[] data)
        {
            MS_DownloadFirmware message = new MS_DownloadFirmware
            {
                Subtype = (int)MessageSubtype.DownloadFirmwareAndErase,
                Address = address,
                Payload = data
            };

            return CreateMessage<MS_DownloadFirmware>(MessageType.Firmware, message);
        }

        public static MultiSensorMessage CreateUpdateFirmwareMessage(uint numBytes, ushort crc)
        {
            MS_UpdateFirmware message = new MS_UpdateFirmware
            {
                Subtype = (int)MessageSubtype.UpdateFirmware,
                Size = numBytes,
                CRC = crc
            };

            return CreateMessage<MS_UpdateFirmware>(MessageType.Firmware, message);
        }

        public static MultiSensorMessage CreateConfigurationReadMessage(string password)
        {
            // Pads the password to 64 bytes here, and the byte overload then copies it into its
            // own 64-byte buffer.
            return CreateConfigurationReadMessage(ToStringBytes(password, 64));
        }

        public static MultiSensorMessage CreateConfigurationReadMessage(byte[] password)
        {
            // Passwords longer than 64 bytes are rejected. A shorter one is copied into a zeroed
            // 64-byte buffer, so a 10-byte password gets 54 trailing zero bytes.
            if (password.Length > 64)
                throw new ArgumentOutOfRangeException(nameof(password), $"{nameof(password)} must not exceed {64} bytes.");

            byte[] passwordBuffer = new byte[64];
            Array.Copy(password, passwordBuffer, password.Length);

            MS_CFIG_PasswordOnly message = new MS_CFIG_PasswordOnly
            {
                Subtype = (int)MessageSubtype.ReadConfiguration,
                nPassword = passwordBuffer
            };

            // Uses the same message type as the masking read; only the subtype tells the two
            // requests apart.
            return CreateMessage<MS_CFIG_PasswordOnly>(MessageType.RequestReadConfiguration, message);
        }

        public static MultiSensorMessage CreateConfigurationWriteMessage(MS_CFIG configuration)
        {
            MS_WriteConfiguration message = new MS_WriteConfiguration
            {
                Subtype = (int)MessageSubtype.WriteConfiguration,
                Configuration = configuration
            };

            return CreateMessage<MS_WriteConfiguration>(MessageType.Configuration, message);
        }

        public static MultiSensorMessage CreateChangePasswordMessage(string oldPassword, string newPassword)
        {
            STR_MSG_1_setPassword message = new STR_MSG_1_setPassword
            {
                Subtype = (int)MessageSubtype.WritePassword,
                oldPassword = ToStringBytes(oldPassword, 64),
                newPassword = ToStringBytes(newPassword, 64)
            };

            return CreateMessage<STR_MSG_1_setPassword>(MessageType.ChangePassword, message);
        }

        public static MultiSensorMessage CreateReadMaskingMessage(string password, MaskingType maskingType)
        {
            MS_ReadMaskingConfiguration message = new MS_ReadMaskingConfiguration
            {
                Subtype = (int)ToReadMaskingSubType(maskingType),
                nPassword = ToStringBytes(password, 64)
            };

            return CreateMessage<MS_ReadMaskingConfiguration>(MessageType.RequestReadConfiguration, message);
        }

        public static MultiSensorMessage CreateSetMaskingMessage(MaskingType maskingType, byte[] maskingData)
        {
            // Requires exactly LEN_MASKING_DATA bytes, and any other length throws. The array is
            // stored in the struct as given, without copying or padding.
            if (maskingData.Length != MS_SetMaskingConfiguration.LEN_MASKING_DATA)
                throw new ArgumentOutOfRangeException(nameof(maskingData), $"{nameof(maskingData)} must not equal {MS_SetMaskingConfiguration.LEN_MASKING_DATA} bytes.");

            MS_SetMaskingConfiguration message = new MS_SetMaskingConfiguration
            {
                Subtype = (int)ToSetMaskingSubType(maskingType),
                MaskData = maskingData
            };

            return CreateMessage<MS_SetMaskingConfiguration>(MessageType.Configuration, message);
        }

        public static MultiSensorMessage CreateReadDeviceInfoMessage()
        {
            // Sends no payload, so LEN covers only the type and version fields.
            return CreateMessage(MessageType.RequestDeviceInfo);
        }

        public static MultiSensorMessage CreateRestartDeviceMessage()
        {
            MS_RestartDevice message = new MS_RestartDevice
            {
                RestartCommand1 = 0xFF00FF00u,
                RestartCommand2 = 0xFF00FF00u
            };

            return CreateMessage<MS_RestartDevice>(MessageType.Restart, message);
        }

        #endregion

        #region Private methods

        private static MessageSubtype ToReadMaskingSubType(MaskingType maskingType)
        {
            // Any value other than PreAlarm, including undefined enum values, selects the
            // alarm-mask subtype.
            return maskingType switch
            {
                MaskingType.PreAlarm => MessageSubtype.ReadPreAlarmMaskConfiguration,
                _ => MessageSubtype.ReadAlarmMaskConfiguration,
            };
        }

        private static MessageSubtype ToSetMaskingSubType(MaskingType maskingType)
        {
            // Same fallback as ToReadMaskingSubType: anything but PreAlarm maps to the alarm-mask
            // subtype.
            return maskingType switch
            {
                MaskingType.PreAlarm => MessageSubtype.SetPreAlarmMaskConfiguration,
                _ => MessageSubtype.SetAlarmMaskConfiguration,
            };
        }

        private static MultiSensorMessage CreateMessage(MessageType messageType)
        {
            return CreateMessage(messageType, Array.Empty<byte>());
        }

        /// <summary>
        /// Creates a MultiSensorMessage containing the provided payload data.
        /// </summary>
        /// <typeparam name="T">The type of payload.</typeparam>
        /// <param name="messageType">The type of message to be sent.</param>
        /// <param name="payload">The payload data to be sent.</param>
        /// <returns>A <see cref="MultiSensorMessage"/> containing the provided payload.</returns>
        private static MultiSensorMessage CreateMessage<T>(MessageType messageType, T payload) where T : struct
        {
            // The struct is serialized by the ToBytes extension before it is framed, so the
            // payload layout is decided there.
            return CreateMessage(messageType, payload.ToBytes());
        }

        private static MultiSensorMessage CreateMessage(MessageType messageType, byte[] payload)
        {
            MS_MessageHeader header = new MS_MessageHeader();

            // LEN counts the type and version fields plus the payload, but not STX or LEN itself.
            // Marshal.SizeOf depends only on the field types, so it is fine to compute this before
            // the fields are assigned. For example, if both fields were 4-byte ints and the
            // payload were empty, LEN would be 8.
            int length = Marshal.SizeOf(header.MSG_Type) + Marshal.SizeOf(header.MSG_Ver) + payload.Length;

            // A fixed start marker written at the front of every frame.
            header.STX = 0x34E0;
            header.LEN = length;
            header.MSG_Type = (int)messageType;
            header.MSG_Ver = 0;

            using (var stream = new MemoryStream())
            {
                // The header is written before the payload, so the resulting array is the full
                // frame. The record's Payload therefore holds the header bytes followed by the
                // payload bytes, not the payload alone.
                stream.Write<MS_MessageHeader>(header);
                stream.Write(payload);

                return new MultiSensorMessage(header, stream.ToArray());
            }
        }

        #endregion
    }
}
