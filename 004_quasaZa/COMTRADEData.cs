/*
 * Collects the channels, sampling rates, timestamps and header values of one recording and renders
 * them as COMTRADE-style configuration, data and info files wrapped in PCMFileDescription objects.
 * Callers fill it through the property setters, AddChannel, AddSamplingRate and the sample adders,
 * then call getConfigFile, getDataFile or GetInfoFile, which all read the same lists, so channels
 * and rates must be in place first. The first analog channel's sample list sets the row count for
 * the data file, and for the configuration file when no end samples were given, so every channel
 * is expected to hold at least that many samples.
 */
using System;
using System.Text;
using System.Collections;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using System.IO;
using System.Globalization;

namespace DRAVEVIO.PCM.COUGAR.DRDispatcher
{
    /// <summary>
    /// <para>IEC 60255-24 (COMTRADE) data pr device masterclass. This capsulate the data values of a digital recording.</para>
    /// </summary>
    public class COMTRADEData
    {
        /// <summary>
        /// The station name and device ID setters cut values to these lengths.
        /// </summary>
        public static int STATION_NAME_MAX_LENGTH = 64;
        public static int DEVICE_ID_MAX_LENGTH = 64;
        public static string COMTRADE_STD = "1999";
        /// <summary>
        /// AddChannel checks the analog and digital limits; MAX_CHANNEL_COUNT caps only the total
        /// written in the configuration file, and this class never reads the MIN values.
        /// </summary>
        public static int MAX_ANALOG_CHANNEL_COUNT = 999999;
        public static int MAX_DIGITAL_CHANNEL_COUNT = 999999;
        public static int MAX_CHANNEL_COUNT = 999999;
        public static int MIN_ANALOG_CHANNEL_COUNT = 0;
        public static int MIN_DIGITAL_CHANNEL_COUNT = 0;
        public static int MIN_CHANNEL_COUNT = 1;

        protected string fileName;
        protected string directory;
        protected DataFileType dataFileType;
        protected string stationName;
        protected string deviceID;
        protected double lineFrequency;

        protected TimeStamp dataValueTimeStamp;
        protected TimeStamp triggerPointTimeStamp;
        protected double timeMultiplication;

        /// <summary>
        /// Hold AnalogChannel and DigitalChannel objects in insertion order; that order is the
        /// column order in the data file and the index order used by the triggering channel fields.
        /// </summary>
        protected System.Collections.ArrayList analogChannels;
        protected System.Collections.ArrayList digitalChannels;
        /// <summary>
        /// Parallel lists filled by AddSamplingRate; endSamples stays empty when only the
        /// one-argument overload is used, which changes how the configuration and data files are
        /// written.
        /// </summary>
        protected System.Collections.ArrayList sampleRates;
        protected System.Collections.ArrayList endSamples;

        /// <summary>
        /// Zero-based indexes into the analog and digital lists naming the triggering channel; -1
        /// means none.
        /// </summary>
        protected int triggeringChannelA;
        protected int triggeringChannelD;

        protected string softwareName;
        protected string softwareVersion;

        public COMTRADEData() : this(null)
        {
        }
        public COMTRADEData(string name)
        {
            fileName = name;

            sampleRates = new System.Collections.ArrayList();
            endSamples = new System.Collections.ArrayList();
            analogChannels = new System.Collections.ArrayList();
            digitalChannels = new System.Collections.ArrayList();

            timeMultiplication = 1.0;
            // -1 marks no triggering channel, which makes GetInfoFile write the manual/external
            // trigger text.
            triggeringChannelA = -1;
            triggeringChannelD = -1;

            softwareName = "Unknown";
            softwareVersion = "Unknown";
        }
        public DataFileType COMTRADEDataFileType
        {
            get
            {
                return dataFileType;
            }
            set
            {
                dataFileType = value;
            }
        }

        public string StationName
        {
            get
            {
                return stationName;
            }
            set
            {
                // Longer names are cut to their first 64 characters; a null value throws because
                // its Length is read.
                if (value.Length <= STATION_NAME_MAX_LENGTH)
                {
                    stationName = value;
                }
                else
                {
                    stationName = value.Substring(0, STATION_NAME_MAX_LENGTH);
                }
            }
        }
        public string DeviceID
        {
            get
            {
                return deviceID;
            }
            set
            {
                if (value.Length <= DEVICE_ID_MAX_LENGTH)
                {
                    deviceID = value;
                }
                else
                {
                    deviceID = value.Substring(0, DEVICE_ID_MAX_LENGTH);
                }
            }
        }

