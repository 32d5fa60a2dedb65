/*
 * Describes one disturbance recording as string and numeric fields and projects it into a
 * DataTable row. CreateDataTableColumns lays out a fixed set of string columns.
 * CreateDataTableRows then finds the row whose RecordingIdentity matches, or creates one, and
 * writes only the fields that differ from their unset markers, -1 or empty. The column step must
 * run once per table before any row step, which is the order RecordingInformationCollection uses.
 */
namespace DRAVEVIO.PCM.COUGAR.DRDispatcher
{
    using System;
    using System.Data;

    /// <summary>
    /// Values are numbered from 1, so default(FaultValueAtTypes), which is 0, matches none of the
    /// named members.
    /// </summary>
    public enum FaultValueAtTypes
    {
        AtStartMinus100 = 1,
        AtStart = 2,
        AtTrip = 3,
        AtTripPlus80 = 4,
        AtTripPlus200 = 5
    }

    /// <summary>
    /// Table building is split into a schema step and a per-item row step, so one table can collect
    /// rows from many items.
    /// </summary>
    public interface IRecordingInformation
    {
        void CreateDataTableColumns(DataTable dataTable);
        void CreateDataTableRows(DataTable dataTable);
    }

    /// <summary>
    /// The class is internal to the assembly, but its objects reach callers outside it through
    /// IRecordingInformation, the type RecordingInformationCollection stores.
    /// </summary>
    class RecordingInformation : IRecordingInformation
    {
        /// <summary>
        /// Resets the text and frequency fields to the same values their initializers give; the
        /// channel counts keep their initializer value of -1. RecorderId starts as "DREC", the same
        /// value as its column default.
        /// </summary>
        public RecordingInformation()
        {
            recordingIdentity = "-1";
            samplingFrequency = -1;
            systemFreq = -1;
            recorderId = "DREC";
            trigDateTime = "";
            trigChannel = "";
            recordingNumber = "";
            totalRecordingTime = "";
            preTriggeringTimeSetting = "";
            postTriggeringTimeSetting = "";
            preTriggeringTime = "";
            postTriggeringTime = "";
            stationId = "";
            IEDNumber = "";
            iedName = "";
            iedType = "";
            objName = "";
        }

        /// <summary>
        /// Empty; the fields are strings and numbers, with nothing to release.
        /// </summary>
        public virtual void Dispose()
        {
        }

        // recordingIdentity
        private string recordingIdentity = "-1";
        /// <summary>
        /// This is the row key: CreateDataTableRows looks rows up by this value, so two items with
        /// the same identity write into one row.
        /// </summary>
        public string RecordingIdentity
        {
            get { return recordingIdentity; }
            set { recordingIdentity = value; }
        }
        // samplingFrequency
        private decimal samplingFrequency = -1;
        /// <summary>
        /// -1 marks the value as unset; any other value, including 0, is written to the row.
        /// </summary>
        public decimal SamplingFrequency
        {
            get { return samplingFrequency; }
            set { samplingFrequency = value; }
        }
        //AIChannelsUsed
        private int aIChannelsUsed = -1;
        /// <summary>
        /// Channel counts use -1 as unset and are stored as text, so a count of 0 is written as
        /// "0".
        /// </summary>
        public int AIChannelsUsed
        {
            get { return aIChannelsUsed; }
            set { aIChannelsUsed = value; }
        }
        //BIChannelsUsed
        private int bIChannelsUsed = -1;
        public int BIChannelsUsed
        {
            get { return bIChannelsUsed; }
            set { bIChannelsUsed = value; }
        }

