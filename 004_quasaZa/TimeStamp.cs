/*
 * Holds a mutable date and time with decimal seconds and rejects out-of-range parts. It can move
 * itself back by a number of seconds, copy itself, and print itself as a
 * day/month/year,hh:mm:ss.ffffff line, the same layout HeaderFile parses.
 */
namespace DRAVEVIO.PCM.COUGAR.DRDispatcher
{
    using System;
    using System.Globalization;

    public class TimeStamp
    {
        protected int day;
        protected int month;
        protected int year;
        protected int hour;
        protected int minutes;
        protected decimal seconds;

        public TimeStamp()
        {
            day = 1;
            month = 1;
            year = 1900;
            hour = 0;
            minutes = 0;
            seconds = 0.0m;
        }

        /// <summary>
        /// Setters keep the old value when given an out-of-range one, with no error. Day accepts up
        /// to 31 for any month, so day 31 in month 2 is stored, and subtract later throws from the
        /// DateTime constructor.
        /// </summary>
        public int Day
        {
            set
            {
                if ((value > 0) && (value <= 31))
                {
                    day = value;
                }
            }
            get
            {
                return day;
            }
        }
    

        public int Month
        {
            set
            {
                if ((value > 0) && (value <= 12))
                {
                    month = value;
                }
            }
            get
            {
                return month;
            }
        }


        public int Year
        {
            set
            {
                if ((value >= 1900) && (value <= 9999))
                {
                    year = value;
                }
            }
            get
            {
                return year;
            }
        }
        

        public int Hour
        {
            set
            {
                if ((value >= 0) && (value <= 23))
                {
                    hour = value;
                }
            }
            get
            {
                return hour;
            }
        }

        public int Minutes
        {
            set
            {
                if ((value >= 0) && (value <= 59))
                {
                    minutes = value;
                }
            }
            get
            {
                return minutes;
            }
        }


        public decimal Seconds
        {
            set
            {
                if ((value >= 0) && (value <= 59.999999m))
                {
                    seconds = value;
                }
            }
            get
            {
                return seconds;
            }
        }

        /// <summary>
        /// Works in 100 ns ticks: the whole minute becomes a DateTime, the seconds are added and s
        /// is subtracted as ticks, and the fraction comes from the ticks left after whole seconds.
        /// Example: seconds 1.5 and s = 2 give the minute start minus 0.5 s, which is second 59.5
        /// of the previous minute. A negative s moves the time forward.
        /// </summary>
        public void subtract(decimal s)
        {
		    DateTime dt1 = new DateTime(Year, Month, Day, Hour, Minutes, 0);
		    DateTime dt2;
		    long ticks = dt1.Ticks;
		    ticks += (long) (seconds * 10000000);
            ticks -= (long)(s * 10000000);
		    long remainder = ticks % 10000000;
		    dt2 = new DateTime(ticks);
		    seconds = (decimal)dt2.Second + ((decimal)remainder/10000000);
		    minutes = dt2.Minute;
		    hour = dt2.Hour;
		    day = dt2.Day;
		    month = dt2.Month;
		    year = dt2.Year;
	    }

        /// <summary>
        /// Copies through the setters; the source values are already in range, so none of them is
        /// dropped.
        /// </summary>
        public TimeStamp Clone()
        {
            TimeStamp TSclone = new TimeStamp();
            TSclone.Day = this.Day;
            TSclone.Month = this.Month;
            TSclone.Year = this.Year;
            TSclone.Hour = this.Hour;
            TSclone.Minutes = this.Minutes;
            TSclone.Seconds = this.Seconds;
            return TSclone;
        }

        public override string ToString()
        {

            // Year is not zero-padded. Seconds use a six-place fraction with a dot on any locale,
            // so 5.25 prints as 05.250000, and the line ends with CRLF.
            string myString = day.ToString("00") + "/" + month.ToString("00") + "/" + year + "," + hour.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00.000000", CultureInfo.InvariantCulture.NumberFormat) + "\r\n";
            return myString;

        }
    }
}