        /// <summary>
        /// Takes the count from the first analog channel only, so at least one analog channel must
        /// exist.
        /// </summary>
        public int SampleCount
        {
            get
            {
                // all should be the same
                return ((AnalogChannel)analogChannels[0]).Samples.Count;
            }
        }

        public int AnalogChannelCount
        {
            get
            {
                return analogChannels.Count;
            }
        }
        public int DigitalChannelCount
        {
            get
            {
                return digitalChannels.Count;
            }
        }

        /// <summary>
        /// Returns how many rates were added, not a rate.
        /// </summary>
        public int SamplingRates
        {
            get
            {
                return sampleRates.Count;
            }
        }
        public TimeStamp DataValueTimeStamp
        {
            get
            {
                return dataValueTimeStamp;
            }
            set
            {
                dataValueTimeStamp = value;
            }
        }

        public TimeStamp TriggerPointTimeStamp
        {
            get
            {
                return triggerPointTimeStamp;
            }
            set
            {
                triggerPointTimeStamp = value;
            }
        }

        public double TimeMultiplication
        {
            get
            {
                return timeMultiplication;
            }
            set
            {
                timeMultiplication = value;
            }
        }

        public double LineFrequency
        {
            get
            {
                return lineFrequency;
            }
            set
            {
                lineFrequency = value;
            }
        }
        public int TriggeringChannelA
        {
            get
            {
                return triggeringChannelA;
            }
            set
            {
                triggeringChannelA = value;
            }
        }
        public int TriggeringChannelD
        {
            get
            {
                return triggeringChannelD;
            }
            set
            {
                triggeringChannelD = value;
            }
        }
        public string SoftwareVersion
        {
            set
            {
                softwareVersion = value;
            }
        }
        public string SoftwareName
        {
            set
            {
                softwareName = value;
            }
        }

