/*
 * Names a unit's tables, creates them in one Access database file and opens the connection that
 * derived classes use for the abstract store, aggregate, clear and event members. CreatDB makes
 * the per-second table, the five-minute and hourly tables (the same name plus M or H) and the
 * shared AllEvent table on a short-lived connection of its own. InitDataBase then records the
 * per-second table name and prepares conn and EventConn.
 */
using System;
using System.Data.OleDb;

namespace DataOBJ
{
    // 資料庫基底: every unit's tables and the shared event table live in one Access database file
    // beside the program.
    public abstract class DataCenter
    {
        /// <summary>
        /// Built once per process, so every instance and every connection here opens the same file
        /// in the program's base directory.
        /// </summary>
        private static readonly String ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "InverterData.accdb";
        /// <summary>
        /// CreatDB turns each of these 25 names, in this order, into a Single column after [Date].
        /// </summary>
        private static readonly String[] Columns = { "OutputPower", "ACVolPhaseA", "ACVolPhaseB", "ACVolPhaseC", "ACFrequency", "ACOutputCurrentA", "ACOutputCurrentB", "ACOutputCurrentC", "DC1InputVol", "DC2InputVol", "DC1InputCurrent", "DC2InputCurrent", "DCBusPositiveVol", "DCBusNegativeVol", "InternalTemper", "HeatSinkTemper", "InputPowerA", "InputPowerB", "TotalOutputPower", "DC3InputVol", "DC4InputVol", "DC3InputCurrent", "DC4InputCurrent", "InputPowerC", "InputPowerD" };

        protected OleDbConnection conn;
        protected OleDbConnection EventConn;
        protected String MyTableName = "";

        public abstract void AddEventToBank(String EventType, String MachineName, int Index, String EventStatus);
        public abstract void ClearDBData(String RetentionDays);
        public abstract void AddToBank(DateTime Dt);
        public abstract void AddToBankM(DateTime Dtime, float TotalOutputValue);
        public abstract float CalABSTotalOutM(DateTime Dtime);
        public abstract void AddToBankH(DateTime Dtime, float TotalOutputValue);
        public abstract float CalABSTotalOutH(DateTime Dtime);
        public abstract void ReceiveToData(float[] Receive);

        private static String TableName(int Index, int DataType)
        {
            // Example: Index 3 and DataType 1 give Inverter1_3, and CreatDB adds Inverter1_3M and
            // Inverter1_3H.
            return "Inverter" + DataType.ToString() + "_" + Index.ToString();
        }

        // 建立資料表: the unit's per-second, five-minute ("M") and hourly ("H") tables and the event
        // table, where they do not exist yet.
        protected void CreatDB(int Index, int DataType)
        {
            String table = TableName(Index, DataType);
            String columns = "([Date] DateTime";
            foreach (String column in Columns)
            {
                columns += ", [" + column + "] Single";
            }
            columns += ")";
            // A separate connection, disposed at the end, so creating tables needs neither conn
            // nor EventConn.
            using (OleDbConnection db = new OleDbConnection(ConnectionString))
            {
                db.Open();
                CreateTable(db, "Create Table [" + table + "] " + columns);
                CreateTable(db, "Create Table [" + table + "M] " + columns);
                CreateTable(db, "Create Table [" + table + "H] " + columns);
                // AllEvent has no unit in its name, so every unit's CreatDB tries to create it and
                // only the first call finds it missing.
                CreateTable(db, "Create Table [AllEvent] ([Date] DateTime, [EventType] VarChar(255), [MachineName] VarChar(255), [EventIndex] VarChar(255))");
            }
        }

        private static void CreateTable(OleDbConnection db, String query)
        {
            OleDbCommand cmd = new OleDbCommand(query, db);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch
            {
                // 資料表已存在
            }
            finally
            {
                cmd.Dispose();
            }
        }

        // 初始化連線: conn is opened here; the methods that close it open it again when they need it.
        protected void InitDataBase(int Index, int DataType)
        {
            MyTableName = TableName(Index, DataType);
            conn = new OleDbConnection(ConnectionString);
            EventConn = new OleDbConnection(ConnectionString);
            // EventConn is created but left closed here.
            conn.Open();
        }
    }
}
