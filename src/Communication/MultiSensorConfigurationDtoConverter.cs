/*
 * Converts a sensor configuration in both directions between the raw MS_ structures and the
 * MultiSensor DTO classes. In the structures, addresses and text are byte arrays and field names
 * carry type prefixes. ToMultiSensorConfigurationDto reads a structure: it copies the top-level
 * fields and hands each nested block to a private ToMultiSensor helper, which may nest further, as
 * with the radar pass filters and the algorithm block's eight sub-blocks. ToMS_CFIG walks the same
 * tree the other way through the private ToMS_ helpers. Each pair of helpers copies the same
 * fields, so a field added in one direction but not the other is lost on a round trip. No state is
 * kept between calls, and each call builds new objects.
 */
using MultiSensorSetupWizard.Services;
using System.Linq;

namespace MultiSensorSetupWizard.Communication
{
    /// <summary>
    /// Has no fields and only static conversions. Only the two entry points are public, so a
    /// sub-block is converted only as part of a whole configuration.
    /// </summary>
    public static class MultiSensorConfigurationDtoConverter
    {
        /// <summary>
        /// Builds the DTO from a device structure. The mount height lives inside the network
        /// sub-block of the structure but becomes a top-level DTO property; ToMS_CFIG puts it back
        /// by passing it to ToMS_NETCONF. nPassword is never read, so a DTO produced here does not
        /// carry the password. The description bytes become a string through
        /// MessageHelper.FromStringBytes. The PIR array is converted element by element, keeping
        /// its order and count, so entry i of sPIRConf becomes entry i of PIRConfiguration.
        /// </summary>
        public static MultiSensorConfigurationDto ToMultiSensorConfigurationDto(MS_CFIG cfg)
        {
            // The initializer runs in the order written, so each nested converter is called one
            // after another. If sPIRConf is null, Select throws ArgumentNullException and no DTO
            // is returned.
            return new MultiSensorConfigurationDto
            {
                SerialNumber = cfg.nSerialNum,
                Description = MessageHelper.FromStringBytes(cfg.szDesc),
                NodeAddress = cfg.nNodeAddress,
                Latitude = cfg.fLat,
                Longitude = cfg.fLong,
                Roll = cfg.fRoll,
                Pitch = cfg.fPitch,
                MountHeight = cfg.sNetConf.nMountHeight,
                NetworkConfiguration = ToMultiSensorNetworkConfigurationDto(cfg.sNetConf),
                LedIRMask = cfg.nLedIRMask,
                LedVisibleMask = cfg.nLedVisibleMask,
                LedPHYVisibleMask = cfg.nLedPHYVisibleMask,
                AccelerationConfiguration = ToMultiSensorAccelerationConfigurationDto(cfg.sAccelConf),
                RadarConfiguration = ToMultiSensorRadarConfigurationDto(cfg.sRADARConf),
                PIRConfiguration = cfg.sPIRConf.Select(ToMultiSensorPIRConfigurationDto).ToArray(),
                CameraConfiguration = ToMultiSensorCameraConfigurationDto(cfg.sCamConf),
                MemsConfiguration = ToMultiSensorMemsConfigurationDto(cfg.sMemsConf),
                WarningMask = cfg.nWarningMask,
                AlarmMask = cfg.nAlarmMask,
                PowerCtrl = cfg.nPowerCtrl,
                PowerDuration = cfg.nAccessoryPowerDuration,
                CamPrivacy = cfg.nCamPrivacy,
                AccessLogClear = cfg.nAccessLogClear,
                LoggingEnable = cfg.nLoggingEnable,
                RelayOperationMode = cfg.nRelayOperationMode,
                AlgorithmConfiguration = ToMultiSensorAlgorithmConfiguration(cfg.msAlgConf)
            };
        }

        /// <summary>
        /// Turns the byte-array addresses into framework types. The IPAddress constructor picks the
        /// address family from the array length: 4 bytes give IPv4, 16 give IPv6, and any other
        /// length throws ArgumentException. So bIpAddress, bSnMark and bGateway must each hold
        /// exactly 4 or 16 bytes; for example, the bytes 192, 168, 1, 10 become 192.168.1.10.
        /// nMountHeight is not copied here because ToMultiSensorConfigurationDto reads it directly.
        /// </summary>
        private static MultiSensorNetworkConfigurationDto ToMultiSensorNetworkConfigurationDto(MS_NETCONF cfg)
        {
            return new MultiSensorNetworkConfigurationDto
            {
                IPAddress = new System.Net.IPAddress(cfg.bIpAddress),
                Subnet = new System.Net.IPAddress(cfg.bSnMark),
                Gateway = new System.Net.IPAddress(cfg.bGateway),
                BitField = cfg.nBitField,
                MACAddress = new System.Net.NetworkInformation.PhysicalAddress(cfg.bMacAdd),
                SideASharing = cfg.fSideASharing,
                SideBSharing = cfg.fSideBSharing,
                SideBShareCnf = cfg.nSideBShareCnf
            };
        }