        /// <summary>
        /// <para>Returns the full contets og the config file as a PCMFileDescription</para>
        /// </summary>
        /// <returns></returns>
        public PCMFileDescription getConfigFile()
        {
            string txt = null;
            int CHANNEL_COUNT, i;

            PCMFileDescription configFile = new PCMFileDescription(FileType.ConifgFile);

            // First line: station, device and the fixed standard year.
            txt = stationName + "," + deviceID + "," + COMTRADE_STD + "\r\n";
            configFile.Append(txt);

            // channel counts
            CHANNEL_COUNT = analogChannels.Count + digitalChannels.Count;
            // Only the total is capped; the A and D counts are written as they are.
            if (CHANNEL_COUNT > MAX_CHANNEL_COUNT)
            {
                CHANNEL_COUNT = MAX_CHANNEL_COUNT;
            }
            txt = CHANNEL_COUNT.ToString() + "," +
                           analogChannels.Count.ToString() + "A," +
                           digitalChannels.Count.ToString() + "D\r\n";
            configFile.Append(txt);

            // write analog Channels
            if (analogChannels.Count > 0)
            {
                // Each channel's ToString ends in CRLF, so every channel becomes one line.
                for (i = 0; i < analogChannels.Count; i++)
                {
                    txt = analogChannels[i].ToString();
                    configFile.Append(txt);
                }
            }

            // write digital channels
            if (digitalChannels.Count > 0)
            {
                for (i = 0; i < digitalChannels.Count; i++)
                {
                    txt = digitalChannels[i].ToString();
                    configFile.Append(txt);
                }
            }
            // line freq
            txt = lineFrequency.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\r\n";
            configFile.Append(txt);

            // samples rates
            txt = sampleRates.Count.ToString() + "\r\n";
            configFile.Append(txt);

            // With end samples, each rate is paired with the end sample at the same index, so
            // every rate needs one; without them, a single line uses the first rate and the first
            // analog channel's sample count, for example 1000,500 for 500 samples at 1000.
            if (endSamples.Count > 0)
            {
                for (i = 0; i < sampleRates.Count; i++)
                {
                    txt = Convert.ToString(sampleRates[i], CultureInfo.InvariantCulture) + "," + endSamples[i].ToString() + "\r\n";
                    configFile.Append(txt);
                }
            }
            else
            {
                txt = Convert.ToString(sampleRates[0], CultureInfo.InvariantCulture) + "," + ((AnalogChannel)analogChannels[0]).Samples.Count + "\r\n";
                configFile.Append(txt);
            }
            // timestamps
            txt = dataValueTimeStamp.ToString();
            configFile.Append(txt);

            txt = triggerPointTimeStamp.ToString();            
            configFile.Append(txt);
            // datafile type

            switch (dataFileType)
            {
                case DataFileType.ASCIIFile:
                    txt = "ASCII\r\n";
                    configFile.Append(txt);
                    break;
                case DataFileType.BinaryFile:
                    txt = "BINARY\r\n";
                    configFile.Append(txt);
                    break;
                // An unknown type writes no file-type line.
                case DataFileType.Unknown:
                    break;
                default:
                    break;
            }
            // time multiplier
            txt = timeMultiplication.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\r\n";
            configFile.Append(txt);

            return configFile;
        }
        /// <summary>
        /// <para>Returns the full contents of teh data file as a PCM File Description</para>
        /// </summary>
        /// <returns></returns>
        public PCMFileDescription getDataFile()
        {
           BinaryWriter w = null;
            StringBuilder t;
            string TempString;
            int i, j, SI;
            AnalogChannel CurrentChannel;
            PCMFileDescription DataFile = null;
            int BufSize;
            double next_period;
            double DataStep = 0.0; 
            
            MemoryStream mem;
            // The step is the sample period in microseconds, for example 1e6/4000 = 250 at 4000
            // samples per second; when end samples were added it stays 0 and every timestamp
            // column is written as 0.
            if ( endSamples.Count == 0 ) {
                DataStep = (1e6/(double)sampleRates[0]);
            }
            switch (dataFileType)
            {
                case DataFileType.ASCIIFile:
                    // One text row for each sample of the first analog channel.
                    BufSize = ((AnalogChannel)analogChannels[0]).Samples.Count;
                    next_period = 0;
                    DataFile = new PCMFileDescription(FileType.ConifgFile,BufSize);
                    for (i = 0; i < BufSize; i++)
                    {
                        t = new StringBuilder(256);
                        // Sample numbers start at 1 and are right-aligned to width 10.
                        SI = i + 1;

                        TempString = String.Format("{0,10:G}", SI);
                        t.Append(TempString);
                        t.Append(',');

                        // The timestamp rounds the running time to the nearest integer; with a
                        // 333.33 step the third row gets 667 from 666.67 rather than 666.
                        TempString = String.Format("{0,10:G}", (int)(next_period+0.5));
                        t.Append(TempString);

                        next_period += DataStep;

                        for (j = 0; j < analogChannels.Count; j++)
                        {
                            t.Append(',');
                            CurrentChannel = (AnalogChannel)analogChannels[j];
                            // Analog values follow the number and timestamp, right-aligned to
                            // width 6, in the list order of the channels.
                            TempString = String.Format("{0,6:G}", CurrentChannel.Samples[i]);
                            t.Append(TempString);
                        }

                        for (j = 0; j < digitalChannels.Count; j++)
                        {
                            t.Append(',');
                            // Digital values follow the analog ones without padding, one column
                            // per channel.
                            t.Append(((DigitalChannel)digitalChannels[j]).Samples[i]);
                        }
                        t.Append("\r\n");
                        TempString = t.ToString();
                        DataFile.Append(TempString);
                    }
                    break;
                case DataFileType.BinaryFile:
                    DataFile = new PCMFileDescription(FileType.IndexFile);
                    // Each record is a 4-byte number, a 4-byte timestamp, 2 bytes per analog
                    // channel and 2 bytes per started group of 16 digital channels; for example, 3
                    // analog and 20 digital channels give 4+4+6+4 = 18 bytes, times the sample
                    // count.
                    BufSize = ((AnalogChannel)analogChannels[0]).Samples.Count * (analogChannels.Count * 2 + 8 + ((digitalChannels.Count + 15) / 16) * 2);
                    next_period = 0;
                    byte[] bytes = new byte[BufSize];

                    // The stream wraps the fixed-size array, so the writer fills bytes in place
                    // and that array is later handed to the file description; a fixed-size
                    // MemoryStream cannot grow past BufSize.
                    mem = new MemoryStream(bytes, 0, bytes.Length);
                    w = new BinaryWriter(mem);
                    for (i = 0; i < ((AnalogChannel)analogChannels[0]).Samples.Count; i++)
                    {
                        // BinaryWriter writes little-endian, so each record starts with the
                        // 1-based sample number and the rounded timestamp as 32-bit integers.
                        w.Write(i + 1);

                        w.Write((int)(next_period + 0.5));

                        next_period += DataStep;

                        for (j = 0; j < analogChannels.Count; j++)
                        {
                            CurrentChannel = (AnalogChannel)analogChannels[j];
                            // Convert.ToInt16 turns the boxed stored short back into a 2-byte
                            // value per channel.
                            w.Write(System.Convert.ToInt16(CurrentChannel.Samples[i]));
                        }

                        // Packs up to 16 digital channels into each 16-bit word, with channel j+n
                        // at bit n; with 20 channels the second word carries channels 16 to 19 in
                        // bits 0 to 3 and zeros above.
                        for (j = 0; j < digitalChannels.Count; j += 16)
                        {
                            ushort word = 0;
                            for (int k = j; k < j + 16 && k < digitalChannels.Count; k++)
                            {
                                // Any nonzero sample sets the bit.
                                if (System.Convert.ToInt32(((DigitalChannel)digitalChannels[k]).Samples[i]) != 0)
                                {
                                    word |= (ushort)(1 << (k - j));
                                }
                            }
                            w.Write(word);
                        }

                    }
                    DataFile.Bytes = bytes;
                    break;
                case DataFileType.Unknown:
                    break;
                default:
                    break;
            }

            return DataFile;
        }


