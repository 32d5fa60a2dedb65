/*
 * Holds an ordered list of enum elements and looks them up by position index, text value or object
 * id. AddElement appends elements, and each lookup scans the list from the start, so the earliest
 * matching element answers. A missing text makes GetIndex(string) return -1. Every other lookup
 * throws an Exception when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    public class TypeEnum : ITypeEnumList
    {
        #region ITypeEnumList Members

        /// <summary>
        /// ToArray copies the list, so adding to or replacing items in the returned array leaves
        /// _elements untouched.
        /// </summary>
        public EnumElement[] Enums
        {
            get { return _elements.ToArray(); }
        }

        /// <summary>
        /// The comparison is case-sensitive under the invariant culture, so "On" does not match
        /// "on"; no match returns -1 rather than throwing.
        /// </summary>
        public int GetIndex(string name)
        {
            foreach (EnumElement en in _elements)
            {
                if (String.Compare(en.Value, name, StringComparison.InvariantCulture) == 0)
                {
                    return en.Index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Unlike the string overload, an unknown id throws an Exception instead of returning -1.
        /// </summary>
        public int GetIndex(Guid objectId)
        {
            foreach (EnumElement en in _elements)
            {
                if (en.Id == objectId)
                {
                    return en.Index;
                }
            }
            throw new Exception("Getting Object Index failed in CDS typedata.");
        }

        public Guid GetObjectId(int enumIndex)
        {
            foreach (EnumElement en in _elements)
            {
                if (en.Index == enumIndex)
                {
                    return en.Id;
                }
            }
            throw new Exception("Getting Object Guid failed in CDS typedata.");
        }

        public string GetTextValue(int enumIndex)
        {
            foreach (EnumElement en in _elements)
            {
                if (en.Index == enumIndex)
                {
                    return en.Value;
                }
            }
            throw new Exception("Getting Object Text value failed in CDS typedata.");
        }

        public string GetTextValue(Guid objectId)
        {
            foreach (EnumElement en in _elements)
            {
                if (en.Id == objectId)
                {
                    return en.Value;
                }
            }
            throw new Exception("Getting Object Text value failed in CDS typedata.");
        }

        #endregion

        /// <summary>
        /// No duplicate check is done; if two elements share an index, value or id, lookups return
        /// the one added first.
        /// </summary>
        public void AddElement(EnumElement ele)
        {
            _elements.Add(ele);
        }
        /// <summary>
        /// Starts empty, so before any AddElement the string lookup returns -1 and all other
        /// lookups throw.
        /// </summary>
        private List<EnumElement> _elements = new List<EnumElement>();
    }
}