        /// <summary>
        /// Copies the acceleration block field for field with no scaling. ToMS_ACCELCONF is the
        /// inverse, and the two must list the same six fields.
        /// </summary>
        private static MultiSensorAccelerationConfigurationDto ToMultiSensorAccelerationConfigurationDto(MS_ACCELCONF cfg)
        {
            return new MultiSensorAccelerationConfigurationDto
            {
                HPF = cfg.nHPF,
                LPF = cfg.nLPF,
                EventWindow = cfg.fEventWindow,
                EventCount = cfg.nEventCount,
                AlarmWindow = cfg.fAlarmWindow,
                SupervisionTolerance = cfg.nSupervisionTolerance
            };
        }

        /// <summary>
        /// Copies the radar block and converts the pass filter array one entry at a time, keeping
        /// the order, so filter i in the structure is filter i in the DTO. A null pfPassFilter
        /// makes Select throw ArgumentNullException.
        /// </summary>
        private static MultiSensorRadarConfigurationDto ToMultiSensorRadarConfigurationDto(MS_RADARCONF cfg)
        {
            return new MultiSensorRadarConfigurationDto
            {
                RadarSN = cfg.nRadarSN,
                RadarFW = cfg.nRadarFW,
                FreqChannel = cfg.nFreqChannel,
                FAS = cfg.nFAS,
                BlockageThreshold = cfg.nBlockageThreshold,
                RadarDistanceThresh = cfg.nRadarDistanceThresh,
                PassFilter = cfg.pfPassFilter.Select(ToMultiSensorRadarPassFilterConfigurationDto).ToArray()
            };
        }

        /// <summary>
        /// Copies one radar pass filter, called once per element by the Select in
        /// ToMultiSensorRadarConfigurationDto. The _dB and Deg suffixes become Decibel and Degree
        /// in the DTO names, but the values are copied unchanged with no unit conversion.
        /// </summary>
        private static MultiSensorRadarPassFilterConfigurationDto ToMultiSensorRadarPassFilterConfigurationDto(MS_RADAR_PASS_FILTER cfg)
        {
            return new MultiSensorRadarPassFilterConfigurationDto
            {
                FilterEnabled = cfg.nFilterEnabled,
                MinRange = cfg.fMinRange,
                MaxRange = cfg.fMaxRange,
                MinVelocity = cfg.fMinVelocity,
                MaxVelocity = cfg.fMaxVelocity,
                MinSignalDecibel = cfg.fMinSignal_dB,
                MaxSignalDecibel = cfg.fMaxSignal_dB,
                MinAzimuthDegree = cfg.fMinAzimuthDeg,
                MaxAzimuthDegree = cfg.fMaxAzimuthDeg,
                Direction = cfg.nDirection
            };
        }

        /// <summary>
        /// Converts one PIR entry. It is called once per element of sPIRConf, so the DTO array has
        /// as many entries as the structure array.
        /// </summary>
        private static MultiSensorPIRConfigurationDto ToMultiSensorPIRConfigurationDto(MS_PIRCONF cfg)
        {
            return new MultiSensorPIRConfigurationDto
            {
                Threshold = cfg.nThreshold,
                BlindTime = cfg.nBlindTime,
                PulseCount = cfg.nPulseCount,
                WindowTime = cfg.nWindowTime,
                HPFCutOff = cfg.nHPFCutOff,
                CountMode = cfg.nCountMode
            };
        }

