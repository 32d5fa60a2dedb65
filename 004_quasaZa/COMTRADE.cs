/*
 * Reads the header part of a COMTRADE configuration file into a HeaderFile object. The fields read
 * are the station and recorder names, the revision field, the channel counts, the line frequency,
 * the first sampling rate with its sample count, and the recording-start and trigger timestamps.
 * ParseASCIIFile walks the file line by line in a fixed order and skips the channel definition
 * lines by count. It returns true or false and logs a message when a step fails. Numeric fields
 * hold -1 until a parse fills them.
 */
namespace DRAVEVIO.PCM.COUGAR.DRDispatcher

{
    #region Using Directives



    using System;


    using System.Net.Sockets;



    using DRAVEVIO.PCM.Utility.Exceptions;


    using Ctrl = DRAVEVIO.PCM.COUGAR.ConPackUtilities;

    using System.IO.Ports;

    using System.IO;


    using System.Globalization;


    #endregion



    internal class HeaderFile

    {

        /// <summary>
        /// Counts, frequency and rate start at -1, so an unparsed header can be told from a parsed
        /// one; sampleCount alone starts at 1.
        /// </summary>
        private int analogChannelsCount = -1;
        private int digitalChannelsCount = -1;
        private int lineFrequency = -1;
        private string substationName = "";
        private string recorderId = "";
        private string comtradeSTD = "";
        private decimal samplingRate = -1;
        private int sampleCount = 1;

        /// <summary>
        /// Both timestamps stay at default(DateTime) until ParseASCIIFile gets past their lines.
        /// </summary>
        private DateTime recordingStartTimeStamp;
        public DateTime RecordingStartTimeStamp
        {
            get { return recordingStartTimeStamp; }
            set { recordingStartTimeStamp = value; }
        }
        private DateTime triggeringTimeStamp;
        public DateTime TriggeringTimeStamp
        {
            get { return triggeringTimeStamp; }
            set { triggeringTimeStamp = value; }
        }

        public int AnalogChannelsCount
        {
            get { return analogChannelsCount; }
            set { analogChannelsCount = value; }
        }
        public int DigitalChannelsCount
        {
            get { return digitalChannelsCount; }
            set { digitalChannelsCount = value; }
        }
        public int LineFrequency
        {
            get { return lineFrequency; }
            set { lineFrequency = value; }
        }
        public string SubstationName
        {
            get { return substationName; }
            set { substationName = value; }
        }
        public string RecorderID
        {
            get { return recorderId; }
            set { recorderId = value; }
        }
        public string ComtradeSTD
        {
            get { return comtradeSTD; }
            set { comtradeSTD = value; }
        }

        #region COMTRADE file headings
        //COMTRADE fields
        public decimal SamplingRate
        {
            get { return samplingRate; }
            set { samplingRate = value; }
        }

        public int SampleCount
        {
            get { return sampleCount; }
            set { sampleCount = value; }
        }
        #endregion

        public HeaderFile()
        {

        }

        /// <summary>
        /// Uses the invariant culture and a fixed year-month-day, 24-hour, three-fraction-digit
        /// pattern, so the output does not depend on the machine's locale; the instance state is
        /// not read.
        /// </summary>
        public string GetTimestampWithMilliseconds(DateTime timeStamp)
        {
            string strTimeStamp = "";
            strTimeStamp = timeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            return strTimeStamp;
        }

