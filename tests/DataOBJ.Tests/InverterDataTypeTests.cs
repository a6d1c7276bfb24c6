/*
 * Exercises InverterDataType end to end: frames go in through ReceiveToData, rows are stored with
 * AddToBank or the M and H methods, and the Db helper reads the tables back. Each test uses its
 * own unit index, so its Inverter1_N tables are its own, while AllEvent is shared by every unit.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace DataOBJ.Tests
{
    public class InverterDataTypeTests
    {
        [Fact]
        public void ReceiveToData_ScalesTheFrameAndSignsTemperatures()
        {
            InverterDataType unit = Db.Unit(1);
            float[] frame = new float[52];
            // The asserts below show the scaling of these raw values: 523 / 100 = 5.23 kW, 123 /
            // 10 = 12.3 A, 602 / 10 = 60.2 Hz, 1050 / 100 = 10.5 and 45 / 10 = 4.5.
            frame[0] = 523;
            frame[1] = 230;
            frame[4] = 123;
            frame[6] = 602;
            frame[9] = 65526;
            frame[10] = 25;
            frame[15] = 1050;
            frame[17] = 1;
            frame[18] = 2;
            frame[33] = 45;
            frame[51] = 200;
            unit.ReceiveToData(frame);
            Assert.Equal(5.23f, unit.OutputPower);
            Assert.Equal(230f, unit.ACVolA);
            Assert.Equal(12.3f, unit.ACOutCurrA);
            Assert.Equal(60.2f, unit.ACFrequency);
            // 65526 read as a signed 16-bit value is 65526 - 65536 = -10.
            Assert.Equal(-10f, unit.InternalTemp);
            Assert.Equal(25f, unit.HeatSinkTemp);
            Assert.Equal(10.5f, unit.InputPowerA);
            Assert.Equal(4.5f, unit.ACOutCurrC);
            Assert.Equal(2f, unit.InputPowerD);
            // The energy counter spans two words: 1 * 65536 + 2 = 65538.
            Assert.Equal(65538f, unit.TotalOutPower);
        }

        [Fact]
        public void EnergyCounter_NeverStepsBackUntilSetAndSurvivesClearData()
        {
            InverterDataType unit = Db.Unit(2);
            unit.ReceiveToData(Db.Frame(4, 100));
            // A counter of 90 after 100 is ignored, while this frame's power of 5 kW is still
            // taken; the null frame then changes nothing.
            unit.ReceiveToData(Db.Frame(5, 90));
            Assert.Equal(100f, unit.TotalOutPower);
            unit.ReceiveToData(null);
            Assert.Equal(5f, unit.OutputPower);
            // ReceiveTotalOutputPower can set the counter lower; ClearData then zeroes the
            // readings but keeps the counter.
            unit.ReceiveTotalOutputPower(50);
            Assert.Equal(50f, unit.TotalOutPower);
            unit.ClearData();
            Assert.Equal(0f, unit.OutputPower);
            Assert.Equal(0f, unit.DCInputVolA);
            Assert.Equal(50f, unit.TotalOutPower);
        }

        [Fact]
        public void AddToBank_StoresRowsAndTheFiveMinuteAndHourlyAggregates()
        {
            InverterDataType unit = Db.Unit(3);
            for (int minute = 10; minute < 15; minute++)
            {
                // Minutes 10 to 14 carry 1 to 5 kW and counters 100 to 104. The 10:15 row closes
                // that window: energy 104 - 100 = 4, average (1 + 2 + 3 + 4 + 5) / 5 = 3.
                Db.Store(unit, "2026/12/14 10:" + minute + ":00", Db.Frame(minute - 9, 90 + minute));
            }
            Db.Store(unit, "2026/12/14 10:15:00", Db.Frame(6, 105));
            Assert.Equal("2026/12/14 10:10", unit.TotalOutputTimeM);
            Assert.Equal(4f, unit.TotalOutputM);
            var five = Db.Rows("Inverter1_3M").Last();
            Assert.Equal("2026/12/14 10:10:00", five["Time"]);
            Assert.Equal(3.0, Convert.ToDouble(five["OutputPower"]));
            Assert.Equal(104.0, Convert.ToDouble(five["TotalOutputPower"]));
            // No hour has ended yet, so the hourly table stays empty.
            Assert.Empty(Db.Rows("Inverter1_3H"));

            // 11:00 closes the hour labelled 10:00, whose counters run from 100 to 105, giving 5.
            // The seven per-second rows are the five above, 10:15 and 11:00.
            Db.Store(unit, "2026/12/14 11:00:00", Db.Frame(6, 106));
            Assert.Equal("2026/12/14 10:00", unit.TotalOutputTimeH);
            Assert.Equal(5f, unit.TotalOutputH);
            Assert.Equal(new[] { "2026/12/14 10:00:00" }, Db.Rows("Inverter1_3H").Select(r => r["Time"]));
            Assert.Equal(7, Db.Rows("Inverter1_3").Length);
        }

        [Fact]
        public void AddToBankMAndH_StoreRowsAndTotals_CalABSReturnsTheRise()
        {
            InverterDataType unit = Db.Unit(4);
            Db.Store(unit, "2026/12/14 10:10:30", Db.Frame(2, 200));
            Db.Store(unit, "2026/12/14 10:12:30", Db.Frame(2, 203));
            Db.Store(unit, "2026/12/14 10:14:30", Db.Frame(2, 207));
            DateTime mark = new DateTime(2026, 12, 14, 10, 15, 0);
            // The window before 10:15 holds counters 200 to 207, so the rise is 7.
            unit.AddToBankM(mark, 0);
            Assert.Equal(7f, unit.TotalOutputM);
            Assert.Equal(7f, unit.CalABSTotalOutM(mark));
            Assert.Equal(6.0, Convert.ToDouble(Db.Rows("Inverter1_4M").Single()["OutputPower"]));
            Assert.Equal(0f, unit.CalABSTotalOutM(mark.AddMinutes(5)));

            DateTime hour = new DateTime(2026, 12, 14, 11, 0, 0);
            unit.AddToBankH(hour, 0);
            Assert.Equal(7f, unit.TotalOutputH);
            // The hourly total is labelled with the hour it covers, one hour before the mark.
            Assert.Equal("2026/12/14 10:00", unit.TotalOutputTimeH);
            Assert.Equal(7f, unit.CalABSTotalOutH(hour));
            Assert.Equal("2026/12/14 10:00:00", Db.Rows("Inverter1_4H").Single()["Time"]);
            Assert.Equal(0f, unit.CalABSTotalOutH(hour.AddHours(1)));
        }

        [Fact]
        public void FiveMinuteWindow_TakesMinutesOneToFiveBackAndOnlyProducingRowsForEnergy()
        {
            InverterDataType unit = Db.Unit(5);
            Db.Store(unit, "2026/12/14 10:09:59", Db.Frame(9, 1000));
            Db.Store(unit, "2026/12/14 10:10:00", Db.Frame(3, 1010));
            Db.Store(unit, "2026/12/14 10:12:00", Db.Frame(6, 1015));
            // With DC input voltage 0 this row is left out of the averages: (3 + 6 + 0) / 3 = 3,
            // with the 10:14:59 row counted.
            Db.Store(unit, "2026/12/14 10:13:00", Db.Frame(8, 1015, 0));
            Db.Store(unit, "2026/12/14 10:14:59", Db.Frame(0, 1020));
            Db.Store(unit, "2026/12/14 10:15:00", Db.Frame(9, 1100));
            // Energy: 10:10:00 to 10:12:00; the idle 10:14:59 row, 10:09:59 and 10:15:00 are out.
            Assert.Equal(5f, unit.TotalOutputM);
            // Averages: rows with some DC input voltage in minutes 10 to 14.
            Assert.Equal(3.0, Convert.ToDouble(Db.Rows("Inverter1_5M").Last()["OutputPower"]));
        }

        [Fact]
        public void AddEventToBank_StoresIndexAndStatusTogether()
        {
            Db.Unit(7).AddEventToBank("Fault", "Unit seven", 3, "ON");
            var row = Db.Rows("AllEvent").Single(r => (string)r["MachineName"] == "Unit seven");
            Assert.Equal("Fault", row["EventType"]);
            // Index and status share the EventIndex column, joined by a comma; the Date is the
            // time of the call.
            Assert.Equal("3,ON", row["EventIndex"]);
            Assert.StartsWith(DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), (string)row["Time"]);
        }

        [Fact]
        public void ClearDBData_DeletesRowsBeforeTheCutoffDayFromEveryTable()
        {
            InverterDataType unit = Db.Unit(6);
            foreach (int daysBack in new[] { 31, 30 })
            {
                unit.ReceiveToData(Db.Frame(2, 40 - daysBack));
                // Noon is a whole hour, so the five-minute and hourly tables also get rows for
                // these days.
                unit.AddToBank(DateTime.Today.AddDays(-daysBack).AddHours(12));
            }
            unit.AddEventToBank("Fault", "Unit six", 1, "OFF");
            string cutoff = DateTime.Today.AddDays(-30).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

            // A retention that is not a number throws before any row is deleted.
            Assert.Throws<FormatException>(() => unit.ClearDBData("thirty"));
            Assert.Equal(2, Db.Rows("Inverter1_6").Length);
            // 30 keeps rows from the day 30 days back onward, so only that day's rows remain in
            // each of the three tables, and today's event survives.
            unit.ClearDBData("30");
            foreach (string table in new[] { "Inverter1_6", "Inverter1_6M", "Inverter1_6H" })
            {
                Assert.All(Db.Rows(table), r => Assert.StartsWith(cutoff, (string)r["Time"]));
                Assert.NotEmpty(Db.Rows(table));
            }
            Assert.Contains(Db.Rows("AllEvent"), r => (string)r["MachineName"] == "Unit six");
            // -1 moves the cutoff to tomorrow, which clears today's events of every unit from
            // AllEvent.
            unit.ClearDBData("-1");
            Assert.Empty(Db.Rows("AllEvent"));
        }
    }
}
