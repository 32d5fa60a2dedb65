/*
 * Holds one fault record, identified by its number and carrying either a start address or a raw
 * response byte array, along with the byte offsets at which readings and timestamps sit within
 * that response.
 */
namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public class Fault
    {
        private byte[] response;
        private string faultNumber = string.Empty;
        private string startAddress = string.Empty;

        /// <summary>
        /// Sets only the address, so Response stays null.
        /// </summary>
        public Fault(string t_Fault_Number, string t_Start_Address)
        {
            faultNumber = t_Fault_Number;
            startAddress = t_Start_Address;
        }

        /// <summary>
        /// Sets only the response, so StartAddress stays empty.
        /// </summary>
        public Fault(string t_Fault_Number, byte[] t_Response)
        {
            faultNumber = t_Fault_Number;
            response = t_Response;
        }

        public string FaultNumber
        {
            get { return faultNumber; }
        }

        public string StartAddress
        {
            get { return startAddress; }
        }

        public byte[] Response
        {
            get { return response; }
        }

        /// <summary>
        /// These are offsets into Response. The current entries for each sampling point step by
        /// two, while the day, month, year, hour, minute and second fields step by one, and the MS2
        /// byte comes before MS1.
        /// </summary>
        public enum FaultBytePosition
        {
            AtStartMinus100I1 = 3,
            AtStartMinus100I2=5,
            AtStartMinus100I3=7,
            AtStartMinus100I0=9,
            AtStartI1=11,
            AtStartI2=13,
            AtStartI3=15,
            AtStartI0=17,
            StartDD = 19,
            StartMonth = 20,
            StartYY=21,
            StartHH=22,
            StartMM=23,
            StartSS=24,
            StartMS2 = 25,
            StartMS1=26,
            AtTripI1=27,
            AtTripI2=29,
            AtTripI3=31,
            AtTripI0=33,
            TripDD=35,
            TripMonth=36,
            TripYY=37,
            TripHH=38,
            TripMM=39,
            TripSS=40,
            TripMS2=41,
            TripMS1=42,
            AtTripPlus80I1=43,
            AtTripPlus80I2=45,
            AtTripPlus80I3=47,
            AtTripPlus80I0=49,
            AtTripPlus200I1=51,
            AtTripPlus200I2=53,
            AtTripPlus200I3=55,
            AtTripPlus200I0=57
        }
    }
}
