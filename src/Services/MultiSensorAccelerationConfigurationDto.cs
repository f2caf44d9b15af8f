/*
 * Holds six acceleration settings as a mutable record, with each property reading and writing its
 * own private field without checks. Because it is a record, its generated value equality compares
 * these fields, so two instances holding the same settings are equal.
 */
namespace MultiSensorSetupWizard.Services
{
    public record MultiSensorAccelerationConfigurationDto
    {
        private int _HPF;
        private int _LPF;
        /// <summary>
        /// EventWindow and AlarmWindow are float while the other settings are int, so only these
        /// two keep fractional values.
        /// </summary>
        private float _EventWindow;
        private int _EventCount;
        private float _AlarmWindow;
        private int _SupervisionTolerance;

        public int HPF
        {
            get { return _HPF; }
            set { _HPF = value; }
        }

        public int LPF
        {
            get { return _LPF; }
            set { _LPF = value; }
        }

        public float EventWindow
        {
            get { return _EventWindow; }
            set { _EventWindow = value; }
        }

        public int EventCount
        {
            get { return _EventCount; }
            set { _EventCount = value; }
        }

        public float AlarmWindow
        {
            get { return _AlarmWindow; }
            set { _AlarmWindow = value; }
        }

        public int SupervisionTolerance
        {
            get { return _SupervisionTolerance; }
            set { _SupervisionTolerance = value; }
        }
    }
}
