/*
 * Small serializable value pairing a one-byte order id and a one-byte instance number with a
 * 32-bit hash code. Only the constructor sets the fields, and get-only properties expose them.
 * Sequential layout keeps the declared field order.
 */
using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.PCM.COUGAR.Utilities
{
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct LMIInstance
    {
        private byte _orderId;
        private byte _instanceNum;
        private uint _hashcode;

        public LMIInstance(byte instNumber, byte orderId, uint hashCode) {

            _instanceNum = instNumber;
            _orderId = orderId;
            _hashcode = hashCode;
        }

        #region Parameters

        public byte OrderId
        {
            get { return _orderId; }

        }


        public byte InstanceNum
        {
            get { return _instanceNum; }

        }


        public uint HashCode
        {
            get { return _hashcode; }

        }

        #endregion
    }
}
