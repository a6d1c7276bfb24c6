/*
 * Keeps the most recent readings of one inverter, decoded from a float frame by ReceiveToData, and
 * stores them through the inherited conn, EventConn and MyTableName members. AddToBank writes one
 * raw row per call. When its timestamp lands exactly on a five-minute mark or a full hour, it also
 * averages the preceding window into the tables named MyTableName plus "M" or "H", and recomputes
 * TotalOutputM or TotalOutputH from the rise of the cumulative counter. AddToBankM, AddToBankH,
 * CalABSTotalOutM and CalABSTotalOutH run the same window queries on demand for a time the caller
 * gives, while AddEventToBank and ClearDBData maintain the shared AllEvent log and the retention
 * purge. A frame has to pass through ReceiveToData before AddToBank for the stored row to reflect
 * it, because the insert reads the current property values. conn is opened lazily by whichever
 * method needs it, and every method except ClearDBData closes it again on its normal path, so its
 * state carries over between calls.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace DataOBJ
{
    // 型號資料結構設定
    public class InverterDataType:DataCenter
    {
        /// <summary>
        /// Backing fields for the decoded readings. They all start at 0, so an AddToBank call that
        /// arrives before the first frame stores a row of zeros. The temperature getters also read
        /// 0 in that case, because 0 is below their signed threshold.
        /// </summary>
        private float M_OutputPower = 0;
        private float M_ACVolA = 0;
        private float M_ACVolB = 0;
        private float M_ACVolC = 0;
        private float M_ACFrequency = 0;
        private float M_ACOutCurrA = 0;
        private float M_ACOutCurrB = 0;
        private float M_ACOutCurrC = 0;
        private float M_DCInputVolA = 0;
        private float M_DCInputVolB = 0;
        private float M_DCInputCurrA = 0;
        private float M_DCInputCurrB = 0;
        /// <summary>
        /// The bus voltages are copied from frame slots 7 and 8 without scaling. They are averaged
        /// into the M and H rows like the other voltages.
        /// </summary>
        private float M_DCBusPosVol = 0;
        private float M_DCBusNegaVol = 0;
        /// <summary>
        /// These two fields hold the raw 16-bit temperature words exactly as received, so a field
        /// and its property can differ. A field value of 65530 reads back through the getter as
        /// -(65535 - 65530 + 1) = -6.
        /// </summary>
        private float M_InternalTemp = 0;
        private float M_HeatSinkTemp = 0;
        private float M_InputPowerA = 0;
        private float M_InputPowerB = 0;
        /// <summary>
        /// Cumulative energy counter. Its value goes into every raw row, and through Max minus Min
        /// over a window it also sets TotalOutputM and TotalOutputH. Any value written outside
        /// ReceiveToData therefore becomes part of the Max minus Min range of its window.
        /// </summary>
        private float M_TotalOutPower = 0;
        /// <summary>
        /// Third and fourth DC inputs, filled from frame slots 46 to 51. They go into the DC3, DC4,
        /// InputPowerC and InputPowerD columns placed at the end of every insert.
        /// </summary>
        private float M_DCInputVolC = 0;
        private float M_DCInputVolD = 0;
        private float M_DCInputCurrC = 0;
        private float M_DCInputCurrD = 0;
        private float M_InputPowerC = 0;
        private float M_InputPowerD = 0;
      
        /// <summary>
        /// Filled from frame slot 0 divided by 100. Besides being stored, this value gates the
        /// energy queries: only raw rows with OutputPower above zero take part in the Max minus Min
        /// counter rise.
        /// </summary>
        public float OutputPower
        {
            set { M_OutputPower = value; }
            get { return M_OutputPower; }
        }
        public float ACVolA
        {
            set { M_ACVolA = value; }
            get { return M_ACVolA; }
        }
        public float ACVolB
        {
            set { M_ACVolB = value; }
            get { return M_ACVolB; }
        }
        /// <summary>
        /// The phase C voltage comes from slot 30, apart from phases A and B in slots 1 and 2, and
        /// is stored in the ACVolPhaseC column.
        /// </summary>
        public float ACVolC
        {
            set { M_ACVolC = value; }
            get { return M_ACVolC; }
        }
        public float ACFrequency
        {
            set { M_ACFrequency = value; }
            get { return M_ACFrequency; }
        }
        public float ACOutCurrA
        {
            set { M_ACOutCurrA = value; }
            get { return M_ACOutCurrA; }
        }
        public float ACOutCurrB
        {
            set { M_ACOutCurrB = value; }
            get { return M_ACOutCurrB; }
        }
        public float ACOutCurrC
        {
            set { M_ACOutCurrC = value; }
            get { return M_ACOutCurrC; }
        }
        /// <summary>
        /// Input voltages decide which raw rows count toward the averages. The M and H queries keep
        /// a row when any of the DC1 to DC4 voltages is above zero, so a row with all four at 0 is
        /// left out of every average.
        /// </summary>
        public float DCInputVolA
        {
            set { M_DCInputVolA = value; }
            get { return M_DCInputVolA; }
        }
        public float DCInputVolB
        {
            set { M_DCInputVolB = value; }
            get { return M_DCInputVolB; }
        }
        public float DCInputCurrA
        {
            set { M_DCInputCurrA = value; }
            get { return M_DCInputCurrA; }
        }
        public float DCInputCurrB
        {
            set { M_DCInputCurrB = value; }
            get { return M_DCInputCurrB; }
        }
        public float DCBusPosVol
        {
            set { M_DCBusPosVol = value; }
            get { return M_DCBusPosVol; }
        }
        public float DCBusNegaVol
        {
            set { M_DCBusNegaVol = value; }
            get { return M_DCBusNegaVol; }
        }
        public float InternalTemp
        {
            set { M_InternalTemp = value; }
            get { 
                // 溫度轉換
                float Conv = 0;
                // Converts the raw reading as a signed 16-bit value: 32768 and above wrap to
                // negative, so 65526 becomes -(65535 - 65526 + 1) = -10, and 32768 becomes -32768.
                // Values below 32768 pass through unchanged. Only the getter converts; the field
                // keeps the raw value.
                if (M_InternalTemp >= 32768)
                {
                    // The formula assumes a word between 0 and 65535. For example, 40000 becomes
                    // -(65535 - 40000 + 1) = -25536. A value above 65535, such as 70000, gives
                    // +4464, because the bracket turns negative.
                    Conv = -(65535 - M_InternalTemp + 1); 
                }
                else
                {
                    Conv = M_InternalTemp; 
                }
                return Conv; 
            }
        }
        public float HeatSinkTemp
        {
            set { M_HeatSinkTemp = value; }
            get
            {
                // 溫度轉換
                float Conv = 0;
                // Same signed 16-bit conversion as InternalTemp: 65535 reads as -1, 65500 as -36,
                // and 25 stays 25.
                if (M_HeatSinkTemp >= 32768)
                {
                    Conv = -(65535 - M_HeatSinkTemp + 1);
                }
                else
                {
                    Conv = M_HeatSinkTemp;
                }
                return Conv; 
            }
        }
        public float InputPowerA
        {
            set { M_InputPowerA = value; }
            get { return M_InputPowerA; }
        }
        public float InputPowerB
        {
            set { M_InputPowerB = value; }
            get { return M_InputPowerB; }
        }
        /// <summary>
        /// The setter accepts any value, including a lower one. The rule that a frame never lowers
        /// the counter lives in the comparison inside ReceiveToData, so direct assignments here
        /// bypass it.
        /// </summary>
        public float TotalOutPower
        {
            set { M_TotalOutPower = value; }
            get { return M_TotalOutPower; }
        }
        public float DCInputVolC
        {
            set { M_DCInputVolC = value; }
            get { return M_DCInputVolC; }
        }
        public float DCInputVolD
        {
            set { M_DCInputVolD = value; }
            get { return M_DCInputVolD; }
        }
        public float DCInputCurrC
        {
            set { M_DCInputCurrC = value; }
            get { return M_DCInputCurrC; }
        }
        public float DCInputCurrD
        {
            set { M_DCInputCurrD = value; }
            get { return M_DCInputCurrD; }
        }
        public float InputPowerC
        {
            set { M_InputPowerC = value; }
            get { return M_InputPowerC; }
        }
        public float InputPowerD
        {
            set { M_InputPowerD = value; }
            get { return M_InputPowerD; }
        }
     
        /// <summary>
        /// The latest five-minute and hourly energy totals with their slot labels. They are set to
        /// 0 when a period had no output, while the label keeps its last value.
        /// </summary>
        public float TotalOutputM = 0;
        /// <summary>
        /// The label text comes from the grouping query: "yyyy/mm/dd HH", then ":", then the slot
        /// minute padded to two digits. A window covering minutes 10 to 14 of hour 9 yields a label
        /// ending in "09:10".
        /// </summary>
        public String TotalOutputTimeM = "";
        /// <summary>
        /// Hourly counter rise. Its label TotalOutputTimeH always ends in ":00", because the hourly
        /// grouping maps every minute from 0 to 59 to 00.
        /// </summary>
        public float TotalOutputH = 0;
        public String TotalOutputTimeH = "";

        /// <summary>
        /// Every storage method in this class reads conn, EventConn and MyTableName. These are
        /// inherited and never assigned in this class, and the two base calls below are the only
        /// setup the constructor performs.
        /// </summary>
        public InverterDataType(int Index, int DataType)
        {
            // The database is created before InitDataBase runs for the same Index and DataType.
            CreatDB(Index, DataType);
            InitDataBase(Index, DataType);
        }

        // 新增事件至資料庫中
        public override void AddEventToBank(String EventType, String MachineName, int Index, String EventStatus)
        {
            // Adds one row to the shared event log with the current local time.
            String query = "Insert Into [AllEvent] ([Date],[EventType],[MachineName],[EventIndex]) Values(@date,@EventT,@MachN,@EventI)";
            // Open runs outside the try, so a failure to open throws to the caller and nothing is
            // written.
            EventConn.Open();
            // This method touches only EventConn, never conn. Open is called unconditionally, so
            // EventConn has to be closed on entry. Both this method and ClearDBData close it again
            // before returning from their event statements.
            OleDbCommand cmd = new OleDbCommand(query, EventConn);
            // OLE DB commands bind parameters by position, not by name. These four Add calls must
            // keep the same order as the placeholders in the Values list: renaming a parameter
            // alone changes nothing, while reordering one puts the data in the wrong column.
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@EventT", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("@MachN", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("@EventI", OleDbType.VarChar));

            // The timestamp comes from the local clock at the moment of insertion, formatted to
            // whole seconds, and is not passed in by the caller. An event reported late is stamped
            // with the time it was written.
            cmd.Parameters["@date"].Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            cmd.Parameters["@EventT"].Value = EventType;
            cmd.Parameters["@MachN"].Value = MachineName;
            // EventIndex holds the index and the status joined by a comma: Index 3 with status
            // "ON" is stored as "3,ON".
            cmd.Parameters["@EventI"].Value = Index.ToString() + "," + EventStatus;

            try
            {
                // Insert errors are dropped. The finally still closes the event connection, so the
                // next call can open it again.
                cmd.ExecuteNonQuery();
            }
            catch
            {
                // 例外處理
            }
            finally
            {
                // The close and the disposal run whether the insert succeeded or failed, so a
                // failed insert does not leave EventConn open for the next event call.
                EventConn.Close();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// The cutoff is relative to today. With "0", everything dated before today is removed. A
        /// negative value such as "-1" moves the cutoff to tomorrow, so today's rows are deleted as
        /// well.
        /// </summary>
        public override void ClearDBData(String RetentionDays)
        {
            // Convert.ToInt16 throws on non-numeric text or values above 32767, before anything is
            // deleted.
            int Rt = Convert.ToInt16(RetentionDays);
            // The cutoff day is today minus the retention days. With 30, rows are kept for the
            // cutoff day and later, because the comparison is a strict less-than on day text.
            DateTime sDate = DateTime.Now.AddDays(-Rt);
            String DeleteTable1 = "";
            // Day strings in "yyyy/MM/dd" sort the same way the dates do, which is why a text
            // comparison works as a date cutoff.
            DeleteTable1 = "Delete From " + MyTableName + " Where Format(date, 'yyyy/MM/dd')<'" + sDate.ToString("yyyy/MM/dd") +  "'";
            // conn may have been closed by an earlier call, so it is opened here as in AddToBank.
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            // The "/" and ":" in these .NET format strings stand for the current culture's date
            // and time separators. Every date text built in this class, here and in the window
            // queries, assumes they match what Format produces on the database side.
            OleDbCommand DcmdTable = new OleDbCommand(DeleteTable1, conn);
            // The raw, "H" and "M" tables are purged in that order. A failure stops the method
            // before the later tables and the event log are purged.
            DcmdTable.ExecuteNonQuery();
            // The three data tables share one naming rule: the raw table is MyTableName, the
            // hourly table adds "H" and the five-minute table adds "M". These are the same names
            // the insert methods write to.
            DeleteTable1 = "Delete From " + MyTableName + "H Where Format(date, 'yyyy/MM/dd')<'" + sDate.ToString("yyyy/MM/dd") + "'";
            DcmdTable = new OleDbCommand(DeleteTable1, conn);
            DcmdTable.ExecuteNonQuery();
            DeleteTable1 = "Delete From " + MyTableName + "M Where Format(date, 'yyyy/MM/dd')<'" + sDate.ToString("yyyy/MM/dd") + "'";
            DcmdTable = new OleDbCommand(DeleteTable1, conn);
            DcmdTable.ExecuteNonQuery();
            // The event purge has its own connection, opened and closed here. Only this step is
            // wrapped so that the connection always closes.
            EventConn.Open();
            // All four statements reuse the single sDate computed at the start, so a purge that
            // runs across midnight still applies one cutoff day to every table.
            DeleteTable1 = "Delete From [AllEvent] Where Format(date, 'yyyy/MM/dd')<'" + sDate.ToString("yyyy/MM/dd") + "'";
            DcmdTable = new OleDbCommand(DeleteTable1, EventConn);
            try
            {
                DcmdTable.ExecuteNonQuery();
            }
            finally
            {
                // conn, by contrast, stays open after this method returns. The next method that
                // checks conn.State finds it open and reuses it instead of opening it again.
                EventConn.Close();
            }
        }

        /// <summary>
        /// Dt is the time written into the raw row, and it also decides the roll-ups, independent
        /// of the clock. Replaying a Dt of 09:30:00 aggregates the 09:25 to 09:29 window and stamps
        /// that five-minute row 09:25:00.
        /// </summary>
        public override void AddToBank(DateTime Dt)
        {
            String query = "";
            // The column list and the value list must stay aligned. Both have 26 entries, starting
            // with Date and ending with the six third- and fourth-input columns, and the
            // parameters are added below in that same order.
            query = "Insert Into [" + MyTableName + "] ([Date],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]";
            query += ",[DC3InputVol],[DC4InputVol],[DC3InputCurrent],[DC4InputCurrent],[InputPowerC],[InputPowerD])";
            query += "Values(@date,@OutputPower,@ACVolPhaseA,@ACVolPhaseB,@ACVolPhaseC,@ACFrequency,@ACOutCurrA,@ACOutCurrB,@ACOutCurrC,@DCInputVolA,@DCInputVolB,@DCInputCurrA,@DCInputCurrB,@DCBusPosVol,@DCBusNegaVol,@InternalTemp,@HeatSinkTemp,@InputPowerA,@InputPowerB,@TotalOutPower";
            query += ",@DCInputVolC,@DCInputVolD,@DCInputCurrC,@DCInputCurrD,@InputPowerC,@InputPowerD)";
            // The connection is opened lazily and may already be open from an earlier call whose
            // cleanup was skipped.
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            OleDbCommand cmd = new OleDbCommand(query, conn);
            // As with any OLE DB command, these parameters are matched to the placeholders by
            // position. The order of the Add calls, not the names, decides which value lands in
            // which column.
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACFrequency", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACOutCurrA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACOutCurrB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACOutCurrC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCBusPosVol", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCBusNegaVol", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InternalTemp", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@HeatSinkTemp", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@TotalOutPower", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolD", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrD", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerD", OleDbType.Single));
            // The timestamp is passed as fixed "yyyy/MM/dd HH:mm:ss" text, so every stored row has
            // whole-second resolution.
            cmd.Parameters["@date"].Value = Dt.ToString("yyyy/MM/dd HH:mm:ss");
            // Values are taken from the properties as they stand now. If no new frame arrived
            // since the previous call, the same readings are stored again under the new timestamp.
            cmd.Parameters["@OutputPower"].Value = OutputPower;
            cmd.Parameters["@ACVolPhaseA"].Value = ACVolA;
            cmd.Parameters["@ACVolPhaseB"].Value = ACVolB;
            cmd.Parameters["@ACVolPhaseC"].Value = ACVolC;
            cmd.Parameters["@ACFrequency"].Value = ACFrequency;
            cmd.Parameters["@ACOutCurrA"].Value = ACOutCurrA;
            cmd.Parameters["@ACOutCurrB"].Value = ACOutCurrB;
            cmd.Parameters["@ACOutCurrC"].Value = ACOutCurrC;
            cmd.Parameters["@DCInputVolA"].Value = DCInputVolA;
            cmd.Parameters["@DCInputVolB"].Value = DCInputVolB;
            cmd.Parameters["@DCInputCurrA"].Value = DCInputCurrA;
            cmd.Parameters["@DCInputCurrB"].Value = DCInputCurrB;
            cmd.Parameters["@DCBusPosVol"].Value = DCBusPosVol;
            cmd.Parameters["@DCBusNegaVol"].Value = DCBusNegaVol;
            cmd.Parameters["@InternalTemp"].Value = InternalTemp;
            cmd.Parameters["@HeatSinkTemp"].Value = HeatSinkTemp;
            cmd.Parameters["@InputPowerA"].Value = InputPowerA;
            cmd.Parameters["@InputPowerB"].Value = InputPowerB;
            cmd.Parameters["@TotalOutPower"].Value = TotalOutPower;
            cmd.Parameters["@DCInputVolC"].Value = DCInputVolC;
            cmd.Parameters["@DCInputVolD"].Value = DCInputVolD;
            cmd.Parameters["@DCInputCurrC"].Value = DCInputCurrC;
            cmd.Parameters["@DCInputCurrD"].Value = DCInputCurrD;
            cmd.Parameters["@InputPowerC"].Value = InputPowerC;
            cmd.Parameters["@InputPowerD"].Value = InputPowerD;
            try
            {
               // A failed per-second insert is swallowed, and the five-minute and hourly
               // aggregation still runs on whatever rows exist.
               cmd.ExecuteNonQuery();
            }
            catch
            {
            }

            // 存取5分鐘一筆資料(電表資訊等各項資訊採用5分鐘內資料之平均值)
            if ((Dt.Minute == 0 || Dt.Minute % 5 == 0) && Dt.Second == 0)
            {
                // 平均電表等各項資訊採用5分鐘內資料
                DateTime sDate = Dt;
                // Window start is five minutes back. For Dt 10:15:00 this gives "…10:10".
                sDate = sDate.AddMinutes(-5);
                // This block runs only when Dt is on a five-minute mark with the second exactly 0.
                // A call arriving at 10:15:01 instead of 10:15:00 writes no five-minute row for
                // that slot and leaves TotalOutputM as it was.
                String sDt1 = sDate.ToString("yyyy/MM/dd HH:mm");
                sDate = Dt;
                // Window end is one minute back. For Dt 10:15:00 this gives "…10:14", so the
                // window covers minutes 10 to 14 and not the current minute.
                sDate = sDate.AddMinutes(-1);
                String sDt2 = sDate.ToString("yyyy/MM/dd HH:mm");
                // The order of these aggregates fixes the Rows[0] indexes read later. 0 is
                // OutputPower, 1 to 3 are the phase voltages, 4 is the frequency, 5 to 7 are the
                // phase currents, and 8 to 15 are the first two inputs' voltages and currents, the
                // bus voltages and the temperatures. 16 and 17 are the input powers, 18 is the
                // counter, and 19 to 24 are the third and fourth inputs.
                String selqry = "select ROUND(AVG([OutputPower]),2), ROUND(AVG([ACVolPhaseA]),2), ROUND(AVG([ACVolPhaseB]),2), ROUND(AVG([ACVolPhaseC]),2),ROUND(AVG([ACFrequency]),2)";
                selqry += ", ROUND(AVG([ACOutputCurrentA]),2), ROUND(AVG([ACOutputCurrentB]),2), ROUND(AVG([ACOutputCurrentC]),2), ROUND(AVG([DC1InputVol]),2), ROUND(AVG([DC2InputVol]),2), ROUND(AVG([DC1InputCurrent]),2), ROUND(AVG([DC2InputCurrent]),2), ROUND(AVG([DCBusPositiveVol]),2)";
                // The energy counter uses MAX rather than AVG here, so the stored value is the
                // highest counter reading in the window.
                selqry += ", ROUND(AVG([DCBusNegativeVol]),2), ROUND(AVG([InternalTemper]),2), ROUND(AVG([HeatSinkTemper]),2), ROUND(AVG([InputPowerA]),2), ROUND(AVG([InputPowerB]),2), ROUND(MAX([TotalOutputPower]),2)";
                selqry += ", ROUND(AVG([DC3InputVol]),2), ROUND(AVG([DC4InputVol]),2), ROUND(AVG([DC3InputCurrent]),2), ROUND(AVG([DC4InputCurrent]),2), ROUND(AVG([InputPowerC]),2), ROUND(AVG([InputPowerD]),2)";
                // Rows are compared as minute-resolution text with an inclusive BETWEEN. Only rows
                // where at least one DC input voltage is above zero count, so night-time zero
                // readings do not pull the averages down.
                selqry += " From " + MyTableName + " where ( DC1InputVol>0 OR DC2InputVol>0 OR DC3InputVol>0 OR DC4InputVol>0) and Format(Date, 'yyyy/mm/dd hh:MM') Between '" + sDt1 + "' and '" + sDt2 + "'";
                // conn is already open at this point, and a data adapter leaves an open connection
                // open after Fill. The later query and the insert therefore reuse it.
                OleDbDataAdapter adp = new OleDbDataAdapter(selqry, conn);
                // A new DataSet is used so that Tables[0] holds only this query's result row.
                DataSet ds = new DataSet();             
                // An aggregate query with no WHERE matches still returns one row of nulls, so
                // Rows[0] exists. Each null column reads back as an empty string below.
                adp.Fill(ds, "MyTableName");
                // The five-minute averages go to the table with the "M" suffix, as in AddToBankM.
                query = "Insert Into [" + MyTableName + "M] ([Date],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]";
                query += ",[DC3InputVol],[DC4InputVol],[DC3InputCurrent],[DC4InputCurrent],[InputPowerC],[InputPowerD]) ";
                query += " Values(@date,@OutputPower,@ACVolPhaseA,@ACVolPhaseB,@ACVolPhaseC,@ACFrequency,@ACOutCurrA,@ACOutCurrB,@ACOutCurrC,@DCInputVolA,@DCInputVolB,@DCInputCurrA,@DCInputCurrB,@DCBusPosVol,@DCBusNegaVol,@InternalTemp,@HeatSinkTemp,@InputPowerA,@InputPowerB,@TotalOutPower";
                query += ",@DCInputVolC,@DCInputVolD,@DCInputCurrC,@DCInputCurrD,@InputPowerC,@InputPowerD";
                query += ")";
                // The aggregate insert gets its own command with the same 26 positional
                // parameters. The query has already rounded the averages to two decimals before
                // they are bound.
                cmd = new OleDbCommand(query, conn);
                cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
                cmd.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseA", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseB", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseC", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@ACFrequency", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@ACOutCurrA", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@ACOutCurrB", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@ACOutCurrC", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@DCInputVolA", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@DCInputVolB", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@DCInputCurrA", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@DCInputCurrB", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@DCBusPosVol", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@DCBusNegaVol", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@InternalTemp", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@HeatSinkTemp", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@InputPowerA", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@InputPowerB", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@TotalOutPower", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@DCInputVolC", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@DCInputVolD", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@DCInputCurrC", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@DCInputCurrD", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@InputPowerC", OleDbType.Single));
                cmd.Parameters.Add(new OleDbParameter("@InputPowerD", OleDbType.Single));
                // The row is stamped at the start of the interval, with seconds forced to 00. Dt
                // 10:15:00 stores 10:10:00.
                cmd.Parameters["@date"].Value = (Dt.AddMinutes(-5)).ToString("yyyy/MM/dd HH:mm:00");
           
                // 如果該值為空字串，則填入0
                if (Convert.ToString(ds.Tables[0].Rows[0][0]) == "") cmd.Parameters["@OutputPower"].Value = 0;
                else cmd.Parameters["@OutputPower"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][0]);
                // The same null-to-zero test repeats for every index up to 24. An exception thrown
                // by one of these conversions leaves AddToBank at once, which skips the insert,
                // the energy query and the connection close at the end.
                if (Convert.ToString(ds.Tables[0].Rows[0][1]) == "") cmd.Parameters["@ACVolPhaseA"].Value = 0;
                else cmd.Parameters["@ACVolPhaseA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][1]);
                if (Convert.ToString(ds.Tables[0].Rows[0][2]) == "") cmd.Parameters["@ACVolPhaseB"].Value = 0;
                else cmd.Parameters["@ACVolPhaseB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][2]);
                if (Convert.ToString(ds.Tables[0].Rows[0][3]) == "") cmd.Parameters["@ACVolPhaseC"].Value = 0;
                else cmd.Parameters["@ACVolPhaseC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][3]);
                if (Convert.ToString(ds.Tables[0].Rows[0][4]) == "") cmd.Parameters["@ACFrequency"].Value = 0;
                else cmd.Parameters["@ACFrequency"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][4]);
                if (Convert.ToString(ds.Tables[0].Rows[0][5]) == "") cmd.Parameters["@ACOutCurrA"].Value = 0;
                else cmd.Parameters["@ACOutCurrA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][5]);
                if (Convert.ToString(ds.Tables[0].Rows[0][6]) == "") cmd.Parameters["@ACOutCurrB"].Value = 0;
                else cmd.Parameters["@ACOutCurrB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][6]);
                if (Convert.ToString(ds.Tables[0].Rows[0][7]) == "") cmd.Parameters["@ACOutCurrC"].Value = 0;
                else cmd.Parameters["@ACOutCurrC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][7]);
                if (Convert.ToString(ds.Tables[0].Rows[0][8]) == "") cmd.Parameters["@DCInputVolA"].Value = 0;
                else cmd.Parameters["@DCInputVolA"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][8]);
                if (Convert.ToString(ds.Tables[0].Rows[0][9]) == "") cmd.Parameters["@DCInputVolB"].Value = 0;
                else cmd.Parameters["@DCInputVolB"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][9]);
                if (Convert.ToString(ds.Tables[0].Rows[0][10]) == "") cmd.Parameters["@DCInputCurrA"].Value = 0;
                else cmd.Parameters["@DCInputCurrA"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][10]);
                if (Convert.ToString(ds.Tables[0].Rows[0][11]) == "") cmd.Parameters["@DCInputCurrB"].Value = 0;
                else cmd.Parameters["@DCInputCurrB"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][11]);
                if (Convert.ToString(ds.Tables[0].Rows[0][12]) == "") cmd.Parameters["@DCBusPosVol"].Value = 0;
                else cmd.Parameters["@DCBusPosVol"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][12]);
                if (Convert.ToString(ds.Tables[0].Rows[0][13]) == "") cmd.Parameters["@DCBusNegaVol"].Value = 0;
                else cmd.Parameters["@DCBusNegaVol"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][13]);
                if (Convert.ToString(ds.Tables[0].Rows[0][14]) == "") cmd.Parameters["@InternalTemp"].Value = 0;
                else cmd.Parameters["@InternalTemp"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][14]);
                if (Convert.ToString(ds.Tables[0].Rows[0][15]) == "") cmd.Parameters["@HeatSinkTemp"].Value = 0;
                else cmd.Parameters["@HeatSinkTemp"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][15]);
                if (Convert.ToString(ds.Tables[0].Rows[0][16]) == "") cmd.Parameters["@InputPowerA"].Value = 0;
                else cmd.Parameters["@InputPowerA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][16]);
                if (Convert.ToString(ds.Tables[0].Rows[0][17]) == "") cmd.Parameters["@InputPowerB"].Value = 0;
                else cmd.Parameters["@InputPowerB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][17]);
                // Index 18 is the MAX of the counter, so the M row records the counter level
                // reached within the window. The rise within the same window goes to TotalOutputM
                // further down.
                if (Convert.ToString(ds.Tables[0].Rows[0][18]) == "") cmd.Parameters["@TotalOutPower"].Value = 0;
                else cmd.Parameters["@TotalOutPower"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][18]);
                if (Convert.ToString(ds.Tables[0].Rows[0][19]) == "") cmd.Parameters["@DCInputVolC"].Value = 0;
                else cmd.Parameters["@DCInputVolC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][19]);
                if (Convert.ToString(ds.Tables[0].Rows[0][20]) == "") cmd.Parameters["@DCInputVolD"].Value = 0;
                else cmd.Parameters["@DCInputVolD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][20]);
                if (Convert.ToString(ds.Tables[0].Rows[0][21]) == "") cmd.Parameters["@DCInputCurrC"].Value = 0;
                else cmd.Parameters["@DCInputCurrC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][21]);
                if (Convert.ToString(ds.Tables[0].Rows[0][22]) == "") cmd.Parameters["@DCInputCurrD"].Value = 0;
                else cmd.Parameters["@DCInputCurrD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][22]);
                if (Convert.ToString(ds.Tables[0].Rows[0][23]) == "") cmd.Parameters["@InputPowerC"].Value = 0;
                else cmd.Parameters["@InputPowerC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][23]);
                if (Convert.ToString(ds.Tables[0].Rows[0][24]) == "") cmd.Parameters["@InputPowerD"].Value = 0;
                else cmd.Parameters["@InputPowerD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][24]);
                try
                {
                    // An insert failure is caught and dropped, so the energy figures below are
                    // still computed.
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                }

                // 計算 Time 與 Total Output Power ，每5分鐘累積發電量 
                selqry = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',Date)/5,1))*5,\"00\") as [Time] ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM " + MyTableName + (" where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd hh:MM') Between '" + sDt1 + "' and '" + sDt2 + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/5,1))*5,\"00\")");
                // Minutes group into five-minute labels by int(round(m/5,1))*5. Minute 12 gives
                // 2.4, truncated to 2, so its label is 10; minute 14 gives 2.8 and also lands on
                // 10. With Dt on a five-minute mark the whole window shares one label, so at most
                // one row comes back, holding Max minus Min of the counter, for example 8451.5 -
                // 8450 = 1.5. This query filters on OutputPower above zero, a different test from
                // the averages.
                adp = new OleDbDataAdapter(selqry, conn);
                ds = new DataSet();
                adp.Fill(ds, "MyTableName1");
                try
                {
                      // When no row produced power, Rows[0] does not exist. The catch then sets
                      // TotalOutputM to 0 and leaves TotalOutputTimeM at its previous label.
                      TotalOutputTimeM = ds.Tables[0].Rows[0][0].ToString();
                      TotalOutputM = Convert.ToSingle(ds.Tables[0].Rows[0][1]);
                }
                catch
                {
                      TotalOutputM = 0;
                }
            }
            // 存取1小時一筆資料(電表資訊等各項資訊採用1小時內資料之平均值)
            if (Dt.Minute == 0 && Dt.Second == 0)
                {
                    // 平均電表等各項資訊採用1小時內資料
                    DateTime sDate = Dt;
                    // The previous clock hour is selected by its "yyyy/MM/dd HH" text. Dt 14:00:00
                    // selects every row labelled hour 13.
                    sDate = sDate.AddHours(-1);
                    // Reached only when Dt is exactly on the hour. At 14:00:00 both blocks run in
                    // the same call: the five-minute block first stores the 13:55 slot, then this
                    // block stores hour 13.
                    String sDt1 = sDate.ToString("yyyy/MM/dd HH");
                    // The aggregates mirror the five-minute query column for column, again with
                    // MAX for the counter at index 18. The H row therefore shows the counter level
                    // reached during the hour.
                    String selqry = "select ROUND(AVG([OutputPower]),2), ROUND(AVG([ACVolPhaseA]),2), ROUND(AVG([ACVolPhaseB]),2), ROUND(AVG([ACVolPhaseC]),2), ROUND(AVG([ACFrequency]),2)";
                    selqry += ", ROUND(AVG([ACOutputCurrentA]),2), ROUND(AVG([ACOutputCurrentB]),2), ROUND(AVG([ACOutputCurrentC]),2), ROUND(AVG([DC1InputVol]),2), ROUND(AVG([DC2InputVol]),2), ROUND(AVG([DC1InputCurrent]),2), ROUND(AVG([DC2InputCurrent]),2), ROUND(AVG([DCBusPositiveVol]),2)";
                    selqry += ", ROUND(AVG([DCBusNegativeVol]),2), ROUND(AVG([InternalTemper]),2), ROUND(AVG([HeatSinkTemper]),2), ROUND(AVG([InputPowerA]),2), ROUND(AVG([InputPowerB]),2), ROUND(MAX([TotalOutputPower]),2)";
                    selqry += ", ROUND(AVG([DC3InputVol]),2),ROUND(AVG([DC4InputVol]),2),ROUND(AVG([DC3InputCurrent]),2),ROUND(AVG([DC4InputCurrent]),2),ROUND(AVG([InputPowerC]),2),ROUND(AVG([InputPowerD]),2)";
                    selqry += " From " + MyTableName + " where ( DC1InputVol>0 OR DC2InputVol>0 OR DC3InputVol>0 OR DC4InputVol>0) and Format(Date, 'yyyy/mm/dd HH') = '" + sDt1 + "'";
                    // sDate, sDt1, selqry, adp and ds are declared again because the five-minute
                    // block's locals went out of scope with its braces. Only query and cmd are
                    // shared with the rest of the method.
                    OleDbDataAdapter adp = new OleDbDataAdapter(selqry, conn);
                    DataSet ds = new DataSet();
                    adp.Fill(ds, "MyTableName1");
                    query = "Insert Into [" + MyTableName + "H] ([Date],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]";
                    query += ",[DC3InputVol],[DC4InputVol],[DC3InputCurrent],[DC4InputCurrent],[InputPowerC],[InputPowerD]) ";
                    query += " Values(@date,@OutputPower,@ACVolPhaseA,@ACVolPhaseB,@ACVolPhaseC,@ACFrequency,@ACOutCurrA,@ACOutCurrB,@ACOutCurrC,@DCInputVolA,@DCInputVolB,@DCInputCurrA,@DCInputCurrB,@DCBusPosVol,@DCBusNegaVol,@InternalTemp,@HeatSinkTemp,@InputPowerA,@InputPowerB,@TotalOutPower";
                    query += ",@DCInputVolC,@DCInputVolD,@DCInputCurrC,@DCInputCurrD,@InputPowerC,@InputPowerD";
                    query += ")";
                    cmd = new OleDbCommand(query, conn);
                    cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
                    cmd.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseA", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseB", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseC", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@ACFrequency", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@ACOutCurrA", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@ACOutCurrB", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@ACOutCurrC", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@DCInputVolA", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@DCInputVolB", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@DCInputCurrA", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@DCInputCurrB", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@DCBusPosVol", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@DCBusNegaVol", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@InternalTemp", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@HeatSinkTemp", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@InputPowerA", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@InputPowerB", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@TotalOutPower", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@DCInputVolC", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@DCInputVolD", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@DCInputCurrC", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@DCInputCurrD", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@InputPowerC", OleDbType.Single));
                    cmd.Parameters.Add(new OleDbParameter("@InputPowerD", OleDbType.Single));
                    // The hourly row is stamped at the start of the hour it covers. Dt 14:00:00
                    // stores 13:00:00.
                    cmd.Parameters["@date"].Value = (Dt.AddHours(-1)).ToString("yyyy/MM/dd HH:00:00");
                    // 如果該值為空字串，則填入0
                    if (Convert.ToString(ds.Tables[0].Rows[0][0]) == "") cmd.Parameters["@OutputPower"].Value = 0;
                    else cmd.Parameters["@OutputPower"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][0]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][1]) == "") cmd.Parameters["@ACVolPhaseA"].Value = 0;
                    else cmd.Parameters["@ACVolPhaseA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][1]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][2]) == "") cmd.Parameters["@ACVolPhaseB"].Value = 0;
                    else cmd.Parameters["@ACVolPhaseB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][2]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][3]) == "") cmd.Parameters["@ACVolPhaseC"].Value = 0;
                    else cmd.Parameters["@ACVolPhaseC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][3]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][4]) == "") cmd.Parameters["@ACFrequency"].Value = 0;
                    else cmd.Parameters["@ACFrequency"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][4]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][5]) == "") cmd.Parameters["@ACOutCurrA"].Value = 0;
                    else cmd.Parameters["@ACOutCurrA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][5]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][6]) == "") cmd.Parameters["@ACOutCurrB"].Value = 0;
                    else cmd.Parameters["@ACOutCurrB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][6]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][7]) == "") cmd.Parameters["@ACOutCurrC"].Value = 0;
                    else cmd.Parameters["@ACOutCurrC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][7]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][8]) == "") cmd.Parameters["@DCInputVolA"].Value = 0;
                    else cmd.Parameters["@DCInputVolA"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][8]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][9]) == "") cmd.Parameters["@DCInputVolB"].Value = 0;
                    else cmd.Parameters["@DCInputVolB"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][9]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][10]) == "") cmd.Parameters["@DCInputCurrA"].Value = 0;
                    else cmd.Parameters["@DCInputCurrA"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][10]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][11]) == "") cmd.Parameters["@DCInputCurrB"].Value = 0;
                    else cmd.Parameters["@DCInputCurrB"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][11]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][12]) == "") cmd.Parameters["@DCBusPosVol"].Value = 0;
                    else cmd.Parameters["@DCBusPosVol"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][12]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][13]) == "") cmd.Parameters["@DCBusNegaVol"].Value = 0;
                    else cmd.Parameters["@DCBusNegaVol"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][13]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][14]) == "") cmd.Parameters["@InternalTemp"].Value = 0;
                    else cmd.Parameters["@InternalTemp"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][14]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][15]) == "") cmd.Parameters["@HeatSinkTemp"].Value = 0;
                    else cmd.Parameters["@HeatSinkTemp"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][15]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][16]) == "") cmd.Parameters["@InputPowerA"].Value = 0;
                    else cmd.Parameters["@InputPowerA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][16]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][17]) == "") cmd.Parameters["@InputPowerB"].Value = 0;
                    else cmd.Parameters["@InputPowerB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][17]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][18]) == "") cmd.Parameters["@TotalOutPower"].Value = 0;
                    else cmd.Parameters["@TotalOutPower"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][18]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][19]) == "") cmd.Parameters["@DCInputVolC"].Value = 0;
                    else cmd.Parameters["@DCInputVolC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][19]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][20]) == "") cmd.Parameters["@DCInputVolD"].Value = 0;
                    else cmd.Parameters["@DCInputVolD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][20]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][21]) == "") cmd.Parameters["@DCInputCurrC"].Value = 0;
                    else cmd.Parameters["@DCInputCurrC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][21]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][22]) == "") cmd.Parameters["@DCInputCurrD"].Value = 0;
                    else cmd.Parameters["@DCInputCurrD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][22]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][23]) == "") cmd.Parameters["@InputPowerC"].Value = 0;
                    else cmd.Parameters["@InputPowerC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][23]);
                    if (Convert.ToString(ds.Tables[0].Rows[0][24]) == "") cmd.Parameters["@InputPowerD"].Value = 0;
                    else cmd.Parameters["@InputPowerD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][24]);
                    try
                    {
                        // A failed hourly insert is ignored the same way, so the hourly energy
                        // figure is still recomputed afterwards.
                        cmd.ExecuteNonQuery();
                    }catch
                    {
                    }
                     

                    // 計算 Time 與 Total Output Power ，每1小時累積發電量
                    selqry = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\") as [Time]  ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM " + MyTableName;                                                
                    // For minute m, the label minute is int(round(m/60,2))*60. Minute 45 gives
                    // 0.75 and minute 59 gives 0.98, and both truncate to 0. The whole hour
                    // therefore forms a single group labelled ":00", and at most one row comes
                    // back.
                    selqry += " where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd HH') = '" + sDt1 + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\")";
                    adp = new OleDbDataAdapter(selqry, conn);
                    ds = new DataSet();
                    adp.Fill(ds, "MyTableName2");
                    try
                    {                                          
                       // With no producing rows in the hour, TotalOutputH falls back to 0 and
                       // TotalOutputTimeH keeps its old label.
                       TotalOutputTimeH = ds.Tables[0].Rows[0][0].ToString();
                       TotalOutputH = Convert.ToSingle(ds.Tables[0].Rows[0][1]);
                    }
                    catch
                    {
                        TotalOutputH = 0;
                        adp.Dispose();
                    }
                }
            
            // The connection is closed only when the method reaches this point. An exception from
            // a Fill call above leaves it open; the next call reuses it, because it opens only
            // when closed.
            if (conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
            // cmd refers to whichever command was assigned last: the per-second insert, or the M
            // or H insert when a roll-up ran in this call.
            cmd.Dispose();
        }

        // 存取每5分鐘一筆資料(電表資訊等各項資訊採用5分鐘內資料之平均值)
        public override void AddToBankM(DateTime Dtime, float TotalOutputValue)
        {
            // Unlike AddToBank, this method does not check that Dtime lies on a five-minute mark.
            // Dtime 10:17 averages the minutes 10:12 to 10:16 and stamps the row 10:12:00, so the
            // caller chooses the alignment.
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }

            // 平均電表等各項資訊採用5分鐘內資料
            DateTime sDate = Dtime;
            // AddMinutes works on the full DateTime, so Dtime 00:02 reaches back to 23:57 of the
            // previous day. The text window still works across the date change, because
            // "yyyy/MM/dd HH:mm" strings sort in time order.
            sDate = sDate.AddMinutes(-5);
            String sDt1 = sDate.ToString("yyyy/MM/dd HH:mm");
            sDate = Dtime;
            sDate = sDate.AddMinutes(-1);
            String sDt2 = sDate.ToString("yyyy/MM/dd HH:mm");
            // OutputPower is summed here, not averaged. Over a full five minutes of per-second
            // rows, this is roughly 300 readings added together. The energy counter column is
            // averaged rather than taken as a maximum.
            String selqry = "select ROUND(SUM([OutputPower]),2), ROUND(AVG([ACVolPhaseA]),2), ROUND(AVG([ACVolPhaseB]),2), ROUND(AVG([ACVolPhaseC]),2),ROUND(AVG([ACFrequency]),2)";
            selqry += ", ROUND(AVG([ACOutputCurrentA]),2), ROUND(AVG([ACOutputCurrentB]),2), ROUND(AVG([ACOutputCurrentC]),2), ROUND(AVG([DC1InputVol]),2), ROUND(AVG([DC2InputVol]),2), ROUND(AVG([DC1InputCurrent]),2), ROUND(AVG([DC2InputCurrent]),2), ROUND(AVG([DCBusPositiveVol]),2)";
            selqry += ", ROUND(AVG([DCBusNegativeVol]),2), ROUND(AVG([InternalTemper]),2), ROUND(AVG([HeatSinkTemper]),2), ROUND(AVG([InputPowerA]),2), ROUND(AVG([InputPowerB]),2), ROUND(AVG([TotalOutputPower]),2)";
            selqry += ", ROUND(AVG([DC3InputVol]),2),ROUND(AVG([DC4InputVol]),2),ROUND(AVG([DC3InputCurrent]),2),ROUND(AVG([DC4InputCurrent]),2),ROUND(AVG([InputPowerC]),2),ROUND(AVG([InputPowerD]),2)";
            // Same inclusive minute window as in AddToBank. For Dtime 10:15 it covers "10:10"
            // through "10:14", restricted to rows with some DC input voltage.
            selqry += " From " + MyTableName + " where ( DC1InputVol>0 OR DC2InputVol>0 OR DC3InputVol>0 OR DC4InputVol>0) and Format(Date, 'yyyy/mm/dd hh:MM') Between '" + sDt1 + "' and '" + sDt2 + "'";
            // The index order matches AddToBank's roll-up, except that index 0 is a SUM and index
            // 18 an AVG.
            OleDbDataAdapter adp = new OleDbDataAdapter(selqry, conn);
            DataSet ds = new DataSet();            
            // When no row in the window has any DC voltage, the aggregate still returns one row of
            // nulls. The null-to-zero tests below then store zeros throughout.
            adp.Fill(ds, "MyTableName");
            String query = "";
            // Five-minute rows from this method go to the table with the "M" suffix.
            query = "Insert Into [" + MyTableName + "M] ([Date],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]";
            query += ",[DC3InputVol],[DC4InputVol],[DC3InputCurrent],[DC4InputCurrent],[InputPowerC],[InputPowerD]) ";
            query += " Values(@date,@OutputPower,@ACVolPhaseA,@ACVolPhaseB,@ACVolPhaseC,@ACFrequency,@ACOutCurrA,@ACOutCurrB,@ACOutCurrC,@DCInputVolA,@DCInputVolB,@DCInputCurrA,@DCInputCurrB,@DCBusPosVol,@DCBusNegaVol,@InternalTemp,@HeatSinkTemp,@InputPowerA,@InputPowerB,@TotalOutPower";
            query += ",@DCInputVolC,@DCInputVolD,@DCInputCurrC,@DCInputCurrD,@InputPowerC,@InputPowerD";
            query += ")";
            // Twenty-six parameters are added in the same positional order as the Values list. The
            // first is the slot start time, and the rest follow the column list.
            OleDbCommand cmd = new OleDbCommand(query, conn);
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACFrequency", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACOutCurrA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACOutCurrB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACOutCurrC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCBusPosVol", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCBusNegaVol", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InternalTemp", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@HeatSinkTemp", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@TotalOutPower", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolD", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrD", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerD", OleDbType.Single));
            // Stamped at the start of the five-minute slot: Dtime 10:15 stores 10:10:00.
            cmd.Parameters["@date"].Value = (Dtime.AddMinutes(-5)).ToString("yyyy/MM/dd HH:mm:00");
          
            // 如果該值為空字串，則填入0
            if (Convert.ToString(ds.Tables[0].Rows[0][0]) == "") cmd.Parameters["@OutputPower"].Value = 0;
            else cmd.Parameters["@OutputPower"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][0]);
            if (Convert.ToString(ds.Tables[0].Rows[0][1]) == "") cmd.Parameters["@ACVolPhaseA"].Value = 0;
            else cmd.Parameters["@ACVolPhaseA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][1]);
            if (Convert.ToString(ds.Tables[0].Rows[0][2]) == "") cmd.Parameters["@ACVolPhaseB"].Value = 0;
            else cmd.Parameters["@ACVolPhaseB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][2]);
            if (Convert.ToString(ds.Tables[0].Rows[0][3]) == "") cmd.Parameters["@ACVolPhaseC"].Value = 0;
            else cmd.Parameters["@ACVolPhaseC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][3]);
            if (Convert.ToString(ds.Tables[0].Rows[0][4]) == "") cmd.Parameters["@ACFrequency"].Value = 0;
            else cmd.Parameters["@ACFrequency"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][4]);
            if (Convert.ToString(ds.Tables[0].Rows[0][5]) == "") cmd.Parameters["@ACOutCurrA"].Value = 0;
            else cmd.Parameters["@ACOutCurrA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][5]);
            if (Convert.ToString(ds.Tables[0].Rows[0][6]) == "") cmd.Parameters["@ACOutCurrB"].Value = 0;
            else cmd.Parameters["@ACOutCurrB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][6]);
            if (Convert.ToString(ds.Tables[0].Rows[0][7]) == "") cmd.Parameters["@ACOutCurrC"].Value = 0;
            else cmd.Parameters["@ACOutCurrC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][7]);
            if (Convert.ToString(ds.Tables[0].Rows[0][8]) == "") cmd.Parameters["@DCInputVolA"].Value = 0;
            else cmd.Parameters["@DCInputVolA"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][8]);
            if (Convert.ToString(ds.Tables[0].Rows[0][9]) == "") cmd.Parameters["@DCInputVolB"].Value = 0;
            else cmd.Parameters["@DCInputVolB"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][9]);
            if (Convert.ToString(ds.Tables[0].Rows[0][10]) == "") cmd.Parameters["@DCInputCurrA"].Value = 0;
            else cmd.Parameters["@DCInputCurrA"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][10]);
            if (Convert.ToString(ds.Tables[0].Rows[0][11]) == "") cmd.Parameters["@DCInputCurrB"].Value = 0;
            else cmd.Parameters["@DCInputCurrB"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][11]);
            if (Convert.ToString(ds.Tables[0].Rows[0][12]) == "") cmd.Parameters["@DCBusPosVol"].Value = 0;
            else cmd.Parameters["@DCBusPosVol"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][12]);
            if (Convert.ToString(ds.Tables[0].Rows[0][13]) == "") cmd.Parameters["@DCBusNegaVol"].Value = 0;
            else cmd.Parameters["@DCBusNegaVol"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][13]);
            if (Convert.ToString(ds.Tables[0].Rows[0][14]) == "") cmd.Parameters["@InternalTemp"].Value = 0;
            else cmd.Parameters["@InternalTemp"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][14]);
            if (Convert.ToString(ds.Tables[0].Rows[0][15]) == "") cmd.Parameters["@HeatSinkTemp"].Value = 0;
            else cmd.Parameters["@HeatSinkTemp"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][15]);
            if (Convert.ToString(ds.Tables[0].Rows[0][16]) == "") cmd.Parameters["@InputPowerA"].Value = 0;
            else cmd.Parameters["@InputPowerA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][16]);
            if (Convert.ToString(ds.Tables[0].Rows[0][17]) == "") cmd.Parameters["@InputPowerB"].Value = 0;
            else cmd.Parameters["@InputPowerB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][17]);
            // Here index 18 is the average counter level over the window rather than its maximum.
            // M rows written by this method and by AddToBank therefore hold different quantities
            // in TotalOutputPower.
            if (Convert.ToString(ds.Tables[0].Rows[0][18]) == "") cmd.Parameters["@TotalOutPower"].Value = 0;
            else cmd.Parameters["@TotalOutPower"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][18]);
            if (Convert.ToString(ds.Tables[0].Rows[0][19]) == "") cmd.Parameters["@DCInputVolC"].Value = 0;
            else cmd.Parameters["@DCInputVolC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][19]);
            if (Convert.ToString(ds.Tables[0].Rows[0][20]) == "") cmd.Parameters["@DCInputVolD"].Value = 0;
            else cmd.Parameters["@DCInputVolD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][20]);
            if (Convert.ToString(ds.Tables[0].Rows[0][21]) == "") cmd.Parameters["@DCInputCurrC"].Value = 0;
            else cmd.Parameters["@DCInputCurrC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][21]);
            if (Convert.ToString(ds.Tables[0].Rows[0][22]) == "") cmd.Parameters["@DCInputCurrD"].Value = 0;
            else cmd.Parameters["@DCInputCurrD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][22]);
            if (Convert.ToString(ds.Tables[0].Rows[0][23]) == "") cmd.Parameters["@InputPowerC"].Value = 0;
            else cmd.Parameters["@InputPowerC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][23]);
            if (Convert.ToString(ds.Tables[0].Rows[0][24]) == "") cmd.Parameters["@InputPowerD"].Value = 0;
            else cmd.Parameters["@InputPowerD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][24]);
            
            try
            {
             
              // A failed insert is ignored; the energy query below still runs.
              cmd.ExecuteNonQuery();
            }
            catch{} // 例外發電量 或 其他錯誤

            // 計算 Time 與 Total Output Power ，每5分鐘累積發電量 
            selqry = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',Date)/5,1))*5,\"00\") as [Time] ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM " + MyTableName;
            // When Dtime is not a multiple of five minutes, the window spans two labels. With
            // Dtime 10:17, minutes 12 to 14 group under 10 and minutes 15 and 16 under 15, which
            // gives two rows, and only Rows[0] is read below.
            selqry += " where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd hh:MM') Between '" + sDt1 + "' and '" + sDt2 + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/5,1))*5,\"00\")";
            adp = new OleDbDataAdapter(selqry, conn);
            ds = new DataSet();
            adp.Fill(ds, "MyTableName1");

            try
            {
                   // If no producing rows exist, the catch sets TotalOutputM to 0 and leaves the
                   // time label unchanged.
                   TotalOutputTimeM = ds.Tables[0].Rows[0][0].ToString();
                   TotalOutputM = Convert.ToSingle(ds.Tables[0].Rows[0][1]);
            }
            catch
            {
                TotalOutputM = 0;
            }
            finally
            {
                // The connection is closed in finally, but only for failures after this try. An
                // error in either Fill exits before this point with the connection still open.
                conn.Close();
                cmd.Dispose();
                adp.Dispose();
            }
            
        }

        // 以5分鐘當單位，計算絕對發電量
        public override float CalABSTotalOutM(DateTime Dtime)
        {
            // Returns the counter rise over the same five-minute window, without writing anything.
            // For a counter going from 1200 to 1203 inside the window, this gives 3.
            DateTime sDate = Dtime;
            // The window bounds use the same arithmetic as AddToBankM: from five minutes back to
            // one minute back, both at minute resolution and inclusive.
            sDate = sDate.AddMinutes(-5);
            String sDt1 = sDate.ToString("yyyy/MM/dd HH:mm");
            sDate = Dtime;
            sDate = sDate.AddMinutes(-1);
            String sDt2 = sDate.ToString("yyyy/MM/dd HH:mm");
           // Only column 1 of the first row, the counter rise, is used. The Time label column is
           // computed but not read.
           String selqry = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',Date)/5,1))*5,\"00\") as [Time] ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM " + MyTableName;
           selqry += " where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd hh:MM') Between '" + sDt1 + "' and '" + sDt2 + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/5,1))*5,\"00\")";
           if (conn.State == ConnectionState.Closed)
           {
               conn.Open();
            }
              // The query runs outside the try, so a database error propagates to the caller
              // without closing the connection.
              OleDbDataAdapter adp = new OleDbDataAdapter(selqry, conn);           
              DataSet ds = new DataSet();
              adp.Fill(ds, "MyTableName");
              float total = 0;
              try
             {
                    // No producing rows means no result row; the result is then 0 rather than an
                    // exception.
                    total = Convert.ToSingle(ds.Tables[0].Rows[0][1]);                
              }
              catch
              {
                    total = 0;
              }
                finally
                {
                    // Closing here on both the success path and the empty-result path leaves conn
                    // closed after each normal call, so the next storage method reopens it.
                    conn.Close();
                    adp.Dispose();
                }
                // A window with only one producing row also returns 0, because Max and Min are
                // then the same reading.
                return total;
        }

        // 每一小時紀錄資料一次
        public override void AddToBankH(DateTime Dtime, float TotalOutputValue)
        {
            // Like AddToBankM, this method does not need an on-the-hour Dtime. Dtime 14:35 still
            // selects hour 13 and stamps the row 13:00:00.
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }


            // 平均電表等各項資訊採用1小時內資料
            DateTime sDate = Dtime;
           sDate = sDate.AddHours(-1);
           String sDt1 = sDate.ToString("yyyy/MM/dd HH");
            // OutputPower is summed and the energy counter averaged, matching AddToBankM rather
            // than the hourly block in AddToBank.
            String selqry = "select ROUND(SUM([OutputPower]),2), ROUND(AVG([ACVolPhaseA]),2), ROUND(AVG([ACVolPhaseB]),2), ROUND(AVG([ACVolPhaseC]),2), ROUND(AVG([ACFrequency]),2)";
            selqry += ", ROUND(AVG([ACOutputCurrentA]),2), ROUND(AVG([ACOutputCurrentB]),2), ROUND(AVG([ACOutputCurrentC]),2), ROUND(AVG([DC1InputVol]),2), ROUND(AVG([DC2InputVol]),2), ROUND(AVG([DC1InputCurrent]),2), ROUND(AVG([DC2InputCurrent]),2), ROUND(AVG([DCBusPositiveVol]),2)";
            selqry += ", ROUND(AVG([DCBusNegativeVol]),2), ROUND(AVG([InternalTemper]),2), ROUND(AVG([HeatSinkTemper]),2), ROUND(AVG([InputPowerA]),2), ROUND(AVG([InputPowerB]),2), ROUND(AVG([TotalOutputPower]),2)";
            selqry += ", ROUND(AVG([DC3InputVol]),2),ROUND(AVG([DC4InputVol]),2),ROUND(AVG([DC3InputCurrent]),2),ROUND(AVG([DC4InputCurrent]),2),ROUND(AVG([InputPowerC]),2),ROUND(AVG([InputPowerD]),2)";
            // Selects the whole previous clock hour by its hour text. Dtime 14:00 covers every row
            // in hour 13 that has some DC input voltage.
            selqry += " From " + MyTableName + " where ( DC1InputVol>0 OR DC2InputVol>0 OR DC3InputVol>0 OR DC4InputVol>0) and Format(Date, 'yyyy/mm/dd HH') = '" + sDt1 + "'";
            OleDbDataAdapter adp = new OleDbDataAdapter(selqry, conn);
            DataSet ds = new DataSet();            
            adp.Fill(ds, "MyTableName1");
            String query = "";
            // No check is made for an existing row of the same hour. Calling this method and
            // AddToBank's hourly block for the same hour inserts twice, unless the H table itself
            // refuses the second row.
            query = "Insert Into [" + MyTableName + "H] ([Date],[OutputPower],[ACVolPhaseA],[ACVolPhaseB],[ACVolPhaseC],[ACFrequency],[ACOutputCurrentA],[ACOutputCurrentB],[ACOutputCurrentC],[DC1InputVol],[DC2InputVol],[DC1InputCurrent],[DC2InputCurrent],[DCBusPositiveVol],[DCBusNegativeVol],[InternalTemper],[HeatSinkTemper],[InputPowerA],[InputPowerB],[TotalOutputPower]";
            query += ",[DC3InputVol],[DC4InputVol],[DC3InputCurrent],[DC4InputCurrent],[InputPowerC],[InputPowerD]) ";
            query += "Values(@date,@OutputPower,@ACVolPhaseA,@ACVolPhaseB,@ACVolPhaseC,@ACFrequency,@ACOutCurrA,@ACOutCurrB,@ACOutCurrC,@DCInputVolA,@DCInputVolB,@DCInputCurrA,@DCInputCurrB,@DCBusPosVol,@DCBusNegaVol,@InternalTemp,@HeatSinkTemp,@InputPowerA,@InputPowerB,@TotalOutPower";
            query += ", @DCInputVolC,@DCInputVolD,@DCInputCurrC,@DCInputCurrD,@InputPowerC,@InputPowerD";
            query += ")";
            // The parameters are positional, so their count and order must match the 26
            // placeholders, with the six C/D entries last.
            OleDbCommand cmd = new OleDbCommand(query, conn);
            cmd.Parameters.Add(new OleDbParameter("@date", OleDbType.DBTimeStamp));
            cmd.Parameters.Add(new OleDbParameter("@OutputPower", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACVolPhaseC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACFrequency", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACOutCurrA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACOutCurrB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@ACOutCurrC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCBusPosVol", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCBusNegaVol", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InternalTemp", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@HeatSinkTemp", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerA", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerB", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@TotalOutPower", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputVolD", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@DCInputCurrD", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerC", OleDbType.Single));
            cmd.Parameters.Add(new OleDbParameter("@InputPowerD", OleDbType.Single));
            // Stamped at the start of the covered hour: Dtime 14:00 stores 13:00:00.
            cmd.Parameters["@date"].Value = (Dtime.AddHours(-1)).ToString("yyyy/MM/dd HH:00:00");
            // 如果該值為空字串，則填入0
            if (Convert.ToString(ds.Tables[0].Rows[0][0]) == "") cmd.Parameters["@OutputPower"].Value = 0;
            else cmd.Parameters["@OutputPower"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][0]);
            if (Convert.ToString(ds.Tables[0].Rows[0][1]) == "") cmd.Parameters["@ACVolPhaseA"].Value = 0;
            else cmd.Parameters["@ACVolPhaseA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][1]);
            if (Convert.ToString(ds.Tables[0].Rows[0][2]) == "") cmd.Parameters["@ACVolPhaseB"].Value = 0;
            else cmd.Parameters["@ACVolPhaseB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][2]);
            if (Convert.ToString(ds.Tables[0].Rows[0][3]) == "") cmd.Parameters["@ACVolPhaseC"].Value = 0;
            else cmd.Parameters["@ACVolPhaseC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][3]);
            if (Convert.ToString(ds.Tables[0].Rows[0][4]) == "") cmd.Parameters["@ACFrequency"].Value = 0;
            else cmd.Parameters["@ACFrequency"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][4]);
            if (Convert.ToString(ds.Tables[0].Rows[0][5]) == "") cmd.Parameters["@ACOutCurrA"].Value = 0;
            else cmd.Parameters["@ACOutCurrA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][5]);
            if (Convert.ToString(ds.Tables[0].Rows[0][6]) == "") cmd.Parameters["@ACOutCurrB"].Value = 0;
            else cmd.Parameters["@ACOutCurrB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][6]);
            if (Convert.ToString(ds.Tables[0].Rows[0][7]) == "") cmd.Parameters["@ACOutCurrC"].Value = 0;
            else cmd.Parameters["@ACOutCurrC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][7]);
            if (Convert.ToString(ds.Tables[0].Rows[0][8]) == "") cmd.Parameters["@DCInputVolA"].Value = 0;
            else cmd.Parameters["@DCInputVolA"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][8]);
            if (Convert.ToString(ds.Tables[0].Rows[0][9]) == "") cmd.Parameters["@DCInputVolB"].Value = 0;
            else cmd.Parameters["@DCInputVolB"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][9]);
            if (Convert.ToString(ds.Tables[0].Rows[0][10]) == "") cmd.Parameters["@DCInputCurrA"].Value = 0;
            else cmd.Parameters["@DCInputCurrA"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][10]);
            if (Convert.ToString(ds.Tables[0].Rows[0][11]) == "") cmd.Parameters["@DCInputCurrB"].Value = 0;
            else cmd.Parameters["@DCInputCurrB"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][11]);
            if (Convert.ToString(ds.Tables[0].Rows[0][12]) == "") cmd.Parameters["@DCBusPosVol"].Value = 0;
            else cmd.Parameters["@DCBusPosVol"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][12]);
            if (Convert.ToString(ds.Tables[0].Rows[0][13]) == "") cmd.Parameters["@DCBusNegaVol"].Value = 0;
            else cmd.Parameters["@DCBusNegaVol"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][13]);
            if (Convert.ToString(ds.Tables[0].Rows[0][14]) == "") cmd.Parameters["@InternalTemp"].Value = 0;
            else cmd.Parameters["@InternalTemp"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][14]);
            if (Convert.ToString(ds.Tables[0].Rows[0][15]) == "") cmd.Parameters["@HeatSinkTemp"].Value = 0;
            else cmd.Parameters["@HeatSinkTemp"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][15]);
            if (Convert.ToString(ds.Tables[0].Rows[0][16]) == "") cmd.Parameters["@InputPowerA"].Value = 0;
            else cmd.Parameters["@InputPowerA"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][16]);
            if (Convert.ToString(ds.Tables[0].Rows[0][17]) == "") cmd.Parameters["@InputPowerB"].Value = 0;
            else cmd.Parameters["@InputPowerB"].Value = Convert.ToSingle(ds.Tables[0].Rows[0][17]);
            // As in AddToBankM, index 18 is the average counter level and index 0 the summed
            // output power.
            if (Convert.ToString(ds.Tables[0].Rows[0][18]) == "") cmd.Parameters["@TotalOutPower"].Value = 0;
            else cmd.Parameters["@TotalOutPower"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][18]);
            if (Convert.ToString(ds.Tables[0].Rows[0][19]) == "") cmd.Parameters["@DCInputVolC"].Value = 0;
            else cmd.Parameters["@DCInputVolC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][19]);
            if (Convert.ToString(ds.Tables[0].Rows[0][20]) == "") cmd.Parameters["@DCInputVolD"].Value = 0;
            else cmd.Parameters["@DCInputVolD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][20]);
            if (Convert.ToString(ds.Tables[0].Rows[0][21]) == "") cmd.Parameters["@DCInputCurrC"].Value = 0;
            else cmd.Parameters["@DCInputCurrC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][21]);
            if (Convert.ToString(ds.Tables[0].Rows[0][22]) == "") cmd.Parameters["@DCInputCurrD"].Value = 0;
            else cmd.Parameters["@DCInputCurrD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][22]);
            if (Convert.ToString(ds.Tables[0].Rows[0][23]) == "") cmd.Parameters["@InputPowerC"].Value = 0;
            else cmd.Parameters["@InputPowerC"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][23]);
            if (Convert.ToString(ds.Tables[0].Rows[0][24]) == "") cmd.Parameters["@InputPowerD"].Value = 0;
            else cmd.Parameters["@InputPowerD"].Value = Convert.ToDouble(ds.Tables[0].Rows[0][24]);

            try
            {
                // A failed hourly insert is swallowed, so the totals below are still refreshed.
                cmd.ExecuteNonQuery();
            }
            catch{} // 例外 發電量 或 其他錯誤
         
              // One group per hour, because minute/60 rounds down to 0 for minutes 0 to 59. The
              // value is the counter's Max - Min among producing rows.
              selqry = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\") as [Time]  ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM " + MyTableName;
              // This is the same grouped hourly query as in AddToBank. It filters on OutputPower
              // above zero, not on input voltage, so it can select fewer rows than the averages
              // above.
              selqry += " where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd HH') = '" + sDt1 + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\")";
              adp = new OleDbDataAdapter(selqry, conn);
             ds = new DataSet();
              adp.Fill(ds, "MyTableName2");
             try
             {
                   // With no producing rows, TotalOutputH becomes 0 and TotalOutputTimeH keeps its
                   // earlier label.
                   TotalOutputTimeH = ds.Tables[0].Rows[0][0].ToString();
                   TotalOutputH = Convert.ToSingle(ds.Tables[0].Rows[0][1]);
             }
             catch
             {
                TotalOutputH = 0;
             }
             finally
              {
                // conn is closed here after the hourly energy query, whether or not that query
                // returned a row.
                conn.Close();
                cmd.Dispose();
                adp.Dispose();
              }
           
          
        }

        // 以1小時當單位，計算絕對發電量
        public override float CalABSTotalOutH(DateTime Dtime)
        {
            // Covers the previous clock hour. Dtime 14:00 reads hour 13 and returns the counter
            // rise, or 0 if nothing was produced.
            DateTime sDate = Dtime;
            // AddHours(-1) also handles midnight: Dtime 00:00 on one day selects hour 23 of the
            // previous day.
            sDate = sDate.AddHours(-1);
            String sDt1 = sDate.ToString("yyyy/MM/dd HH");
            String selqry = "select Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\") as [Time]  ,(Max([TotalOutputPower])-Min([TotalOutputPower]) ) as [Total Output Power (Kwh)] FROM " + MyTableName;
            selqry += " where ( [OutputPower] >0) and Format(Date, 'yyyy/mm/dd HH') = '" + sDt1 + "' Group by Format(Date, \"yyyy/mm/dd HH\")&\":\"& Format(int(round(datepart('n',date)/60,2))*60,\"00\")";
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
             // A Fill error propagates without reaching the finally that closes the connection.
             OleDbDataAdapter adp = new OleDbDataAdapter(selqry, conn);
              DataSet ds = new DataSet();
              adp.Fill(ds, "MyTableName2");
              float total = 0;
              try
              {
                      // With no producing rows in the hour, Rows[0] does not exist and the index
                      // throws. The catch turns that case into 0.
                      total = Convert.ToSingle(ds.Tables[0].Rows[0][1]);                    
              }
              catch
              {
                  total = 0;
              }
                finally
                {
                    conn.Close();
                    adp.Dispose();
                }
              return total;
          
        }

        // 每秒接收資料
        public override void ReceiveToData(float[] Receive)
        {
            // A null frame is skipped and the previous readings stay in place. Any non-null array
            // must have at least 52 elements, because indexes up to 51 are read.
            if (Receive == null) return;
            // Scale factors follow the frame layout: power fields are divided by 100, currents and
            // frequency by 10, and voltages and temperatures are taken as sent. For example, 523
            // in slot 0 gives 5.23, and 602 in slot 6 gives 60.2.
            OutputPower = Receive[0] /100;
            // The phase voltages are stored unscaled: slots 1 and 2 for phases A and B, and slot
            // 30 for phase C. The phase currents come from slots 4, 5 and 33, each divided by 10.
            ACVolA = Receive[1];
            ACVolB = Receive[2];
            ACVolC = Receive[30];
            ACFrequency = Receive[6] / 10;
            ACOutCurrA = Receive[4]/10;
            ACOutCurrB = Receive[5]/10;
            ACOutCurrC = Receive[33]/10;
            // The first two DC inputs read their voltages unscaled from slots 11 and 12, and their
            // currents from slots 13 and 14 divided by 10, so a raw 87 becomes 8.7.
            DCInputVolA = Receive[11];
            DCInputVolB = Receive[12];
            DCInputCurrA = Receive[13]/10;
            DCInputCurrB = Receive[14]/10;
            DCBusPosVol = Receive[7];
            DCBusNegaVol = Receive[8];
            // Stores the raw temperature word; the signed conversion happens when the property is
            // read, including when AddToBank writes it.
            InternalTemp = Receive[9];
            HeatSinkTemp = Receive[10];
            // The per-input powers share the divide-by-100 scale of OutputPower, so a raw 250 in
            // slot 15 gives 2.5.
            InputPowerA = Receive[15] / 100;
            InputPowerB = Receive[16] / 100;
            // The third and fourth inputs follow the same scales as the first two. Voltages are
            // taken raw from slots 46 and 47, currents from 48 and 49 divided by 10, and powers
            // from 50 and 51 divided by 100.
            DCInputVolC = Receive[46];
            DCInputVolD = Receive[47];
            DCInputCurrC = Receive[48]/10;
            DCInputCurrD = Receive[49]/10;
            InputPowerC = Receive[50]/100;
            InputPowerD = Receive[51]/100;

            // 更新總發電量
            Single TOPMax = Receive[17] * 65536 + Receive[18];
            // Keeping the maximum lets the Max-Min energy queries work on a counter that never
            // steps backwards within this instance.
            if (TotalOutPower < TOPMax)
            {
                // TOPMax joins slots 17 and 18 as high and low 16-bit words: 2 and 1000 give 2 *
                // 65536 + 1000 = 132072. A float holds whole numbers exactly only up to 16777216,
                // so larger counter readings are kept at the nearest value a float can represent.
                TotalOutPower = TOPMax;
            }
        }

        // 非定時送出資料
        public void ReceiveTotalOutputPower(int TOPData)
        {
            // Unlike ReceiveToData, this assigns directly, so it can lower TotalOutPower. Later
            // readings are again compared against this value.
            TotalOutPower = TOPData;
        }

        // 清除資料，將數值初始化
        public void ClearData()
        {
            // Resets only the first eighteen readings. TotalOutPower, the C/D inputs and the M/H
            // totals keep their values, so the rising-only rule for the energy counter survives a
            // clear.
            M_OutputPower = 0;
            M_ACVolA = 0;
            M_ACVolB = 0;
            M_ACVolC = 0;
            M_ACFrequency = 0;
            M_ACOutCurrA = 0;
            M_ACOutCurrB = 0;
            M_ACOutCurrC = 0;
            M_DCInputVolA = 0;
            M_DCInputVolB = 0;
            M_DCInputCurrA = 0;
            M_DCInputCurrB = 0;
            M_DCBusPosVol = 0;
            M_DCBusNegaVol = 0;
            // Zeroing the raw temperature words makes both temperature properties read 0, because
            // 0 is below the 32768 threshold.
            M_InternalTemp = 0;
            M_HeatSinkTemp = 0;
            M_InputPowerA = 0;
            M_InputPowerB = 0;
        }


    }
}
