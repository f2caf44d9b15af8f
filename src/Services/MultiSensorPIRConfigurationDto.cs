/*
 * Holds six PIR settings as a mutable record, with each property reading and writing its own
 * private int field without checks. Every setting is zero until assigned, and the generated record
 * equality compares all six fields, so instances holding matching settings are equal.
 */
namespace MultiSensorSetupWizard.Services
{
    public record MultiSensorPIRConfigurationDto
    {
        private int _Threshold;
        private int _BlindTime;
        private int _PulseCount;
        private int _WindowTime;
        private int _HPFCutOff;
        private int _CountMode;

        public int Threshold
        {
            get { return _Threshold; }
            set { _Threshold = value; }
        }

        public int BlindTime
        {
            get { return _BlindTime; }
            set { _BlindTime = value; }
        }

        public int PulseCount
        {
            get { return _PulseCount; }
            set { _PulseCount = value; }
        }

        public int WindowTime
        {
            get { return _WindowTime; }
            set { _WindowTime = value; }
        }

        public int HPFCutOff
        {
            get { return _HPFCutOff; }
            set { _HPFCutOff = value; }
        }

        public int CountMode
        {
            get { return _CountMode; }
            set { _CountMode = value; }
        }
    }
}