        /// <summary>
        /// <para>Returns the .IFO file.</para>
        /// </summary>
        /// <returns></returns>
        public PCMFileDescription GetInfoFile()
        {
            // Text used when no triggering channel was set.
            String callingTrigger = "Unknown,,Manual/External,";

            PCMFileDescription IFOFile = new PCMFileDescription(FileType.ConifgFile, 3);
            IFOFile.Append("[Public Record_Information]\r\n");
            IFOFile.Append("Source=" + softwareName + "," + softwareVersion + "\r\n");
            // The analog index is checked first, so it wins when both are set; both are zero-based
            // list indexes, unlike the 1-based numbers taken by the sample adders.
            if (triggeringChannelA > -1 || triggeringChannelD > -1)
            {
                string channelID;
                if (triggeringChannelA > -1)
                {
                    channelID = ((AnalogChannel)analogChannels[triggeringChannelA]).ChannelID;
                }
                else 
                {
                    channelID = ((DigitalChannel)digitalChannels[triggeringChannelD]).ChannelID; 
                }
                // Neither branch appends a line ending after the record information.
                IFOFile.Append("Record_Information=Unknown,," + channelID + "," );

            }
            else
            {
                IFOFile.Append("Record_Information=" + callingTrigger);
            }
            return IFOFile;
        }

        public void AddChannel(ChannelDescription ch)
        {
            // Objects that are neither AnalogChannel nor DigitalChannel, and any channel beyond
            // the limit, are dropped without notice.
            if (ch is AnalogChannel)
            {
                if (analogChannels.Count < MAX_ANALOG_CHANNEL_COUNT)
                {
                    analogChannels.Add(ch);
                }
            }
            else if (ch is DigitalChannel)
            {
                if (digitalChannels.Count < MAX_DIGITAL_CHANNEL_COUNT)
                {
                    digitalChannels.Add(ch);
                }
            }
        }

        /// <summary>
        /// Keeps the two lists the same length so getConfigFile can pair them by index.
        /// </summary>
        public void AddSamplingRate(double sampleRate, int endSample)
        {
            sampleRates.Add(sampleRate);
            endSamples.Add(endSample);
        }

        /// <summary>
        /// Adds no end sample; used alone, this overload leaves endSamples empty and selects the
        /// single-rate path in both file writers.
        /// </summary>
        public void AddSamplingRate(double sampleRate)
        {
            sampleRates.Add(sampleRate);
        }

        public void AddAnalogSample(int channel, short sample)
        {
            // The channel number is 1-based, so 1 selects the first list entry; numbers above the
            // count are ignored.
            if (channel <= analogChannels.Count)
            {
                ((AnalogChannel)analogChannels[channel-1]).AddSample(sample);
            }
        }

        public void AddDigitalSample(int channel, short sample)
        {
            // Same 1-based rule as for analog samples.
            if (channel <= digitalChannels.Count)
            {
                ((DigitalChannel)digitalChannels[channel-1]).AddSample(sample);
            }
        }
    }
}
