/*
 * Maps guids to temporary replacement guids using the guidPairs property of the IED overview
 * object at or above the given object; PSTCacheManager uses it to get a replacement function ID.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public class TempGuidStorageManager
    {
        IPCMNavigatorStructureObject iedNso;

        Dictionary<string, string> tempGuids;

        public TempGuidStorageManager(IPCMNavigatorStructureObject nso)
        {
            if (nso.Dso.DataStructureObjectType != DataStructureObjectType.Protection_Terminal_Overview)
            {
                iedNso = ConPackUtilities.GetParentNso(nso, DataStructureObjectType.Protection_Terminal_Overview);
            }
            else
            {
                iedNso = nso;
            }

            CreateTempGuidsMappings();
        }

        private void CreateTempGuidsMappings()
        {
            tempGuids = new Dictionary<string, string>();

            if (iedNso.Dso.HasProperty("guidPairs"))
            {
                string guidPairsString = (string)iedNso.Dso.GetPropertyValue("guidPairs");
                if (!string.IsNullOrEmpty(guidPairsString))
                {
                    // Pairs are separated by colons, and each pair is written
                    // replacement,original: "A,B:C,D" maps B to A and D to C. A pair with no
                    // comma, or an original that appears twice, makes construction throw.
                    string[] guidParts = guidPairsString.Split(':');
                    string[] guidPart;
                    foreach (string item in guidParts)
                    {
                        guidPart = item.Split(',');
                        tempGuids.Add(guidPart[1], guidPart[0]);
                    }
                }
            }
        }

        public string GetTempGuid(string guid)
        {
            // An unmapped guid gives an empty string, not null, and lookups are exact and
            // case-sensitive.
            string TempGuid = string.Empty;

            if (tempGuids.ContainsKey(guid))
            {
                TempGuid = tempGuids[guid];
            }

            return TempGuid;
        }
    }
}