        /// <summary>
        /// Adds 18 string columns, and only RecordingIdentity forbids DBNull. The column names must
        /// match those CreateDataTableRows writes. Calling this twice on one table throws, because
        /// a DataColumnCollection rejects a duplicate column name.
        /// </summary>
        public void CreateDataTableColumns(DataTable dataTable)
        {
            // Declare DataColumn variable.
            DataColumn myDataColumn;

            /// RECORDINGIDENTITY **************************************///
            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            // The key column may not hold DBNull; a new row meets this through the "No-value"
            // default before the real identity is written.
            myDataColumn.AllowDBNull = false;
            myDataColumn.Caption = "RecordingIdentity";
            myDataColumn.ColumnName = "RecordingIdentity";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// AICHSUESED ********************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            // The other columns allow DBNull and default to "No-value", so a field skipped as
            // unset shows that text in a new row.
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "AI chs used";
            myDataColumn.ColumnName = "AIChsUsed";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// BICHSUESED ********************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "BI chs used";
            myDataColumn.ColumnName = "BIChsUsed";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// SAMPLINGFREQUENCY **************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Sampling Frequency";
            myDataColumn.ColumnName = "SamplingFrequency";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// SYSTEMFREQ *********************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Line Frequency";
            myDataColumn.ColumnName = "SystemFreq";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// RECORDERID *********************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Recorder ID";
            myDataColumn.ColumnName = "RecorderId";
            // Recorder id defaults to "DREC" instead, the same as the field's initial value.
            myDataColumn.DefaultValue = "DREC";
            dataTable.Columns.Add(myDataColumn);
            /// TRIGDATETIME *******************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Trigger Time";
            myDataColumn.ColumnName = "TrigDateTime";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// TRIGCHANNEL ********************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Trigger Channel";
            myDataColumn.ColumnName = "TrigChannel";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// RECORDINGNUMBER ****************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Recording Number";
            myDataColumn.ColumnName = "RecordingNumber";
            // Recording number defaults to "1" when the item's own value is empty.
            myDataColumn.DefaultValue = "1";
            dataTable.Columns.Add(myDataColumn);
            /// TOTALRECORDINGTIME *************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "total Recording Time";
            myDataColumn.ColumnName = "TotalRecordingTime";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// PRETRIGGERINGTIME **************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Pre Trig Recording Time";
            myDataColumn.ColumnName = "PreTrigRecordingTime";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// POSTTRIGGERINGTIME *************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Post Fault Recording Time";
            myDataColumn.ColumnName = "PostFaultRecordingTime";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// PRETRIGGERINGTIM SETTING *******************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Pre Trig Recording Time Setting";
            myDataColumn.ColumnName = "PreTrigRecordingTimeSetting";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// POSTTRIGGERINGTIME SETTING *****************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Post Fault Recording Time Setting";
            myDataColumn.ColumnName = "PostFaultRecordingTimeSetting";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// STATIONID **********************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Station Id";
            myDataColumn.ColumnName = "StationId";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// IEDNAME ************************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "IED Name";
            // Column names differ from the property names here: IEDName goes to IEDid, IEDType to
            // IEDsourceType and ObjectName to ObjectId.
            myDataColumn.ColumnName = "IEDid";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// IEDTYPE ************************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "IED Type";
            myDataColumn.ColumnName = "IEDsourceType";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
            /// OBJECTNAME *********************************************///
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.AllowDBNull = true;
            myDataColumn.Caption = "Object Name";
            myDataColumn.ColumnName = "ObjectId";
            myDataColumn.DefaultValue = "No-value";
            dataTable.Columns.Add(myDataColumn);
        }