        /// <summary>
        /// Copies all 27 camera settings. nCameraRes goes through Select and ToArray, which builds
        /// a new array, so later edits to the DTO's CameraRes do not change the structure's array.
        /// </summary>
        private static MultiSensorCameraConfigurationDto ToMultiSensorCameraConfigurationDto(MS_CAMCONF cfg)
        {
            return new MultiSensorCameraConfigurationDto
            {
                DecoIP = cfg.bDecoIP,
                DecoMac = cfg.bDecoMac,
                DecoTOD = cfg.bDecoTOD,
                DecoNodeAddress = cfg.bDecoNodeAddress,
                DecoTrackBox = cfg.bDecoTrackBox,
                DecoTracking = cfg.bDecoTracking,
                StageSelect = cfg.nStageSelect,
                MotionDetection = cfg.nMotionDetection,
                ExposureCtrl = cfg.nExposureCtrl,
                MirrorImg = cfg.nMirrorImg,
                DecDebugInfo = cfg.nDecDebugInfo,
                BoundingBoxes = cfg.nBoundingBoxes,
                AvgExposureCtrl = cfg.nAvgExposureCtrl,
                CameraExposure = cfg.nCameraExposure,
                CameraBrightness = cfg.nCameraBrightness,
                CameraContrast = cfg.nCameraContrast,
                CameraAEC = cfg.nCameraAEC,
                AECWindowStartX = cfg.nAECWindowStartX,
                AECWindowStartY = cfg.nAECWindowStartY,
                AECWindowStopX = cfg.nAECWindowStopX,
                AECWindowStopY = cfg.nAECWindowStopY,
                CameraDayNightModeAuto = cfg.nCameraDayNightModeAuto,
                CameraNightModeMin = cfg.nCameraNightModeMin,
                CameraNightModeMax = cfg.nCameraNightModeMax,
                CameraForceIrLedsOn = cfg.nCameraForceIrLedsOn,
                CameraShadowCheck = cfg.nCameraShadowCheck,
                CameraRes = cfg.nCameraRes.Select(x => x).ToArray()
            };
        }

        /// <summary>
        /// Copies the MEMS block field for field. Its HPF and LPF are separate values from the
        /// acceleration block's fields of the same names.
        /// </summary>
        private static MultiSensorMemsConfigurationDto ToMultiSensorMemsConfigurationDto(MS_MEMSCONF cfg)
        {
            return new MultiSensorMemsConfigurationDto
            {
                HPF = cfg.nHPF,
                LPF = cfg.nLPF,
                Thresh = cfg.nThresh,
                Interior = cfg.nInterior,
                Privacy = cfg.nPrivacy
            };
        }

        /// <summary>
        /// Copies the camera part of the algorithm block. fBackgroundImageThreshold is copied into
        /// a new array with the same length and order, so the DTO and the structure do not share
        /// it. A null threshold array makes Select throw ArgumentNullException.
        /// </summary>
        private static MultiSensorAlgorithmCameraConfiguration ToMultiSensorAlgorithmCameraConfiguration(MS_ALGCAM cfg)
        {
            return new MultiSensorAlgorithmCameraConfiguration
            {
                VideoTargetListLength = cfg.nVideoTargetListLength,
                ImageMaskXOffset = cfg.nImageMaskXOffset,
                ImageMaskYOffset = cfg.nImageMaskYOffset,
                BBHistoryListLength = cfg.nBBHistoryListLength,
                BBMaxListLenght = cfg.nBBMaxListLenght,
                ImageTargetMinSize = cfg.nImageTargetMinSize,
                ImageTargetMaxSize = cfg.nImageTargetMaxSize,
                ImageTargetDistanceMin = cfg.nImageTargetDistanceMin,
                ImageTargetDistanceMax = cfg.nImageTargetDistanceMax,
                BackgroundImageErosion = cfg.fBackgroundImageErosion,
                BackgroundImageThreshold = cfg.fBackgroundImageThreshold.Select(x => x).ToArray()
            };
        }

        /// <summary>
        /// Copies the fourteen PIR algorithm tuning values. The DTO names only drop the n and f
        /// prefixes; the values pass through unchanged.
        /// </summary>
        private static MultiSensorAlgorithmPIRConfiguration ToMultiSensorAlgorithmPIRConfiguration(MS_ALGPIR cfg)
        {
            return new MultiSensorAlgorithmPIRConfiguration
            {
                WindowSize = cfg.nWindowSize,
                ScoreHistSize = cfg.nScoreHistSize,
                ConcatWindowSize = cfg.nConcatWindowSize,
                BackgroundStdev = cfg.nBackgroundStdev,
                BackgroundMeanMax = cfg.nBackgroundMeanMax,
                PreviousMeanSize = cfg.nPreviousMeanSize,
                IntervalStartMult = cfg.nIntervalStartMult,
                IntervalStartMin = cfg.nIntervalStartMin,
                IntervalStartMax = cfg.nIntervalStartMax,
                IntervalEndMult = cfg.nIntervalEndMult,
                IntervalEndMin = cfg.nIntervalEndMin,
                IntervalEndMax = cfg.nIntervalEndMax,
                LearningFact = cfg.fLearningFact,
                ForgetFact = cfg.fForgetFact
            };
        }

