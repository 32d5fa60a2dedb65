using System;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    /// <summary>
    /// This class maintains the list of the Events.
    /// </summary>
    public class EventList
    {
        #region member variable
        /// <summary>
        /// holds the number of the event
        /// </summary>
        private string _Event_Number;
        /// <summary>
        /// holds the starting address of the events
        /// </summary>
        private string _Start_Address;
        /// <summary>
        /// holds the type of the event
        /// </summary>
        private string _Event_Type;
        /// <summary>
        /// holds the date of the event
        /// </summary>
        private string _Event_Date;
        /// <summary>
        /// holds the time of the event
        /// </summary>
        private string _Event_Time;
        /// <summary>
        /// Holds the response of the reading of the starting address
        /// </summary>
        private byte[] _Response;
        #endregion
        #region member function
        /// <summary>
        /// Constructor of EventList class 
        /// </summary>
        public EventList(string t_Event_Number, string t_Star_Address)
        {
            // Only the number and start address are set here; the response stays null until an
            // instance is built with the other constructor.
            _Event_Number = t_Event_Number;
            _Start_Address = t_Star_Address;
        }
        /// <summary>
        /// This function returns the Event Number
        /// </summary>
        public string Event_Number
        {
            get
            {
                return _Event_Number;
            }
        }
        /// <summary>
        /// Constructor of EventList class 
        /// </summary>
        public EventList(string t_Event_Number, byte[] t_Response)
        {
            // This overload leaves the start address null, so Start_Address returns null for
            // instances made this way.
            _Event_Number = t_Event_Number;
            _Response = t_Response;
        }
        /// <summary>
        /// This function returns the Starting address of the event 
        /// </summary>
        public string Start_Address
        {
            get
            {
                return _Start_Address;
            }
        }
        /// <summary>
        /// This function returns the Type of the event 
        /// </summary>
        public string Event_Type
        {
            get
            {
                return _Event_Type;
            }
        }
        /// <summary>
        /// This function returns the Date of the event
        /// </summary>
        public string Event_Date
        {
            get
            {
                return _Event_Date;
            }
        }
        /// <summary>
        /// This function returns the Time of the event
        /// </summary>
        public string Event_Time
        {
            get
            {
                return _Event_Time;
            }
        }
        /// <summary>
        /// This function returns the Response of the event
        /// </summary>
        public byte[] Response
        {
            get
            {
                // Returns the same array passed to the constructor, not a copy, so changes made
                // through either reference show up in both.
                return _Response;
            }
        }
        #endregion
        #region Enumerations
        /// <summary>
        /// Enumeration containing the event position numbers.
        /// </summary>
        public enum EventPos
        {
            /// <summary>
            /// Members after eventType number on from 3, so subType is 4 and SS is 10. MS1 and MS2
            /// are set by hand with MS2 (11) before MS1 (12); inserting or reordering members
            /// shifts the implicit values.
            /// </summary>
            eventType=3,
            subType,
            DD,
            Month,
            YY,
            HH,
            MM,
            SS,
            MS1=12,
            MS2=11,
        }
        #endregion
    }
}