        /// <summary>
        /// Updates the first row whose RecordingIdentity equals this item's identity, or fills and
        /// appends a new row when none matches. Fields at their unset marker are skipped, so an
        /// update keeps what the row held before and a new row keeps the column defaults. Every
        /// string property must be non-null, because its Length is read.
        /// </summary>
        public void CreateDataTableRows(DataTable dataTable)
        {
            DataRow myDataRow = null;
            // Single quotes are doubled for the Select expression syntax, so the identity A'1
            // gives the filter RecordingIdentity='A''1'.
            string filter = "RecordingIdentity='" + (recordingIdentity ?? "").Replace("'", "''") + "'";
            DataRow[] returnDataRow = dataTable.Select(filter);
            if (returnDataRow.Length > 0)
            {
                myDataRow = returnDataRow[0];
            }
            else
            {
                // A new row stays detached until Rows.Add at the end, so it appears in the table
                // only after all its fields are set.
                myDataRow = dataTable.NewRow();
            }

            // BeginEdit holds back validation and change events on an existing row until EndEdit,
            // so the row is checked once, after every field is written.
            myDataRow.BeginEdit();

            // Create new DataRow objects and add to DataTable.
            myDataRow["RecordingIdentity"] = RecordingIdentity.ToString();

            // Each numeric field is written only when it is not -1, so a second item with the same
            // identity but unset counts leaves the earlier counts in place.
            if (AIChannelsUsed != -1)
                myDataRow["AIChsUsed"] = AIChannelsUsed.ToString();

            if (BIChannelsUsed != -1)
                myDataRow["BIChsUsed"] = BIChannelsUsed.ToString();

            // The decimal and int values are assigned to string columns, and the DataRow converts
            // them to text.
            if (SamplingFrequency != -1)
                myDataRow["SamplingFrequency"] = SamplingFrequency;

            if (SystemFreq != -1)
                myDataRow["SystemFreq"] = SystemFreq;

            // RecorderId starts as "DREC", so it is written unless a caller has set it to an empty
            // string.
            if (RecorderId.Length > 0)
                myDataRow["RecorderId"] = RecorderId;

            if (TrigDateTime.Length > 0)
                myDataRow["TrigDateTime"] = TrigDateTime;

            if (RecordingNumber.Length > 0)
                myDataRow["RecordingNumber"] = RecordingNumber;

            if (SystemFreq != -1)
                myDataRow["SystemFreq"] = SystemFreq;

            if (TotalRecordingTime.Length > 0)
                myDataRow["TotalRecordingTime"] = TotalRecordingTime;

            if (TrigChannel.Length > 0)
            {
                myDataRow["TrigChannel"] = TrigChannel;
            }

            if (PreTriggeringTime.Length > 0)
            {
                myDataRow["PreTrigRecordingTime"] = PreTriggeringTime;
            }

            if (PostTriggeringTime.Length > 0)
            {
                myDataRow["PostFaultRecordingTime"] = PostTriggeringTime;
            }

            if (PreTriggeringTimeSetting.Length > 0)
                myDataRow["PreTrigRecordingTimeSetting"] = PreTriggeringTimeSetting;

            if (PostTriggeringTimeSetting.Length > 0)
                myDataRow["PostFaultRecordingTimeSetting"] = PostTriggeringTimeSetting;

            if (StationId.Length > 0)
                myDataRow["StationId"] = StationId;

            // CreateDataTableColumns creates no IEDnumber column, so this value is stored only
            // when a caller has added one. The Contains check avoids the ArgumentException the
            // indexer throws for a missing column name.
            if (IEDNumber.Length > 0 && dataTable.Columns.Contains("IEDnumber"))
                myDataRow["IEDnumber"] = IEDNumber;

            if (IEDName.Length > 0)
            {
                myDataRow["IEDid"] = IEDName;
            }

            if (IEDType.Length > 0)
            {
                myDataRow["IEDsourceType"] = IEDType;
            }

            if (ObjectName.Length > 0)
            {
                myDataRow["ObjectId"] = ObjectName;
            }

            myDataRow.EndEdit();
            // Only a row created above is appended; a matched row is already in the table and was
            // changed in place.
            if (returnDataRow.Length <= 0)
            {
                dataTable.Rows.Add(myDataRow);
            }
        }
        // RecorderId
        private string recorderId = "DREC";
        public string RecorderId
        {
            get { return recorderId; }
            set { recorderId = value; }
        }
        // TrigDateTime
        private string trigDateTime = "";
        /// <summary>
        /// Kept as preformatted text; this class parses no dates, so any string that is set is
        /// shown as it stands.
        /// </summary>
        public string TrigDateTime
        {
            get { return trigDateTime; }
            set { trigDateTime = value; }
        }
        // TrigChannel
        private string trigChannel = "";
        public string TrigChannel
        {
            get { return trigChannel; }
            set { trigChannel = value; }
        }
        // RecordingNumber
        private string recordingNumber = "";
        public string RecordingNumber
        {
            get { return recordingNumber; }
            set { recordingNumber = value; }
        }
        // SystemFreq
        private int systemFreq = -1;
        /// <summary>
        /// Line frequency uses -1 as unset and goes to the SystemFreq column, captioned Line
        /// Frequency.
        /// </summary>
        public int SystemFreq
        {
            get { return systemFreq; }
            set { systemFreq = value; }
        }
        // TotalRecordingTime
        private string totalRecordingTime = "";
        /// <summary>
        /// These time values are strings, copied to the row unchanged when they are non-empty.
        /// </summary>
        public string TotalRecordingTime
        {
            get { return totalRecordingTime; }
            set { totalRecordingTime = value; }
        }
        // PreTriggeringTimeSetting
        private string preTriggeringTimeSetting = "";
        /// <summary>
        /// Settings and measured times go to separate columns: PreTrigRecordingTimeSetting and
        /// PostFaultRecordingTimeSetting against PreTrigRecordingTime and PostFaultRecordingTime.
        /// </summary>
        public string PreTriggeringTimeSetting
        {
            get { return preTriggeringTimeSetting; }
            set { preTriggeringTimeSetting = value; }
        }
        // PostTriggeringTimeSetting
        private string postTriggeringTimeSetting = "";
        public string PostTriggeringTimeSetting
        {
            get { return postTriggeringTimeSetting; }
            set { postTriggeringTimeSetting = value; }
        }
        // PreTriggeringTime
        private string preTriggeringTime = "";
        public string PreTriggeringTime
        {
            get { return preTriggeringTime; }
            set { preTriggeringTime = value; }
        }
        // PostTriggeringTime
        private string postTriggeringTime = "";
        public string PostTriggeringTime
        {
            get { return postTriggeringTime; }
            set { postTriggeringTime = value; }
        }
        // StationId
        private string stationId = "";
        public string StationId
        {
            get { return stationId; }
            set { stationId = value; }
        }
        // IEDNumber
        private string iEDNumber = "";
        /// <summary>
        /// Reaches the table only when the table has an IEDnumber column.
        /// </summary>
        public string IEDNumber
        {
            get { return iEDNumber; }
            set { iEDNumber = value; }
        }
        // IEDType
        private string iedType = "";
        public string IEDType
        {
            get { return iedType; }
            set { iedType = value; }
        }
        // ObjName
        private string objName = "";
        public string ObjectName
        {
            get { return objName; }
            set { objName = value; }
        }
        // IedName
        private string iedName = "";
        /// <summary>
        /// Written to the IEDid column.
        /// </summary>
        public string IEDName
        {
            get { return iedName; }
            set { iedName = value; }
        }
    }
}