        /// <summary>
        /// Copies the acceleration algorithm block. The two array fields, nEventScoreHistTemp and
        /// fEventScoreTempWeight, each get a new array with the same length and order, and a null
        /// array makes Select throw ArgumentNullException. The scalar fields are copied as they
        /// are.
        /// </summary>
        private static MultiSensorAlgorithmAccelerationConfiguration ToMultiSensorAlgorithmAccelerationConfiguration(MS_ALGACCEL cfg)
        {
            return new MultiSensorAlgorithmAccelerationConfiguration
            {
                EventScoreHistSize = cfg.nEventScoreHistSize,
                BackgroundStdevMax = cfg.nBackgroundStdevMax,
                EventScoreHistTemp = cfg.nEventScoreHistTemp.Select(x => x).ToArray(),
                EventScoreWeightMult = cfg.fEventScoreWeightMult,
                EventScoreTempWeight = cfg.fEventScoreTempWeight.Select(x => x).ToArray(),
                ForgetFactor = cfg.fForgetFactor,
                ApplyAccelFactor = cfg.nApplyAccelFactor
            };
        }

        /// <summary>
        /// Copies the three radar algorithm fields. minSignalStr has no type prefix in the
        /// structure but is copied like the others.
        /// </summary>
        private static MultiSensorAlgorithmRadarConfiguration ToMultiSensorAlgorithmRadarConfiguration(MS_ALGRADAR cfg)
        {
            return new MultiSensorAlgorithmRadarConfiguration
            {
                MinSignalStr = cfg.minSignalStr,
                MaxKMeansError = cfg.fMaxKMeansError,
                CityDistThresh = cfg.nCityDistThresh
            };
        }

        /// <summary>
        /// Copies the alarm algorithm block. nAccumScoreThresh is copied into a new array, and the
        /// event threshold and the two weights are copied as single values.
        /// </summary>
        private static MultiSensorAlgorithmAlarmConfiguration ToMultiSensorAlgorithmAlarmConfiguration(MS_ALGALARM cfg)
        {
            return new MultiSensorAlgorithmAlarmConfiguration
            {
                EventScoreThresh = cfg.nEventScoreThresh,
                AccumScoreThresh = cfg.nAccumScoreThresh.Select(x => x).ToArray(),
                AcceltPIRWeight = cfg.AcceltPIRWeight,
                AccelCamWeighting = cfg.AccelCamWeighting
            };
        }

        /// <summary>
        /// Copies the pre-alarm block. Its three array fields (fRadarDistThresh, fPIR2Radar,
        /// fCam2BothPIR) are copied into new arrays of the same length and order; the other fields
        /// are copied as they are.
        /// </summary>
        private static MultiSensorAlgorithmPreAlarmConfiguration ToMultiSensorAlgorithmPreAlarmConfiguration(MS_ALGPRE cfg)
        {
            return new MultiSensorAlgorithmPreAlarmConfiguration
            {
                RadarTargDistance = cfg.nRadarTargDistance,
                RadarXLeft = cfg.nRadarXLeft,
                RadarXRight = cfg.nRadarXRight,
                RadarYDistance = cfg.nRadarYDistance,
                RadarDistThresh = cfg.fRadarDistThresh.Select(x => x).ToArray(),
                CamRadarMinMax = cfg.nCamRadarMinMax,
                PIR2Radar = cfg.fPIR2Radar.Select(x => x).ToArray(),
                Cam2BothPIR = cfg.fCam2BothPIR.Select(x => x).ToArray(),
                Cam2PIRConf = cfg.fCam2PIRConf,
                Cam2PIRMin = cfg.fCam2PIRMin,
                Cam2PIRWeight = cfg.fCam2PIRWeight
            };
        }

        /// <summary>
        /// Maps MS_ALGNOBAR onto the DTO named as a barrier configuration. loiteringTime_S,
        /// timeToEnterBFZone_Frames and timeInBFZoneForExit take the longer names
        /// LoiteringTimeSeconds, TimeToEnterBarrierFreeZoneFrames and TimeInBarrierFreeZoneForExit.
        /// Their values are unchanged, so any unit in a suffix is carried only by the name. Both
        /// threshold arrays are copied into new arrays.
        /// </summary>
        private static MultiSensorAlgorithmBarrierConfiguration ToMultiSensorAlgorithmBarrierConfiguration(MS_ALGNOBAR cfg)
        {
            return new MultiSensorAlgorithmBarrierConfiguration
            {
                SideThresh = cfg.nSideThresh.Select(x => x).ToArray(),
                DistanceThresh = cfg.nDistanceThresh,
                PIRThresh = cfg.PIRThresh.Select(x => x).ToArray(),
                LoiteringTimeSeconds = cfg.loiteringTime_S,
                TimeToEnterBarrierFreeZoneFrames = cfg.timeToEnterBFZone_Frames,
                TimeInBarrierFreeZoneForExit = cfg.timeInBFZoneForExit,
            };
        }

