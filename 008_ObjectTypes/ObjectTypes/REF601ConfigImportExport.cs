/*
 * Sets each signal's object type to the entry in a given list whose name matches the type name
 * carried by the signal's base signal. This happens only when the CMT object set has at least one
 * master object.
 */
using System;
using System.Collections.Generic;


using DRAVEVIO.PCM.PCMInterfaces;
using System.Collections;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes
{
    class REF601ConfigImportExport
    {
        private static IPCMObjectType GetObjectType(ICMTSignalObject signal, IPCMObjectType[] objectTypes)
        {
            string objTypeName = signal.BaseSignal.PcmObjectTypeForThis;
            foreach (IPCMObjectType ot in objectTypes)
            {
                // The match is exact and case-sensitive, and the first matching entry in the array
                // wins if names repeat.
                if (ot.Name.Equals(objTypeName))
                {
                    return ot;
                }
            }
            // With no match the result is null, and FillObjectTypes stores that null on the
            // signal.
            return null;
        }

        private static void FillObjectTypes(ref DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces.CMTObjects cmtObjects, IPCMObjectType[] objectTypes)
        {
            using (IEnumerator<ICMTMasterObject> masterEnum = cmtObjects.CMTMasterObjectCollection.GetEnumerator())
            {
                // If the master collection is empty, nothing runs and every signal keeps the
                // object type it already had.
                if (masterEnum.MoveNext())
                {
                    CMTMasterObject master = (CMTMasterObject)masterEnum.Current;
                    foreach (CMTSignalObject signal in cmtObjects.CMTSignalObjectCollection)
                    {
                        IPCMObjectType ipot = GetObjectType(signal, objectTypes);
                        signal.CMTObjectType = ipot;
                    }
                }
            }
        }

    }
}
