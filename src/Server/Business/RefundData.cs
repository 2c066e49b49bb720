/*
 * Keeps all refund data in one static DataSet. Open builds the table schema, reads the XML file
 * into it and remembers the path; Find, Lookup and Save then work on that set. Open must run
 * before any other member, since they all use Data.
 */
using System;
using System.Data;
using System.Linq;

namespace NSXRefundApproval.Server.Business.RefundApproval
{
    /// <summary>
    /// The refund data: one DataSet XML file whose tables are defined here.
    /// Every change is written back to the file at once.
    /// </summary>
    public static class RefundData
    {
        private static string m_sFilePath;

        internal static DataSet Data { get; private set; }

        public static void Open(string p_sFilePath)
        {
            DataSet data = new DataSet("RefundData");
            AddColumns(data.Tables.Add("Account"), "AccountKey", typeof(int), "Number", typeof(string), "BillingCycle", typeof(string));
            AddColumns(data.Tables.Add("Refund"), "RefundKey", typeof(int), "AccountKey", typeof(int), "RefundAmount", typeof(decimal),
                "Reason", typeof(string), "Priority", typeof(string), "RefundType", typeof(string), "Status", typeof(string));
            AddColumns(data.Tables.Add("RefundApproval"), "RefundDetailApprovalKey", typeof(int), "RefundKey", typeof(int), "Status", typeof(string),
                "SubmittedBy", typeof(string), "SubmissionDateTime", typeof(DateTime), "SubmissionComments", typeof(string),
                "ApprovalBy", typeof(string), "ApprovalDateTime", typeof(DateTime), "ApprovalComments", typeof(string), "IsDisplayed", typeof(bool));
            AddColumns(data.Tables.Add("Lookup"), "Type", typeof(string), "Code", typeof(string), "Description", typeof(string));
            AddColumns(data.Tables.Add("Setting"), "Name", typeof(string), "Value", typeof(string));
            // The columns exist before the read and IgnoreSchema skips any schema in the file, so
            // cells are parsed into the declared types and elements matching no column are
            // dropped; Data changes only after the read succeeds.
            data.ReadXml(p_sFilePath, XmlReadMode.IgnoreSchema);

            m_sFilePath = p_sFilePath;
            Data = data;
        }

        // Adds the columns given as name, type pairs.
        internal static DataTable AddColumns(DataTable p_table, params object[] p_columns)
        {
            // Arguments come in name, type pairs, so an odd count fails on the missing type.
            for (int i = 0; i < p_columns.Length; i += 2)
            {
                DataColumn column = p_table.Columns.Add((string)p_columns[i], (Type)p_columns[i + 1]);
                if (column.DataType == typeof(DateTime))
                {
                    // Unspecified keeps DateTime values as written, with no time-zone shift on
                    // write or read.
                    column.DateTimeMode = DataSetDateTime.Unspecified;
                }
            }
            return p_table;
        }

        internal static DataRow Find(string p_sTable, string p_sKeyColumn, object p_key)
        {
            // Matching uses object Equals on the boxed cell, so the key's type must equal the
            // column's: 5 finds RefundKey 5 while 5L finds nothing; the first match wins and null
            // means none.
            return Data.Tables[p_sTable].Rows.Cast<DataRow>().FirstOrDefault(r => r[p_sKeyColumn].Equals(p_key));
        }

        internal static string Lookup(string p_sType, string p_sCode)
        {
            DataRow row = Data.Tables["Lookup"].Rows.Cast<DataRow>().FirstOrDefault(r => r["Type"].Equals(p_sType) && r["Code"].Equals(p_sCode));
            return row == null ? null : (string)row["Description"];
        }

        internal static void Save()
        {
            // AcceptChanges runs first, so rows marked deleted are removed and not written; the
            // file is then overwritten with the data and no schema.
            Data.AcceptChanges();
            Data.WriteXml(m_sFilePath);
        }
    }
}
