using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace Alvetro.DBIO.Kmall
{
    /// <summary>
    /// Reads txinfo.numTxSectors sector entries in a row. The count must come from the info part
    /// read just before, or the stream goes out of step.
    /// </summary>
    public class TxData
    {
        /// <summary>
        /// Sector entries are kept in read order. The list is private, so callers cannot reach the
        /// sectors.
        /// </summary>
        private List<EMdgmMWCtxSectorData_def> v = new List<EMdgmMWCtxSectorData_def>();

        public TxData(BitGrabber bg, EMdgmMWCtxInfo_def txinfo)
        {
            // A sector count of zero adds nothing and leaves the stream position untouched.
            for (int a = 0; a < txinfo.numTxSectors; a++)
            {
                v.Add(new EMdgmMWCtxSectorData_def(bg));
            }
        }
    }

    /// <summary>
    /// Water column beams, one Rx per beam, read back to back from the stream.
    /// </summary>
    public class RxData
    {
        public List<Rx> beams;
        public RxData(BitGrabber bg, EMdgmMWCrxInfo_def rxinfo)
        {
            // Capacity is preset to numBeams so the list does not grow while it is filled.
            beams = new List<Rx>((int)rxinfo.numBeams);
            for (int a = 0; a < rxinfo.numBeams; a++)
            {
                Rx rx = new Rx(bg);
                beams.Add(rx);
                // Phase entries follow the amplitudes of each beam when phaseFlag is set.
                if (rxinfo.phaseFlag == 1)
                {
                    bg.skip(rx.numSampleData);
                }
                else if (rxinfo.phaseFlag == 2)
                {
                    bg.skip(2 * rx.numSampleData);
                }
            }
        }        
    }
    /// <summary>
    /// One water column beam: a fixed header followed by its sample amplitudes.
    /// </summary>
    public class Rx
    {
        public float beamPointAngReVertical_deg;//!< angle re vertical of beam pointing direction (RX array), not motion corrected, positive to starboard
        public ushort startRangeSampleNum;//!< start sample of bottom detection window (2-way range) in sample numbers 
        public ushort detectedRangeInSamples;//!< bottom detection range in samples (2-way range)
        public ushort beamTxSectorNum;//!< corresponding transmit sector number 
        public ushort numSampleData;//!< number of sample amplitudes to follow
        public float detectedRangeInSamplesHighResolution;//!< floating point bottom detection range in samples (2-way range)
        public sbyte[] sampleAmplitude05dB_p;// ; [numSampleData] array with single byte sample amplitudes in units of 0.5 dB.


        /// <summary>
        /// Debug view of the angle with two decimals, e.g. 12.3456 shows as "12.35".
        /// </summary>
        string debugAngle
        {
            get
            {
                return this.beamPointAngReVertical_deg.ToString("F2");
            }
        }
        /// <summary>
        /// Fields are read in stream order. numSampleData must be read before the amplitudes,
        /// because it sets how many bytes they take.
        /// </summary>
        public Rx(BitGrabber bg)
        {
            this.beamPointAngReVertical_deg = bg.getFloat();
            this.startRangeSampleNum = bg.getUShort();
            this.detectedRangeInSamples = bg.getUShort();
            this.beamTxSectorNum = bg.getUShort();
            this.numSampleData = bg.getUShort();
            this.detectedRangeInSamplesHighResolution = bg.getFloat();
            // Each byte is a signed amplitude in 0.5 dB steps, e.g. -40 means -20 dB.
            this.sampleAmplitude05dB_p = bg.getSBytes((int)numSampleData);
        }
    }
    #region "M7125"
    /// <summary>
    /// Reads nothing, so the stream position is the same after construction.
    /// </summary>
    public class EMdgmSPO_def
    {
        public EMdgmSPO_def(BitGrabber bg)
        {
        }
    }

    #endregion
    #region "M7200"
    public class EMdgmSKMinfo_def
    {
        public ushort numBytesInfoPart;
        public byte sensorSystem;
        public byte sensorStatus;
        public ushort sensorInputFormat;
        public ushort numSamplesArray;
        public ushort numBytesPerSample;
        public ushort sensorDataContents;

        /// <summary>
        /// Field order and widths follow the stream. Two single bytes sit between the first and
        /// third ushort.
        /// </summary>
        public EMdgmSKMinfo_def(BitGrabber bg)
        {
            this.numBytesInfoPart = bg.getUShort();
            this.sensorSystem = bg.getByte();
            this.sensorStatus = bg.getByte();
            this.sensorInputFormat = bg.getUShort();
            this.numSamplesArray = bg.getUShort();
            this.numBytesPerSample = bg.getUShort();
            this.sensorDataContents = bg.getUShort();
        }
    }


    /// <summary>
    /// Times are kept as seconds plus nanoseconds, read as two separate uints.
    /// </summary>
    public class KMdelayedHeave_def
    {
        public uint time_sec; //!< see description in Operators guide
        public uint time_nanosec;// !< see description in Operators guide
        public float delayedHeave_m; //!< Delayed heave (to be used for processing)
        public KMdelayedHeave_def(BitGrabber bg)
        {
            time_sec = bg.getUInt();
            time_nanosec = bg.getUInt();
            delayedHeave_m = bg.getFloat();
        }
    }
    #endregion
    #region "M7300"
    /// <summary>
    /// One sound velocity profile point. The padding uint is read only to keep the following fields
    /// in step.
    /// </summary>
    public class EMdgmSVPpoint_def
    {
        public float depth_m; //!< Water depth
        public float soundVelocity_mPerSec; //!< Sound velocity at given depth
        public uint padding; //!< Padding
        public float temp_C; //!< temperature in the water
        public float salinity; //!< salt content  
        public EMdgmSVPpoint_def(BitGrabber bg)
        {
            depth_m = bg.getFloat();
            soundVelocity_mPerSec = bg.getFloat();
            padding = bg.getUInt();
            temp_C = bg.getFloat();
            salinity = bg.getFloat();
        }
    }
    #endregion
    #region "M7302"
    /// <summary>
    /// The stream order is six ushorts and then two floats, 20 bytes in all.
    /// </summary>
    public class EMdgmSVTinfo_def
    {
        public ushort numBytesInfoPart;
        public ushort sensorStatus;
        public ushort sensorInputFormat;
        public ushort numSamplesArray;
        public ushort numBytesPerSample;
        public ushort sensorDataContents;
        public float filterTime_sec;
        public float soundVelocity_mPerSec_offset;
        public EMdgmSVTinfo_def(BitGrabber bg)
        {
            numBytesInfoPart = bg.getUShort();
            sensorStatus = bg.getUShort();
            sensorInputFormat = bg.getUShort();
            numSamplesArray = bg.getUShort();
            numBytesPerSample = bg.getUShort();
            sensorDataContents = bg.getUShort();
            filterTime_sec = bg.getFloat();
            soundVelocity_mPerSec_offset = bg.getFloat();
        }
    }

    /// <summary>
    /// One sound velocity sample. The two uints form a seconds plus nanoseconds time.
    /// </summary>
    public class EMdgmSVTsample_def
    {
        public uint time_sec; //!< see description in Operators guide
        public uint time_nanosec; //!< see description in Operators guide
        public float soundVelocity_mPerSec; //!< Sound velocity at transducer
        public float temp_C; //!< Temperature at transducer
        public float pressure_Pa; //!< Static pressure at transducer
        public float salinity; //!< Salinity
        public EMdgmSVTsample_def(BitGrabber bg)
        {
            time_sec = bg.getUInt();
            time_nanosec = bg.getUInt();
            soundVelocity_mPerSec = bg.getFloat();
            temp_C = bg.getFloat();
            pressure_Pa = bg.getFloat();
            salinity = bg.getFloat();
        }
    }
    #endregion
    #region "M7510"
    /// <summary>
    ///Partition structure of the following sounding datagram field.
    ///Only required if the number of soundings is larger than fits into one datagram.
    /// </summary>
    public class EMdgmMpartition_def
    {
        /// <summary>
        /// For example, numOfDgms 3 with dgmNum 2 marks the second of three partitions.
        /// </summary>
        public ushort numOfDgms; //!< number of partitions with same number of datagram (e.g. 3)
        public ushort dgmNum;// !< number of related partition (e.g. 2nd partition)
        public EMdgmMpartition_def(BitGrabber bg)
        {
            numOfDgms = bg.getUShort();
            dgmNum = bg.getUShort();
        }
        /// <summary>
        /// Byte count of the two ushorts read above (2 + 2 = 4). Keep it in step with the
        /// constructor.
        /// </summary>
        public static int size()
        {
            return 4;
        }
    }

    /// <summary>
    /// Common part of the ping datagram body, read in stream order.
    /// </summary>
    public class EMdgmMbody_def
    {
        public ushort numBytesCmnPart;
        public ushort pingCnt;
        public byte rxFansPerPing;
        public byte rxFanIndex;
        public byte swathsPerPing;
        public byte swathAlongPosition;
        public byte txTransducerInd;
        public byte rxTransducerInd;
        public byte numRxTransducers;
        public byte algorithmType;
        public EMdgmMbody_def(BitGrabber bg)
        {
            numBytesCmnPart = bg.getUShort();
            pingCnt = bg.getUShort();
            rxFansPerPing = bg.getByte();
            rxFanIndex = bg.getByte();
            swathsPerPing = bg.getByte();
            swathAlongPosition = bg.getByte();
            txTransducerInd = bg.getByte();
            rxTransducerInd = bg.getByte();
            numRxTransducers = bg.getByte();
            algorithmType = bg.getByte();
        }
        /// <summary>
        /// Two ushorts plus eight single bytes, 2*2 + 8 = 12 bytes. It must match what the
        /// constructor reads.
        /// </summary>
        public static int size()
        {
            return 12;
        }
    }

    /// <summary>
    /// Ping info part. Every field, including the padding fields, is read in stream order. Skipping
    /// a padding read would shift every later value.
    /// </summary>
    public class EMdgmMRZ_pingInfo_def
    {
        public ushort numBytesInfoData; //!< Number of Bytes in the following partition of this datagram 
        public ushort padding0; //!< Padding for 4 byte(long) alignment 
        public Single pingRate_Hz; //!<  Actual ping rate in Hz 
        public byte beamSpacing;
        public byte depthMode;
        public byte subDepthMode;
        public byte distanceBtwSwath;
        public byte detectionMode;
        public byte pulseForm;
        public ushort padding1;  //!< Padding for 4 byte(long) alignment 
        public Single frequencyMode_Hz;
        public Single freqRangeLowLim_Hz; //!<  Frequency range low limit at ping, parameter applies to FM ping 
        public Single freqRangeHighLim_Hz;//!< Frequency range high limit at ping, parameter applies to FM ping 
        public Single maxTotalTxPulseLength_sec; //!<  Max total TX pulse length in sec 
        public Single maxEffTxPulseLength_sec; //!<  Maximum effective TX pulse length in sec  
        public Single maxEffTxBandWidth_Hz; //!<  Maximum effective TX bandwidth in Hz 
        public Single absCoeff_dBPerkm; //!< Absorption coeff. in dB/km
        public Single portSectorEdge_deg;
        public Single starbSectorEdge_deg;
        public Single portMeanCov_deg;  //!<  Port coverage sector in degrees        
        public Single starbMeanCov_deg; //!<  Starboard coverage sector in degrees
        public short portMeanCov_m; //!<  Port coverage in meters 
        public short starbMeanCov_m;//!<  Starboard coverage in meters 
        public byte modeAndStabilisation;
        public byte runtimeFilter1;
        public ushort runtimeFilter2;
        public uint pipeTrackingStatus;
        public Single transmitArraySizeUsed_deg; //!< TX array size of the used array in deg.      
        public Single receiveArraySizeUsed_deg; //!<  RX array size of the used array in degrees. 
        public Single transmitPower_dB; //!<  TX power re maximum in dB	  
        public ushort SLrampUpTimeRemaining; //!<  Remaining source level ramp up time
        public ushort padding2; //!< padding for 4 byte(long) alignment
        public Single yawAngle_deg;
        public ushort numTxSectors; //!<  Number of transmit sectors in this ping   
        public ushort numBytesPerTxSector; //!< Length of each transmit sector entry    
        public Single headingVessel_deg; //!<  Heading of the vessel when ping was transmitted 
        public Single soundSpeedAtTxDepth_mPerSec; //!<  Sound speed at transducer
        public Single txTransducerDepth_m; //!<  Depth of transducer
        public Single z_waterLevelReRefPoint_m; //!<  Waterline over vertical reference point 
        public Single x_kmallToall_m;
        public Single y_kmallToall_m;
        public byte latLongInfo;
        public byte posSensorStatus;
        public byte attitudeSensorStatus;
        public byte padding3; //!<  Padding
        public Double latitude_deg; //!<  Latitude 
        public Double longitude_deg; //!<  Longitude 
        public Single ellipsoidHeightReRefPoint_m; //!<  Ellipsoid height.
        public Single bsCorrectionOffset_dB;
        public byte lambertsLawApplied; //!< Lambert's BS normalization is applied see \ref EMdgmMRZ_pingInfo_def.bsCorrectionOffset_dB
        public byte iceWindow; //!< 1 ...processing with Ice Window; 0 ... processing without Ice Window(= normal)      
        public ushort activeModes; //!< This field shows the activated modes

        /// <summary>
        /// The padding reads keep the position in step. For example, padding3 brings the reader to
        /// the two doubles for latitude and longitude.
        /// </summary>
        public EMdgmMRZ_pingInfo_def(BitGrabber bg)
        {
            numBytesInfoData = bg.getUShort();
            padding0 = bg.getUShort();
            pingRate_Hz = bg.getFloat();
            beamSpacing = bg.getByte();
            depthMode = bg.getByte();
            subDepthMode = bg.getByte();
            distanceBtwSwath = bg.getByte();
            detectionMode = bg.getByte();
            pulseForm = bg.getByte();
            padding1 = bg.getUShort();
            frequencyMode_Hz = bg.getFloat();
            freqRangeLowLim_Hz = bg.getFloat();
            freqRangeHighLim_Hz = bg.getFloat();
            maxTotalTxPulseLength_sec = bg.getFloat();
            maxEffTxPulseLength_sec = bg.getFloat();
            maxEffTxBandWidth_Hz = bg.getFloat();
            absCoeff_dBPerkm = bg.getFloat();
            portSectorEdge_deg = bg.getFloat();
            starbSectorEdge_deg = bg.getFloat();
            portMeanCov_deg = bg.getFloat();
            starbMeanCov_deg = bg.getFloat();
            // Coverage in meters is signed 16 bit, unlike the float coverage angles read before
            // it.
            portMeanCov_m = bg.getShort();
            starbMeanCov_m = bg.getShort();
            modeAndStabilisation = bg.getByte();
            runtimeFilter1 = bg.getByte();
            runtimeFilter2 = bg.getUShort();
            pipeTrackingStatus = bg.getUInt();
            transmitArraySizeUsed_deg = bg.getFloat();
            receiveArraySizeUsed_deg = bg.getFloat();
            transmitPower_dB = bg.getFloat();
            SLrampUpTimeRemaining = bg.getUShort();
            padding2 = bg.getUShort();
            yawAngle_deg = bg.getFloat();
            numTxSectors = bg.getUShort();
            numBytesPerTxSector = bg.getUShort();
            headingVessel_deg = bg.getFloat();
            soundSpeedAtTxDepth_mPerSec = bg.getFloat();
            txTransducerDepth_m = bg.getFloat();
            z_waterLevelReRefPoint_m = bg.getFloat();
            x_kmallToall_m = bg.getFloat();
            y_kmallToall_m = bg.getFloat();
            latLongInfo = bg.getByte();
            posSensorStatus = bg.getByte();
            attitudeSensorStatus = bg.getByte();
            padding3 = bg.getByte();
            latitude_deg = bg.getDouble();
            longitude_deg = bg.getDouble();
            ellipsoidHeightReRefPoint_m = bg.getFloat();
            bsCorrectionOffset_dB = bg.getFloat();
            lambertsLawApplied = bg.getByte();
            iceWindow = bg.getByte();
            activeModes = bg.getUShort();
        }
    }

    /// <summary>
    /// One transmit sector entry. The two padding reads are needed to keep the float fields aligned
    /// with the stream.
    /// </summary>
    public class EMdgmMRZ_txSectorInfo_def
    {
        public byte txSectorNumb; //!< Number of TX sector
        public byte txArrNumber; //!< TX array number
        public byte txSubArray;  //!< TX subarray used for this sector (normally 0)
        public byte padding0;// !< 4 byte alignment

        public float sectorTransmitDelay_sec; //!< Sector transmit delay in sec (re first TX pulse in ping)
        public float tiltAngleReTx_deg; //!< Along ship steering angle of the TX beam
        public float txNominalSourceLevel_dB;//!< Nominal source level in dB
        public float txFocusRange_m; //!< TX sector focusing range in meter
        public float centreFreq_Hz; //!< Sector centre frequency in Hz
        public float signalBandWidth_Hz; //!< Signal bandwidth in Hz 
        public float totalSignalLength_sec; //!< In sec.       

        public byte pulseShading;//!< Pulse shading
        public byte signalWaveForm; //!< Transmit signal wave form
        public ushort padding1; //!< Padding for alignment
        public float highVoltageLevel_dB; //!< TX sector high voltage level in dB
        public float sectorTrackingCorr_dB; //!< Sector tracking correction in dB
        public float effectiveSignalLength_sec; //!< In sec.       
        public EMdgmMRZ_txSectorInfo_def(BitGrabber bg)
        {
            txSectorNumb = bg.getByte();
            txArrNumber = bg.getByte();
            txSubArray = bg.getByte();
            padding0 = bg.getByte();
            sectorTransmitDelay_sec = bg.getFloat();
            tiltAngleReTx_deg = bg.getFloat();
            txNominalSourceLevel_dB = bg.getFloat();
            txFocusRange_m = bg.getFloat();
            centreFreq_Hz = bg.getFloat();
            signalBandWidth_Hz = bg.getFloat();
            totalSignalLength_sec = bg.getFloat();
            pulseShading = bg.getByte();
            signalWaveForm = bg.getByte();
            padding1 = bg.getUShort();
            highVoltageLevel_dB = bg.getFloat();
            sectorTrackingCorr_dB = bg.getFloat();
            effectiveSignalLength_sec = bg.getFloat();
        }
    }

    /// <summary>
    /// Receive info part. The counts read here give the number of soundings and extra detection
    /// classes that follow.
    /// </summary>
    public class EMdgmMRZ_rxInfo_def
    {
        public ushort numBytesRxInfo; // !< Number of bytes in this part 
        public ushort numSoundingsMaxMain; //!< Maximum number of main soundings (=beams) in this datagram
        public ushort numSoundingsValidMain; //!< Number of main soundings of valid quality 
        public ushort numBytesPerSounding; //! < Number of bytes per sounding 

        public float WCSampleRate; //!< Sampling frequency in Hz
        public float seabedImageSampleRate; //!< Seabed image sample frequency in Hz
        public float BSnormal_dB; //!< Backscatter for normal incidence in dB 
        public float BSoblique_dB; //!< Backscatter for oblique incidence in dB      
        public ushort extraDetectionAlarmFlag;
        public ushort numExtraDetections;  //!< Number of extra detections  

        public ushort numExtraDetectionClasses;
        public ushort numBytesPerClass;
        public EMdgmMRZ_rxInfo_def(BitGrabber bg)
        {
            numBytesRxInfo = bg.getUShort();
            numSoundingsMaxMain = bg.getUShort();
            numSoundingsValidMain = bg.getUShort();
            numBytesPerSounding = bg.getUShort();
            WCSampleRate = bg.getFloat();
            seabedImageSampleRate = bg.getFloat();
            BSnormal_dB = bg.getFloat();
            BSoblique_dB = bg.getFloat();
            extraDetectionAlarmFlag = bg.getUShort();
            numExtraDetections = bg.getUShort();
            numExtraDetectionClasses = bg.getUShort();
            numBytesPerClass = bg.getUShort();
        }
    }
    /// <summary>
    /// <para>
    /// The data with details about the classes of extra detections follows here if numExtraDetectionClasses is bigger than 0
    /// </para>
    /// </summary>
    public class EMdgmMRZ_extraDetClassInfo_def
    {
        public ushort numExtraDetInClass; //!< Number of extra detections for this class in this datagram
        public sbyte padding; //!< Padding for 4 byte(long) alignment
        public byte alarmFlag;
        public EMdgmMRZ_extraDetClassInfo_def(BitGrabber bg)
        {
            numExtraDetInClass = bg.getUShort();
            // The padding byte is read as signed and the alarm flag as unsigned, one byte each.
            padding = bg.getSByte();
            alarmFlag = bg.getByte();
        }
    }

    /// <summary>
    /// One sounding entry. Its fields are read strictly in stream order, mixing bytes, ushorts and
    /// floats.
    /// </summary>
    public class EMdgmMRZ_sounding_def
    {
        public ushort soundingIndex; //!< Sounding index 

        public byte txSectorNumb; //!< Transmit sector number 
        public byte detectionType;
        public byte detectionMethod;
        public byte rejectionInfo1;
        public byte rejectionInfo2;
        public byte postProcessingInfo;
        public byte detectionClass; //!< Detection class number
        public byte detectionConfidenceLevel; //!< Detection confidence level
        public ushort padding; //!< Padding for 4 byte(long) alignment

        public float rangeFactor; //!< Range Factor	
        public float qualityFactor; //!< Quality factor for detection  
        public float detectionUncertaintyVer_m; //!< Detection uncertainty in vertical in meter 
        public float detectionUncertaintyHor_m; //!< Detection uncertainty in horizontal in meter 
        public float detectionWindowLength_sec; //!< Detection window length in sec 
        public float echoLength_sec; //!< Echo length in sec 

        public ushort WCBeamNumb; //!<  Water column beam number 
        public ushort WCrange_samples; //!< Water column range in samples 
        public float WCNomBeamAngleAcross_deg; //!< Water column nominal beam angle across, in degrees 
        public float meanAbsCoeff_dBPerkm; //!< Mean absorption coeff. at sounding location in dB/km
        public float reflectivity1_dB; //!< Reflectivity 1 in dB  
        public float reflectivity2_dB; //!< Reflectivity 2 in dB   
        public float receiverSensitivityApplied_dB; //!< Applied receiver sensitivity in dB 
        public float sourceLevelApplied_dB; //!< Applied source level in dB 
        public float BScalibration_dB; //!< BS calibration applied 
        public float TVG_dB; //!< Applied TVG in dB
        public float beamAngleReRx_deg; //!< Beam angle relative to the RX array face in degrees
        public float beamAngleCorrection_deg; //!< Receive beam angle correction in degrees
        public float twoWayTravelTime_sec; //!< Two-way travel time in seconds 
        public float twoWayTravelTimeCorrection_sec; //!< Two-way travel time correction in seconds 
        public float deltaLatitude_deg; //!< Latitudinal offset re position of the reference point 
        public float deltaLongitude_deg; //!< Longitudinal offset re position of the reference point 
        public float z_reRefPoint_m; //!< Z (depth) re reference point in meters
        public float y_reRefPoint_m; //!< Y (across) re reference point in meters
        public float x_reRefPoint_m; //!< X (along) re reference point in meters
        public float beamIncAngleAdj_deg; //!< Beam incidence angle adjustment in degrees 
        public ushort realTimeCleanInfo; //!< Real time cleaning info 
        public ushort SIstartRange_samples; //!< Seabed image start range in samples
        public ushort SIcentreSample; //!< Seabed image centre sample
        public ushort SInumSamples; //!< Number of seabed image samples
        public EMdgmMRZ_sounding_def(BitGrabber bg)
        {
            soundingIndex = bg.getUShort();
            txSectorNumb = bg.getByte();
            detectionType = bg.getByte();
            detectionMethod = bg.getByte();
            rejectionInfo1 = bg.getByte();
            rejectionInfo2 = bg.getByte();
            postProcessingInfo = bg.getByte();
            detectionClass = bg.getByte();
            detectionConfidenceLevel = bg.getByte();
            // Padding read keeps the float block that follows at the right offset.
            padding = bg.getUShort();
            rangeFactor = bg.getFloat();
            qualityFactor = bg.getFloat();
            detectionUncertaintyVer_m = bg.getFloat();
            detectionUncertaintyHor_m = bg.getFloat();        
            detectionWindowLength_sec = bg.getFloat();
            echoLength_sec = bg.getFloat();
            WCBeamNumb = bg.getUShort();
            WCrange_samples = bg.getUShort();
            WCNomBeamAngleAcross_deg = bg.getFloat();
            meanAbsCoeff_dBPerkm = bg.getFloat();
            reflectivity1_dB = bg.getFloat();
            reflectivity2_dB = bg.getFloat();
            receiverSensitivityApplied_dB = bg.getFloat();
            sourceLevelApplied_dB = bg.getFloat();
            BScalibration_dB = bg.getFloat();
            TVG_dB = bg.getFloat();
            beamAngleReRx_deg = bg.getFloat();
            beamAngleCorrection_deg = bg.getFloat();
            twoWayTravelTime_sec = bg.getFloat();
            twoWayTravelTimeCorrection_sec = bg.getFloat();
            deltaLatitude_deg = bg.getFloat();
            deltaLongitude_deg = bg.getFloat();
            z_reRefPoint_m = bg.getFloat();
            y_reRefPoint_m = bg.getFloat();
            x_reRefPoint_m = bg.getFloat();
            beamIncAngleAdj_deg = bg.getFloat();
            realTimeCleanInfo = bg.getUShort();
            SIstartRange_samples = bg.getUShort();
            SIcentreSample = bg.getUShort();
            SInumSamples = bg.getUShort();
        }
    }


    #endregion
    #region "M7027"
    /// <summary>
    /// Water column transmit info. numTxSectors sets how many sector entries follow.
    /// </summary>
    public class EMdgmMWCtxInfo_def
    {
        public ushort numBytesTxInfo; //!< Number of bytes in this part
        public ushort numTxSectors; //!< Number of transmit sectors to follow.
        public ushort numBytesPerTxSector; //!< Number of bytes per transmit sector      
        public short padding; //!< Padding for 4 byte(long) alignment       
        public float heave_m; //!< Heave in meters
        public EMdgmMWCtxInfo_def(BitGrabber bg)
        {
            numBytesTxInfo = bg.getUShort();
            numTxSectors = bg.getUShort();
            numBytesPerTxSector = bg.getUShort();
            padding = bg.getShort();
            heave_m = bg.getFloat();
        }
    }
    /// <summary>
    /// Repeated for each transmitted sector, numTxSectors times
    /// </summary>
    public class EMdgmMWCtxSectorData_def
    {
        public float tiltAngleReTx_deg; //!< TX sector tilt angle in degrees
        public float centreFreq_Hz; //!< TX sector centre frequency in Hz
        public float txBeamWidthAlong_deg; //!< TX beam width along ship in degrees
        public ushort txSectorNum; //!< Number of sector transmitted, for reference
        public short padding; //!< padding for 4 byte(long) alignment
        public EMdgmMWCtxSectorData_def(BitGrabber bg)
        {
            tiltAngleReTx_deg= bg.getFloat();
            centreFreq_Hz = bg.getFloat();
            txBeamWidthAlong_deg = bg.getFloat();
            txSectorNum = bg.getUShort();
            padding = bg.getShort();
        }
    }
    /// <summary>
    /// In case  phaseFlag = 1 then the EMdgmMWCrxBeamPhase1_def follows
    /// In case phase phaseFlag = 2 then use EMdgmMWCrxBeamPhase2_def       
    /// </summary>
    public class EMdgmMWCrxInfo_def
    {
        public ushort numBytesRxInfo; //!< Number of bytes in this part
        public ushort numBeams; //!< Number of beams 
        public byte numBytesPerBeamEntry; //!< Number of bytes per beam entry
        public byte phaseFlag;
        public byte TVGfunctionApplied; //!< TVG function applied
        public sbyte TVGoffset_dB; //!< TVG offset in dB   
        public float sampleFreq_Hz; //!< Sample frequency in Hz
        public float soundVelocity_mPerSec; //!< Sound velocity in m/s
        /// <summary>
        /// TVGoffset_dB is the only signed byte here.
        /// </summary>
        public EMdgmMWCrxInfo_def(BitGrabber bg)
        {
            numBytesRxInfo = bg.getUShort();
            numBeams = bg.getUShort();
            numBytesPerBeamEntry = bg.getByte();
            phaseFlag = bg.getByte();
            TVGfunctionApplied = bg.getByte();
            TVGoffset_dB = bg.getSByte();
            sampleFreq_Hz = bg.getFloat();
            soundVelocity_mPerSec = bg.getFloat();
        }
    }
    /// <summary>
    /// Start of repetitions for all numBeams
    /// </summary>
    public class EMdgmMWCrxBeamData_def
    {
        public  float beamPointAngReVertical_deg; //!< Angle re vertical of beam pointing direction (RX array), not motion corrected, positive to starboard
        public ushort startRangeSampleNum; //!< Start sample of bottom detection window (2-way range) in sample numbers
        public ushort detectedRangeInSamples; //!< Bottom detection range in samples (2-way range)
        public ushort beamTxSectorNum; //!< Corresponding txSectorNumb
        public ushort numSampleData; //!< Number of sample amplitudes to follow
        public float detectedRangeInSamplesHighResolution; //!< High resolution bottom detection range in samples 
        public EMdgmMWCrxBeamData_def(BitGrabber bg)
        {
            beamPointAngReVertical_deg = bg.getFloat();
            startRangeSampleNum = bg.getUShort();
            detectedRangeInSamples = bg.getUShort();
            beamTxSectorNum = bg.getUShort();
            numSampleData = bg.getUShort();
            detectedRangeInSamplesHighResolution = bg.getFloat();
        }
    }
    /// <summary>
    /// A single entry of EMdgmMWCrxBeamPhase1_def
    /// Each entry belongs to an EMdgmMWCrxBeamData_def 
    /// Range from -127 to 127 in units of 0.5 degrees
    /// </summary>
    public class EMdgmMWCrxBeamPhase1_def
    {
        public sbyte rxBeamPhase; //!< Range from -127 to 127 in units of 0.5 degrees
        public EMdgmMWCrxBeamPhase1_def(BitGrabber bg)
        {
            rxBeamPhase = bg.getSByte();
        }
    }
    /// <summary>
    /// A single entry of the EMdgmMWCrxBeamPhase2_def
    /// Each entry belongs to an EMdgmMWCrxBeamData_def 
    /// Range from -32767 to 32767 in units of 0.01 degrees
    /// </summary>
    public class EMdgmMWCrxBeamPhase2_def
    {
        public short rxBeamPhase;  //!< Range from -32767 to 32767 in units of 0.01 degrees
        public EMdgmMWCrxBeamPhase2_def(BitGrabber bg)
        {
            rxBeamPhase = bg.getShort();
        }
    }
    #endregion
    #region "M7003"
    public class EMdgmCHEdata_def
    {
        public float heave_m; //!< Heave in meters
        public EMdgmCHEdata_def(BitGrabber bg)
        {
            heave_m = bg.getFloat();
        }
    }
    /// <summary>
    /// Reads nothing, so the stream position is unchanged.
    /// </summary>
    public class EMdgmCHE_def
    {
        public EMdgmCHE_def(BitGrabber bg)
        {

        }
    }
    #endregion
    #region "M7000"
    /// <summary>
    /// Installation parameters.
    /// </summary>
    public class EMdgmIIP_def
    {
        public ushort numBytesCmnPart; //!< Number of Bytes in the following data segment
        public ushort info; //!< Information
        public ushort status; //!< Status      
        public byte install_txt; //!< Installation text  
        public EMdgmIIP_def(BitGrabber bg)
        {
            numBytesCmnPart = bg.getUShort();
            info = bg.getUShort();
            status = bg.getUShort();
            install_txt = bg.getByte();
        }

    }
    /// <summary>
    /// Runtime parameters.
    /// </summary>
    public class EMdgmIOP_def
    {
        public ushort numBytesCmnPart; //!< Number of Bytes in the following data segment
        public ushort info; //!< Information
        public ushort status; //!< Status   
        public byte runtime_txt; //!< Runtime parameter text 
        public EMdgmIOP_def(BitGrabber bg)
        {
            numBytesCmnPart = bg.getUShort();
            info = bg.getUShort() ;
            status = bg.getUShort();
            runtime_txt = bg.getByte();
        }
    }
    #endregion

    #region "M7021"

    /// <summary>
    /// Built-in self test part. The four BIST fields are single bytes read in order.
    /// </summary>
    public class EMdgmIB_def
    {
        public ushort numBytesCmnPart; //!< Number of Bytes in the following data segment
        public byte BISTInfo;
        public byte BISTStyle;
        public byte BISTNumber;
        public byte BISTText;

        public EMdgmIB_def(BitGrabber bg)
        {
            numBytesCmnPart = bg.getUShort();
            BISTInfo = bg.getByte();
            BISTStyle = bg.getByte();
            BISTNumber = bg.getByte();
            BISTText = bg.getByte();
        }
    }

    #endregion
}
