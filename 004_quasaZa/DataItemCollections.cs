/*
 * Holds IRecordingInformation items in a typed list and merges them into one DataTable: the first
 * item defines the columns, and every item then writes or updates its own row. The table is built
 * on the first GetDataTable call and kept for later calls.
 */
namespace DRAVEVIO.PCM.COUGAR.DRDispatcher
{
    using System;
    using System.Data;

    public class RecordingInformationCollection : System.Collections.CollectionBase
    {
        DataTable dataTable;

        public RecordingInformationCollection()
        {
            dataTable = null;
        }

        public IRecordingInformation this[int index]
        {
            get
            {
                return ((IRecordingInformation)List[index]);
            }
            set
            {
                List[index] = value;
            }
        }

        public int Add(IRecordingInformation value)
        {
            return (List.Add(value));
        }

        public int IndexOf(IRecordingInformation value)
        {
            return (List.IndexOf(value));
        }

        public void Insert(int index, IRecordingInformation value)
        {
            List.Insert(index, value);
        }

        public void Remove(IRecordingInformation value)
        {
            List.Remove(value);
        }

        public bool Contains(IRecordingInformation value)
        {
            return (List.Contains(value));
        }

        /// <summary>
        /// Later calls reuse the cached table and rerun each item's row step, which updates rows
        /// matched by identity instead of duplicating them. An empty list on the first call throws
        /// and leaves no cached table.
        /// </summary>
        public DataTable GetDataTable()
        {
            if (dataTable == null)
            {
                dataTable = new DataTable();
                if (List.Count > 0)
                {
                    ((IRecordingInformation)List[0]).CreateDataTableColumns(dataTable);
                }
                else
                {
                    dataTable = null;
                    throw new Exception("Datatable unavailable!");
                }
            }

            foreach (IRecordingInformation element in List)
            {
                element.CreateDataTableRows(dataTable);
            }
            return dataTable;
        }

        /// <summary>
        /// These hooks have empty bodies, so inserts, removals, replacements and validation run no
        /// extra checks.
        /// </summary>
        protected override void OnInsert(int index, Object value)
        {
        }

        protected override void OnRemove(int index, Object value)
        {
        }

        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
        }

        protected override void OnValidate(Object value)
        {
        }

    }
}
