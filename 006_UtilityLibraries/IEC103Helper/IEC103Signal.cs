namespace DRAVEVIO.PCM.COUGAR.ModbusUtilities.IEC103Helper
{
    /// <summary>
    /// IEC103 Signal
    /// </summary>
    public class IEC103Signal
    {
        /// <summary>
        /// Name of the IEC103 Signal
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        ///  Object Type of the IEC103 Signal
        /// </summary>
        public int ObjectType { get; private set; }

        /// <summary>
        /// Information Number of the IEC103 Signal
        /// </summary>
        public int InformationNumber { get; private set; }

        /// <summary>
        /// Value of the IEC103 Signal
        /// </summary>
        public object Value { get; set; }


        /// <summary>
        /// Name, object type and information number are fixed here. Only Value changes later, and
        /// it stays null until assigned.
        /// </summary>
        public IEC103Signal(string name, int objectType, int informationNumber)
        {
            Name = name;
            ObjectType = objectType;
            InformationNumber = informationNumber;
        }
    }
}