        /// <summary>
        /// Returns false when any step throws, and properties set before the failure keep their new
        /// values. The reader is opened before the try block, so a missing or unreadable path
        /// throws to the caller instead of returning false.
        /// </summary>
        public bool ParseASCIIFile(string filePath)
        {
            StreamReader Mystream = new StreamReader(filePath);
            string line;
            string[] substrings;
            char[] tempSeparatorChar = new char[] { ',' };
            try
            {
                #region Prepare Header File

                //Get header information
                //header line 1
                line = Mystream.ReadLine();
                substrings = line.Split(tempSeparatorChar);
                SubstationName = substrings[0];
                RecorderID = substrings[1];
                ComtradeSTD = substrings[2];

                //header line 2
                line = Mystream.ReadLine();
                substrings = line.Split(tempSeparatorChar);
                AnalogChannelsCount = Convert.ToInt32(substrings[1].Substring(0, substrings[1].Length - 1));
                DigitalChannelsCount = Convert.ToInt32(substrings[2].Substring(0, substrings[2].Length - 1));

                //skip channel information
                int totalChannels = 0;
                // Only positive counts are added, so the -1 sentinels cannot reduce the skip; with
                // 8 analog and 4 digital channels, 12 lines are skipped.
                if (AnalogChannelsCount > 0)
                    totalChannels += AnalogChannelsCount;
                if (DigitalChannelsCount > 0)
                    totalChannels += DigitalChannelsCount;
                for (int i = 0; i < totalChannels; i++)
                {
                    line = Mystream.ReadLine();
                }

                //get line frequency line
                line = Mystream.ReadLine();
                // The line after the channel definitions must be a bare integer, or this throws.
                LineFrequency = Convert.ToInt32(line);

                //get sampling rate line
                line = Mystream.ReadLine(); //number of sampling rates
                //get sampling rate line
                line = Mystream.ReadLine();
                tempSeparatorChar = new char[] { ',' };
                // Only the first rate line is read, after the count-of-rates line is skipped. The
                // invariant culture fixes the dot as the decimal separator, so "1200.5,3000" gives
                // 1200.5 and 3000.
                SamplingRate = Convert.ToDecimal(line.Split(tempSeparatorChar)[0], CultureInfo.InvariantCulture);
                SampleCount = Convert.ToInt32(line.Split(tempSeparatorChar)[1]);

                //get rec & trigger timestamp
                tempSeparatorChar = new char[] { '/' };
                // Lines are skipped until one contains a slash, and that line is taken as the
                // recording start. At end of file ReadLine returns null, Split throws, and the
                // method returns false.
                do
                {
                    line = Mystream.ReadLine();
                    substrings = line.Split(tempSeparatorChar);
                } while (substrings.Length <= 1);
                int year = 0;
                int month = 0;
                int day = 0;
                int hour = 0;
                int min = 0;
                int sec = 0;
                int microSec = 0;
                // The line is split as day/month/year,hour:minute:second.fraction, and each split
                // works on a piece of the previous one.
                day = Convert.ToInt32(substrings[0]);
                month = Convert.ToInt32(substrings[1]);
                tempSeparatorChar = new char[] { ',' };
                substrings = substrings[2].Split(tempSeparatorChar);
                year = Convert.ToInt32(substrings[0]);
                tempSeparatorChar = new char[] { ':' };
                substrings = substrings[1].Split(tempSeparatorChar);
                hour = Convert.ToInt32(substrings[0]);
                min = Convert.ToInt32(substrings[1]);
                tempSeparatorChar = new char[] { '.' };
                substrings = substrings[2].Split(tempSeparatorChar);
                sec = Convert.ToInt32(substrings[0]);
                microSec = Convert.ToInt32(substrings[1]);
                // Only the first three fraction digits are kept as milliseconds, so ".123456"
                // becomes 123 ms.
                if (substrings[1].Length > 3)
                    microSec = Convert.ToInt32(substrings[1].Substring(0, 3));
                // The DateTime constructor throws for out-of-range parts such as month 13, and the
                // catch below handles this.
                recordingStartTimeStamp = new DateTime(year, month, day, hour, min, sec, microSec);

                //get triggering timestamp
                line = Mystream.ReadLine();
                // The trigger timestamp must be on the very next line; no lines are skipped before
                // it.
                year = 0;
                month = 0;
                day = 0;
                hour = 0;
                min = 0;
                sec = 0;
                microSec = 0;
                tempSeparatorChar = new char[] { '/' };
                substrings = line.Split(tempSeparatorChar);
                day = Convert.ToInt32(substrings[0]);
                month = Convert.ToInt32(substrings[1]);
                tempSeparatorChar = new char[] { ',' };
                substrings = substrings[2].Split(tempSeparatorChar);
                year = Convert.ToInt32(substrings[0]);
                tempSeparatorChar = new char[] { ':' };
                substrings = substrings[1].Split(tempSeparatorChar);
                hour = Convert.ToInt32(substrings[0]);
                min = Convert.ToInt32(substrings[1]);
                tempSeparatorChar = new char[] { '.' };
                substrings = substrings[2].Split(tempSeparatorChar);
                sec = Convert.ToInt32(substrings[0]);
                microSec = Convert.ToInt32(substrings[1]);
                if (substrings[1].Length > 3)
                    microSec = Convert.ToInt32(substrings[1].Substring(0, 3));
                TriggeringTimeStamp = new DateTime(year, month, day, hour, min, sec, microSec);

                Mystream.Close();
                #endregion
            }
            catch (Exception e)
            {
                // The failure is reported by building a PCMToolMessage with the exception text and
                // the Error category; the exception is not rethrown.
                PCMToolMessage message = new PCMToolMessage("Header file parsing failed. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                Mystream.Close();
                return false;
            }
            return true;
        }

    }

}
