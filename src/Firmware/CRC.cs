namespace MultiSensorSetupWizard.Firmware;

/// <summary>
/// 16-bit CRC (polynomial 0x1021, initial value 0xFFFF) over a whole firmware image.
/// </summary>
public static class CRC
{
    public static ushort CalcResult(byte[] data)
    {
        ushort crc = 0xFFFF;
        foreach (var b in data)
        {
            crc ^= (ushort)(b << 8);
            for (var bit = 0; bit < 8; bit++)
            {
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
        }

        return crc;
    }
}