        /// <summary>
        /// Copies the two single-tracking limits, renaming STrack_maxSTracks and minSTracksForAlarm
        /// to the DTO's longer names.
        /// </summary>
        private static MultiSensorAlgorithmSingleTrackingConfiguration ToMultiSensorAlgorithmSingleTrackingConfiguration(MS_ALGTRACK cfg)
        {
            return new MultiSensorAlgorithmSingleTrackingConfiguration
            {
                MaxSingleTracks = cfg.STrack_maxSTracks,
                MinSingleTracksForAlarm = cfg.minSTracksForAlarm,
            };
        }

        /// <summary>
        /// Builds the algorithm configuration by passing each of its eight sub-blocks to its own
        /// converter, then copies the five top-level tuning values directly. If any sub-block
        /// converter throws, the whole conversion fails and no partial algorithm DTO is returned.
        /// </summary>
        private static MultiSensorAlgorithmConfiguration ToMultiSensorAlgorithmConfiguration(MS_ALGCONF cfg)
        {
            return new MultiSensorAlgorithmConfiguration
            {
                CameraConfiguration = ToMultiSensorAlgorithmCameraConfiguration(cfg.camera),
                PIRConfiguration = ToMultiSensorAlgorithmPIRConfiguration(cfg.pir),
                AccelerationConfiguration = ToMultiSensorAlgorithmAccelerationConfiguration(cfg.accel),
                RadarConfiguration = ToMultiSensorAlgorithmRadarConfiguration(cfg.radar),
                AlarmConfiguration = ToMultiSensorAlgorithmAlarmConfiguration(cfg.alarm),
                PREAlarmConfiguration = ToMultiSensorAlgorithmPreAlarmConfiguration(cfg.prealarm),
                NoBarrierConfiguration = ToMultiSensorAlgorithmBarrierConfiguration(cfg.nobarrier),
                TrackingConfiguration = ToMultiSensorAlgorithmSingleTrackingConfiguration(cfg.track),
                BackgroundSensitivityLevel = cfg.backgroundSensitivityLevel,
                MinSignalStrengthMultipleTarget = cfg.minSignalStrength_multipleTarget,
                FrameCountToDisplayTracking = cfg.frameCountToDisplayTracking,
                DistanceToCombineBBs = cfg.distanceToCombineBBs,
                EnableBFZoneFlag = cfg.enableBFZoneFlag,
            };
        }

