using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using DataOBJ;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataOBJ.Tests
{
    /// <summary>The database beside the tests, emptied once per run, and frames to feed it.</summary>
    internal static class Db
    {
        private static readonly string File = Path.Combine(AppContext.BaseDirectory, "InverterData.accdb");

        static Db()
        {
            System.IO.File.Delete(File);
        }

        public static InverterDataType Unit(int index)
        {
            return new InverterDataType(index, 1);
        }

        /// <summary>Every row of a table, with its Date formatted to the second.</summary>
        public static DataRow[] Rows(string table)
        {
            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + File))
            {
                DataSet ds = new DataSet();
                new OleDbDataAdapter("select Format([Date], 'yyyy/mm/dd hh:mm:ss') as [Time], * from [" + table + "] order by [Date]", conn).Fill(ds, "rows");
                return ds.Tables[0].Rows.Cast<DataRow>().ToArray();
            }
        }

        /// <summary>A frame with the output power in kW, the energy counter and DC input 1's voltage.</summary>
        public static float[] Frame(float powerKw, float counter, float dcVolt = 350)
        {
            float[] frame = new float[52];
            frame[0] = powerKw * 100;
            frame[11] = dcVolt;
            frame[18] = counter;
            return frame;
        }

        public static void Store(InverterDataType unit, string time, float[] frame)
        {
            unit.ReceiveToData(frame);
            unit.AddToBank(DateTime.Parse(time, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
