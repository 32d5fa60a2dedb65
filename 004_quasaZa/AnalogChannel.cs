/*
 * Holds the settings of one analog recording channel on top of the shared number, identifier and
 * sample list from ChannelDescription, and renders them as one comma-separated configuration line.
 * The scaling factors, offset and skew are only stored and printed. AddSample extends the base
 * sample list and widens the minimum and maximum range, unless those limits were set through their
 * properties.
 */
using System.Globalization;
namespace DRAVEVIO.PCM.COUGAR.DRDispatcher
{
    /// <summary>
    /// Protocol independent description of an analog channel.
    /// </summary>
    public class AnalogChannel : ChannelDescription
    {
        protected string unit;
        protected double channelMultiplier;	//channel multiplier
        protected double channelOffset;		//channel offset
        protected double timeSkew;			// time skew
        protected int minValue;				// min value
        protected int maxValue;				//Max value
        protected double primaryFactor;
        protected double secondaryFactor;
        protected char scalingIdentifier; //P or S
        /// <summary>
        /// Once a limit is assigned through MinValue or MaxValue, its flag stops AddSample from
        /// changing that limit.
        /// </summary>
        protected bool minValueSet;
        protected bool maxValueSet;
        public AnalogChannel() 
        {
            unit = "";
            channelMultiplier = 1.0;
            channelOffset = 0.0;
            timeSkew = 0.0;
            minValue = 0;
            maxValue = 0;
            primaryFactor = 1.0;
            secondaryFactor = 1.0;
            // Default scaling identifier; the setter below replaces it only with p, P, s or S.
            scalingIdentifier = 'P';
            minValueSet = false;
            maxValueSet = false;
        }
        public string Unit
        {
            get
            {
                return unit;
            }
            set
            {
                unit = value;
            }
        }
        public double ChannelMultiplier
        {
            get
            {
                return channelMultiplier;
            }
            set
            {
                channelMultiplier = value;
            }
        }
        public double ChannelOffset
        {
            get
            {
                return channelOffset;
            }
            set
            {
                channelOffset = value;
            }
        }

        public double TimeSkew
        {
            get
            {
                return timeSkew;
            }
            set
            {
                timeSkew = value;
            }
        }

        public int MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
                minValueSet = true;
            }
        }

        public int MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
                maxValueSet = true;
            }
        }

        public double PrimaryFactor
        {
            get
            {
                return primaryFactor;
            }
            set
            {
                primaryFactor = value;
            }
        }

        public double SecondaryFactor
        {
            get
            {
                return secondaryFactor;
            }
            set
            {
                secondaryFactor = value;
            }
        }

        public char ScalingIdentifier
        {
            get
            {
                return scalingIdentifier;
            }
            set
            {
                // Any other character is ignored and the previous identifier stays, so the field
                // always holds one of these four letters, in the case given.
                if((value == 'p') || (value == 'P') || (value == 's') || (value =='S'))
                {
                    scalingIdentifier = value;
                }
            }
        }

        public override void AddSample(short sample)
        {
            // The base is called first, so the sample is stored even when it falls outside
            // explicitly set limits.
            base.AddSample(sample);
            // Both limits start at 0, so tracking only widens the range around zero: samples 5
            // then 7 leave the minimum at 0 and raise the maximum to 7, while -3 would lower the
            // minimum to -3.
            if (!minValueSet && (sample < minValue))
            {
                minValue = sample;
            }
            if (!maxValueSet && (sample > maxValue))
            {
                maxValue = sample;
            }
        }
        public override string ToString()
        {
            // Appends unit, multiplier, offset, skew, limits, factors and identifier to the base
            // fields and ends the line with CRLF; doubles use the invariant culture so the decimal
            // separator is a period under any system locale.
            string outputStr = base.ToString() + "," +
                                unit + "," +
                                channelMultiplier.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," +
                                channelOffset.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," +
                                timeSkew.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," +
                                minValue.ToString() + "," +
                                maxValue.ToString() + "," +
                                primaryFactor.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," +
                                secondaryFactor.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," +
                                scalingIdentifier + "\r\n";
            return outputStr;
        }
    }

}
