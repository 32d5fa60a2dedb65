/*
 * Plain data holders with auto-properties and no logic: a numbered record with start and trip
 * timestamps, Current values in doubles keyed by string, and a list of Sample values in shorts,
 * plus a separate class of four integer fields. Nothing here fills or checks them.
 */
using System.Collections.Generic;

namespace DRAVEVIO.PCM.COUGAR.DRDispatcher
{
    /// <summary>
    /// This class hold all faults information of COUGAR
    /// </summary>
    public class FaultRecord
    {
        public int Number { get; set; }
        public TimeStamp StartDateTime { get; set; }
        public TimeStamp TripDateTime { get; set; }
        /// <summary>
        /// The collections start null, so callers must assign them.
        /// </summary>
        public Dictionary<string, Current> CurrentValues { get; set; }
        public List<Sample> SampleValues { get; set; }
    }

    public class Current
    {
        public double I1Value { get; set; }
        public double I2Value { get; set; }
        public double I3Value { get; set; }
        public double I0Value { get; set; }
    }

    public class DateTimeAddress
    {
        public int DateMonthValue { get; set; }
        public int YearHourValue { get; set; }
        public int MinuteSecValue { get; set; }
        public int MsecValue { get; set; }
    }

    public class Sample
    {
        public short I1Value { get; set; }
        public short I2Value { get; set; }
        public short I3Value { get; set; }
        public short I0Value { get; set; }
    }
}