        /// <summary>
        /// Builds the structure to send to the device from a DTO plus a separately supplied
        /// password, since a DTO read back by ToMultiSensorConfigurationDto carries no password.
        /// MessageHelper.ToStringBytes encodes the password into a 64-byte field and the
        /// description into a 256-byte field; what happens to longer text depends on that helper.
        /// The top-level MountHeight is passed into ToMS_NETCONF because the structure stores it in
        /// the network block.
        /// </summary>
        public static MS_CFIG ToMS_CFIG(string password, MultiSensorConfigurationDto cfg)
        {
            // PIRConfiguration is converted element by element, so the structure gets exactly as
            // many PIR entries as the DTO holds, in the same order. A null PIRConfiguration makes
            // Select throw ArgumentNullException.
            return new MS_CFIG
            {
                nPassword = MessageHelper.ToStringBytes(password, 64),
                nSerialNum = cfg.SerialNumber,
                szDesc = MessageHelper.ToStringBytes(cfg.Description, 256),
                nNodeAddress = cfg.NodeAddress,
                fLat = cfg.Latitude,
                fLong = cfg.Longitude,
                fPitch = cfg.Pitch,
                fRoll = cfg.Roll,
                sNetConf = ToMS_NETCONF(cfg.NetworkConfiguration, cfg.MountHeight),
                nLedIRMask = cfg.LedIRMask,
                nLedVisibleMask = cfg.LedVisibleMask,
                nLedPHYVisibleMask = cfg.LedPHYVisibleMask,
                sAccelConf = ToMS_ACCELCONF(cfg.AccelerationConfiguration),
                sRADARConf = ToMS_RADARCONF(cfg.RadarConfiguration),
                sPIRConf = cfg.PIRConfiguration.Select(ToMS_PIRCONF).ToArray(),
                sCamConf = ToMS_CAMCONF(cfg.CameraConfiguration),
                sMemsConf = ToMS_MEMSCONF(cfg.MemsConfiguration),
                nWarningMask = cfg.WarningMask,
                nAlarmMask = cfg.AlarmMask,
                nPowerCtrl = cfg.PowerCtrl,
                nAccessoryPowerDuration = cfg.PowerDuration,
                nCamPrivacy = cfg.CamPrivacy,
                nAccessLogClear = cfg.AccessLogClear,
                nLoggingEnable = cfg.LoggingEnable,
                nRelayOperationMode = cfg.RelayOperationMode,
                msAlgConf = ToMS_ALGCONF(cfg.AlgorithmConfiguration),
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorAlgorithmCameraConfiguration. The threshold array is copied into
        /// a new array, so the structure keeps no reference to the DTO's array.
        /// </summary>
        private static MS_ALGCAM ToMS_ALGCAM(MultiSensorAlgorithmCameraConfiguration cfg)
        {
            return new MS_ALGCAM
            {
                nVideoTargetListLength = cfg.VideoTargetListLength,
                nImageMaskXOffset = cfg.ImageMaskXOffset,
                nImageMaskYOffset = cfg.ImageMaskYOffset,
                nBBHistoryListLength = cfg.BBHistoryListLength,
                nBBMaxListLenght = cfg.BBMaxListLenght,
                nImageTargetMinSize = cfg.ImageTargetMinSize,
                nImageTargetMaxSize = cfg.ImageTargetMaxSize,
                nImageTargetDistanceMin = cfg.ImageTargetDistanceMin,
                nImageTargetDistanceMax = cfg.ImageTargetDistanceMax,
                fBackgroundImageErosion = cfg.BackgroundImageErosion,
                fBackgroundImageThreshold = cfg.BackgroundImageThreshold.Select(x => x).ToArray()
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorAlgorithmPIRConfiguration, covering the same fourteen fields
        /// with values unchanged.
        /// </summary>
        private static MS_ALGPIR ToMS_ALGPIR(MultiSensorAlgorithmPIRConfiguration cfg)
        {
            return new MS_ALGPIR
            {
                nWindowSize = cfg.WindowSize,
                nScoreHistSize = cfg.ScoreHistSize,
                nConcatWindowSize = cfg.ConcatWindowSize,
                nBackgroundStdev = cfg.BackgroundStdev,
                nBackgroundMeanMax = cfg.BackgroundMeanMax,
                nPreviousMeanSize = cfg.PreviousMeanSize,
                nIntervalStartMult = cfg.IntervalStartMult,
                nIntervalStartMin = cfg.IntervalStartMin,
                nIntervalStartMax = cfg.IntervalStartMax,
                nIntervalEndMult = cfg.IntervalEndMult,
                nIntervalEndMin = cfg.IntervalEndMin,
                nIntervalEndMax = cfg.IntervalEndMax,
                fLearningFact = cfg.LearningFact,
                fForgetFact = cfg.ForgetFact
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorAlgorithmAccelerationConfiguration. Both array fields are copied
        /// into new arrays of the same length and order, and a null array makes Select throw
        /// ArgumentNullException.
        /// </summary>
        private static MS_ALGACCEL ToMS_ALGACCEL(MultiSensorAlgorithmAccelerationConfiguration cfg)
        {
            return new MS_ALGACCEL
            {
                nEventScoreHistSize = cfg.EventScoreHistSize,
                nBackgroundStdevMax = cfg.BackgroundStdevMax,
                nEventScoreHistTemp = cfg.EventScoreHistTemp.Select(x => x).ToArray(),
                fEventScoreWeightMult = cfg.EventScoreWeightMult,
                fEventScoreTempWeight = cfg.EventScoreTempWeight.Select(x => x).ToArray(),
                fForgetFactor = cfg.ForgetFactor,
                nApplyAccelFactor = cfg.ApplyAccelFactor
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorAlgorithmRadarConfiguration, covering the same three fields.
        /// </summary>
        private static MS_ALGRADAR ToMS_ALGRADAR(MultiSensorAlgorithmRadarConfiguration cfg)
        {
            return new MS_ALGRADAR
            {
                minSignalStr = cfg.MinSignalStr,
                fMaxKMeansError = cfg.MaxKMeansError,
                nCityDistThresh = cfg.CityDistThresh
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorAlgorithmAlarmConfiguration. AccumScoreThresh is copied into a
        /// new array; the threshold and the two weights are copied as single values.
        /// </summary>
        private static MS_ALGALARM ToMS_ALGALARM(MultiSensorAlgorithmAlarmConfiguration cfg)
        {
            return new MS_ALGALARM
            {
                nEventScoreThresh = cfg.EventScoreThresh,
                nAccumScoreThresh = cfg.AccumScoreThresh.Select(x => x).ToArray(),
                AcceltPIRWeight = cfg.AcceltPIRWeight,
                AccelCamWeighting = cfg.AccelCamWeighting
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorAlgorithmPreAlarmConfiguration. The three array fields are
        /// copied into new arrays, and the remaining fields are copied as they are.
        /// </summary>
        private static MS_ALGPRE ToMS_ALGPRE(MultiSensorAlgorithmPreAlarmConfiguration cfg)
        {
            return new MS_ALGPRE
            {
                nRadarTargDistance = cfg.RadarTargDistance,
                nRadarXLeft = cfg.RadarXLeft,
                nRadarXRight = cfg.RadarXRight,
                nRadarYDistance = cfg.RadarYDistance,
                fRadarDistThresh = cfg.RadarDistThresh.Select(x => x).ToArray(),
                nCamRadarMinMax = cfg.CamRadarMinMax,
                fPIR2Radar = cfg.PIR2Radar.Select(x => x).ToArray(),
                fCam2BothPIR = cfg.Cam2BothPIR.Select(x => x).ToArray(),
                fCam2PIRConf = cfg.Cam2PIRConf,
                fCam2PIRMin = cfg.Cam2PIRMin,
                fCam2PIRWeight = cfg.Cam2PIRWeight
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorAlgorithmBarrierConfiguration. It restores the short structure
        /// names with values unchanged and copies both threshold arrays into new arrays.
        /// </summary>
        private static MS_ALGNOBAR ToMS_ALGNOBAR(MultiSensorAlgorithmBarrierConfiguration cfg)
        {
            return new MS_ALGNOBAR
            {
                nSideThresh = cfg.SideThresh.Select(x => x).ToArray(),
                nDistanceThresh = cfg.DistanceThresh,
                PIRThresh = cfg.PIRThresh.Select(x => x).ToArray(),
                loiteringTime_S = cfg.LoiteringTimeSeconds,
                timeToEnterBFZone_Frames = cfg.TimeToEnterBarrierFreeZoneFrames,
                timeInBFZoneForExit = cfg.TimeInBarrierFreeZoneForExit,
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorAlgorithmSingleTrackingConfiguration, covering the same two
        /// limits.
        /// </summary>
        private static MS_ALGTRACK ToMS_ALGTRACK(MultiSensorAlgorithmSingleTrackingConfiguration cfg)
        {
            return new MS_ALGTRACK
            {
                STrack_maxSTracks = cfg.MaxSingleTracks,
                minSTracksForAlarm = cfg.MinSingleTracksForAlarm,
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorAlgorithmConfiguration. The eight sub-block converters run in
        /// the order written, then the five scalar tuning values are copied directly.
        /// </summary>
        private static MS_ALGCONF ToMS_ALGCONF(MultiSensorAlgorithmConfiguration cfg)
        {
            return new MS_ALGCONF
            {
                camera = ToMS_ALGCAM(cfg.CameraConfiguration),
                pir = ToMS_ALGPIR(cfg.PIRConfiguration),
                accel = ToMS_ALGACCEL(cfg.AccelerationConfiguration),
                radar = ToMS_ALGRADAR(cfg.RadarConfiguration),
                alarm = ToMS_ALGALARM(cfg.AlarmConfiguration),
                prealarm = ToMS_ALGPRE(cfg.PREAlarmConfiguration),
                nobarrier = ToMS_ALGNOBAR(cfg.NoBarrierConfiguration),
                track = ToMS_ALGTRACK(cfg.TrackingConfiguration),
                backgroundSensitivityLevel = cfg.BackgroundSensitivityLevel,
                minSignalStrength_multipleTarget = cfg.MinSignalStrengthMultipleTarget,
                frameCountToDisplayTracking = cfg.FrameCountToDisplayTracking,
                distanceToCombineBBs = cfg.DistanceToCombineBBs,
                enableBFZoneFlag = cfg.EnableBFZoneFlag,
            };
        }

        private static MS_NETCONF ToMS_NETCONF(MultiSensorNetworkConfigurationDto cfg, int mountHeight)
        {
            return new MS_NETCONF
            {
                bIpAddress = cfg.IPAddress.GetAddressBytes(),
                bSnMark = cfg.Subnet.GetAddressBytes(),
                bGateway = cfg.Gateway.GetAddressBytes(),
                nBitField = cfg.BitField,
                bMacAdd = cfg.MACAddress.GetAddressBytes(),
                fSideASharing = cfg.SideASharing,
                nMountHeight = mountHeight,
                fSideBSharing = cfg.SideBSharing,
                nSideBShareCnf = cfg.SideBShareCnf
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorAccelerationConfigurationDto, copying the same six fields
        /// without scaling.
        /// </summary>
        private static MS_ACCELCONF ToMS_ACCELCONF(MultiSensorAccelerationConfigurationDto cfg)
        {
            return new MS_ACCELCONF
            {
                nHPF = cfg.HPF,
                nLPF = cfg.LPF,
                fEventWindow = cfg.EventWindow,
                nEventCount = cfg.EventCount,
                fAlarmWindow = cfg.AlarmWindow,
                nSupervisionTolerance = cfg.SupervisionTolerance
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorRadarConfigurationDto. The pass filters are converted one by one
        /// in order, so the structure gets as many filters as the DTO holds.
        /// </summary>
        private static MS_RADARCONF ToMS_RADARCONF(MultiSensorRadarConfigurationDto cfg)
        {
            return new MS_RADARCONF
            {
                nRadarSN = cfg.RadarSN,
                nRadarFW = cfg.RadarFW,
                nFreqChannel = cfg.FreqChannel,
                nFAS = cfg.FAS,
                nBlockageThreshold = cfg.BlockageThreshold,
                nRadarDistanceThresh = cfg.RadarDistanceThresh,
                pfPassFilter = cfg.PassFilter.Select(ToMS_RADAR_PASS_FILTER).ToArray()
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorRadarPassFilterConfigurationDto. The Decibel and Degree names go
        /// back to the _dB and Deg fields with no unit conversion.
        /// </summary>
        private static MS_RADAR_PASS_FILTER ToMS_RADAR_PASS_FILTER(MultiSensorRadarPassFilterConfigurationDto cfg)
        {
            return new MS_RADAR_PASS_FILTER
            {
                nFilterEnabled = cfg.FilterEnabled,
                fMinRange = cfg.MinRange,
                fMaxRange = cfg.MaxRange,
                fMinVelocity = cfg.MinVelocity,
                fMaxVelocity = cfg.MaxVelocity,
                fMinSignal_dB = cfg.MinSignalDecibel,
                fMaxSignal_dB = cfg.MaxSignalDecibel,
                fMinAzimuthDeg = cfg.MinAzimuthDegree,
                fMaxAzimuthDeg = cfg.MaxAzimuthDegree,
                nDirection = cfg.Direction
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorPIRConfigurationDto. It is called once per DTO entry by the
        /// Select in ToMS_CFIG.
        /// </summary>
        private static MS_PIRCONF ToMS_PIRCONF(MultiSensorPIRConfigurationDto cfg)
        {
            return new MS_PIRCONF
            {
                nThreshold = cfg.Threshold,
                nBlindTime = cfg.BlindTime,
                nPulseCount = cfg.PulseCount,
                nWindowTime = cfg.WindowTime,
                nHPFCutOff = cfg.HPFCutOff,
                nCountMode = cfg.CountMode,
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorCameraConfigurationDto, covering the same 27 camera settings,
        /// from the Deco flags through CameraRes.
        /// </summary>
        private static MS_CAMCONF ToMS_CAMCONF(MultiSensorCameraConfigurationDto cfg)
        {
            return new MS_CAMCONF
            {
                bDecoIP = cfg.DecoIP,
                bDecoMac = cfg.DecoMac,
                bDecoTOD = cfg.DecoTOD,
                bDecoNodeAddress = cfg.DecoNodeAddress,
                bDecoTrackBox = cfg.DecoTrackBox,
                bDecoTracking = cfg.DecoTracking,
                nStageSelect = cfg.StageSelect,
                nMotionDetection = cfg.MotionDetection,
                nExposureCtrl = cfg.ExposureCtrl,
                nMirrorImg = cfg.MirrorImg,
                nDecDebugInfo = cfg.DecDebugInfo,
                nBoundingBoxes = cfg.BoundingBoxes,
                nAvgExposureCtrl = cfg.AvgExposureCtrl,
                nCameraExposure = cfg.CameraExposure,
                nCameraBrightness = cfg.CameraBrightness,
                nCameraContrast = cfg.CameraContrast,
                nCameraAEC = cfg.CameraAEC,
                nAECWindowStartX = cfg.AECWindowStartX,
                nAECWindowStartY = cfg.AECWindowStartY,
                nAECWindowStopX = cfg.AECWindowStopX,
                nAECWindowStopY = cfg.AECWindowStopY,
                nCameraDayNightModeAuto = cfg.CameraDayNightModeAuto,
                nCameraNightModeMin = cfg.CameraNightModeMin,
                nCameraNightModeMax = cfg.CameraNightModeMax,
                nCameraForceIrLedsOn = cfg.CameraForceIrLedsOn,
                nCameraShadowCheck = cfg.CameraShadowCheck,
                nCameraRes = cfg.CameraRes,
            };
        }

        /// <summary>
        /// Inverse of ToMultiSensorMemsConfigurationDto, copying the same five fields unchanged.
        /// </summary>
        private static MS_MEMSCONF ToMS_MEMSCONF(MultiSensorMemsConfigurationDto cfg)
        {
            return new MS_MEMSCONF
            {
                nHPF = cfg.HPF,
                nLPF = cfg.LPF,
                nThresh = cfg.Thresh,
                nInterior = cfg.Interior,
                nPrivacy = cfg.Privacy
            };
        }
    }
}
