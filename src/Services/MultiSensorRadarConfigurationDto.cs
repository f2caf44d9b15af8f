/*
 * Holds a radar's configuration as scalar settings plus an array of pass filter records, each
 * filter storing min and max limits for range, velocity, signal decibel and azimuth, along with
 * FilterEnabled and Direction values. The filter record keeps the generated record equality. The
 * radar record replaces it: Equals joins a helper comparison of the two instances with an
 * element-wise comparison of their filter arrays, and GetHashCode hashes only the filter elements.
 */
using MultiSensorSetupWizard.Communication;
using System;
using System.Linq;

namespace MultiSensorSetupWizard.Services
{
    /// <summary>
    /// The generated equality of this record compares all ten fields, and it is the per-slot test
    /// that SequenceEqual applies in the radar Equals.
    /// </summary>
    public record MultiSensorRadarPassFilterConfigurationDto
    {
        private int _FilterEnabled;
        private float _MinRange;
        private float _MaxRange;
        private float _MinVelocity;
        private float _MaxVelocity;
        private float _MinSignalDecibel;
        private float _MaxSignalDecibel;
        private float _MinAzimuthDegree;
        private float _MaxAzimuthDegree;
        private int _Direction;

        public int FilterEnabled
        {
            get { return _FilterEnabled; }
            set { _FilterEnabled = value; }
        }

        public float MinRange
        {
            get { return _MinRange; }
            set { _MinRange = value; }
        }

        public float MaxRange
        {
            get { return _MaxRange; }
            set { _MaxRange = value; }
        }

        public float MinVelocity
        {
            get { return _MinVelocity; }
            set { _MinVelocity = value; }
        }

        public float MaxVelocity
        {
            get { return _MaxVelocity; }
            set { _MaxVelocity = value; }
        }

        public float MinSignalDecibel
        {
            get { return _MinSignalDecibel; }
            set { _MinSignalDecibel = value; }
        }

        public float MaxSignalDecibel
        {
            get { return _MaxSignalDecibel; }
            set { _MaxSignalDecibel = value; }
        }

        public float MinAzimuthDegree
        {
            get { return _MinAzimuthDegree; }
            set { _MinAzimuthDegree = value; }
        }

        public float MaxAzimuthDegree
        {
            get { return _MaxAzimuthDegree; }
            set { _MaxAzimuthDegree = value; }
        }

        public int Direction
        {
            get { return _Direction; }
            set { _Direction = value; }
        }
    }

    public record MultiSensorRadarConfigurationDto
    {
        private int _RadarSN;
        private int _RadarFW;
        private int _FreqChannel;
        private int _FAS;
        private int _BlockageThreshold;
        private float _RadarDistanceThresh;
        /// <summary>
        /// The constructor gives this array a fixed length, but the setter accepts any array, and
        /// Equals treats arrays of different lengths as unequal.
        /// </summary>
        private MultiSensorRadarPassFilterConfigurationDto[] _PassFilter;

        public int RadarSN
        {
            get { return _RadarSN; }
            set { _RadarSN = value; }
        }

        public int RadarFW
        {
            get { return _RadarFW; }
            set { _RadarFW = value; }
        }

        public int FreqChannel
        {
            get { return _FreqChannel; }
            set { _FreqChannel = value; }
        }

        public int FAS
        {
            get { return _FAS; }
            set { _FAS = value; }
        }

        public int BlockageThreshold
        {
            get { return _BlockageThreshold; }
            set { _BlockageThreshold = value; }
        }

        public float RadarDistanceThresh
        {
            get { return _RadarDistanceThresh; }
            set { _RadarDistanceThresh = value; }
        }

        public MultiSensorRadarPassFilterConfigurationDto[] PassFilter
        {
            get { return _PassFilter; }
            set { _PassFilter = value; }
        }

        public MultiSensorRadarConfigurationDto()
        {
            // Every slot starts null, yet two fresh instances still match here, since
            // SequenceEqual pairs null with null at each of the LEN_PASS_FILTER positions.
            _PassFilter = new MultiSensorRadarPassFilterConfigurationDto[MS_RADARCONF.LEN_PASS_FILTER];

        }

        public virtual bool Equals(MultiSensorRadarConfigurationDto? other)
        {
            // Returning early keeps a null argument away from the helper and from the
            // other.PassFilter read below.
            if(other == null)
            {
                return false;
            }

            var shallowEquals = ComparisonUtilities.CompareNonArrayFields(this, other);
            // Arrays compare by reference by default, so two distinct arrays holding equal filters
            // would differ; SequenceEqual compares them slot by slot instead.
            var deepEquals = Enumerable.SequenceEqual(this.PassFilter, other.PassFilter);

            // Both checks run before they are combined, so the filter comparison happens even when
            // the first check fails.
            return shallowEquals && deepEquals;
        }

        /// <summary>
        /// Required alongside a custom Equals; it hashes the filters element by element, as Equals
        /// compares them, so equal instances hash alike even when their filter arrays are distinct
        /// objects.
        /// </summary>
        public override int GetHashCode()
        {
            return ComparisonUtilities.HashArrayElements(PassFilter);
        }
    }
}
