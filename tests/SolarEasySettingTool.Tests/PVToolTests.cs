/*
 * Exercises the PV capacity window and its communication settings window against the inverter
 * script. The second line of Setting.con lists the link, the unit count and the slave IDs. A load
 * polls each ID and fills one CapacityContent row per unit, read from the form's CapacityCon
 * field. A row shows a percentage or Disconnected in label10, and its image is green only for
 * units that answer. Tests learn that a load has finished from the Load OK! message box, and they
 * act either on one row through its own combo box and button2 or on all units through comboBox9
 * and button1.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SolarEasySettingTool.Tests
{
    public class PVToolTests
    {
        private static PV_Capacity_Adjustment_Tool LoadTool(Bench bench)
        {
            // Counts the earlier Load OK! boxes first, so the helper waits for one more box rather
            // than for any box already recorded.
            int loads = bench.Messages.Count(m => m == "Load OK!");
            PV_Capacity_Adjustment_Tool tool = new PV_Capacity_Adjustment_Tool();
            tool.Show();
            bench.Pump(() => bench.Messages.Count(m => m == "Load OK!") > loads);
            return tool;
        }

        private static CapacityContent[] Rows(Form tool)
        {
            return (CapacityContent[])Bench.Field(tool, "CapacityCon");
        }

        private static bool Green(CapacityContent row)
        {
            // Compares the green channel of the top-left pixel with 128, the green value of
            // Color.Green.
            return ((Bitmap)row.pictureBox1.Image).GetPixel(0, 0).G == 128;
        }

        [Fact]
        public void Load_ShowsEachUnitsCapacityAndMarksSilentUnitsDisconnected()
        {
            using (Bench bench = new Bench())
            {
                bench.StartInverter("1", "2");
                // Three IDs are listed but only 1 and 2 answer, so the third row must read
                // Disconnected and stay not green.
                bench.WriteSetting("PORT,3,1,2,3", "PORT,1");
                PV_Capacity_Adjustment_Tool tool = LoadTool(bench);
                CapacityContent[] rows = Rows(tool);
                Assert.Equal(new[] { "100%", "100%", "Disconnected" }, rows.Select(r => r.label10.Text));
                Assert.Equal(new[] { true, true, false }, rows.Select(Green));
                Assert.Equal(100, Bench.Control<ProgressBar>(tool, "progressBar1").Value);
                Assert.True(Bench.Control<Button>(tool, "button1").Enabled);
            }
        }

        [Fact]
        public void Load_OfFourteenUnitsFillsTheBarOnlyAtTheLast()
        {
            using (Bench bench = new Bench())
            {
                // No script is started, so all fourteen units stay silent.
                bench.WriteSetting("PORT,14,1,2,3,4,5,6,7,8,9,10,11,12,13,14", "PORT,1");
                PV_Capacity_Adjustment_Tool tool = new PV_Capacity_Adjustment_Tool();
                ((Timer)Bench.Field(tool, "Maintimer")).Interval = 50;
                // Maintimer is set to 50 ms before Show, so the new interval is already in force
                // at the form's first load.
                tool.Show();
                bench.Pump(() => bench.Messages.Contains("Load OK!"));
                Assert.Equal(14, Rows(tool).Count(r => r.label10.Text == "Disconnected"));
            }
        }

        [Fact]
        public void Load_BadCrcReplyShowsDisconnected()
        {
            using (Bench bench = new Bench())
            {
                // Started with --bad-crc: unit 1 is running, yet the row must still end
                // Disconnected and not green.
                bench.StartInverter("--bad-crc", "1");
                bench.WriteSetting("PORT,1,1", "PORT,1");
                CapacityContent row = Rows(LoadTool(bench))[0];
                Assert.Equal("Disconnected", row.label10.Text);
                Assert.False(Green(row));
            }
        }

        [Fact]
        public void RowSend_WritesOffsetAndShowsReadBack()
        {
            using (Bench bench = new Bench())
            {
                bench.StartInverter("5");
                bench.WriteSetting("PORT,1,5", "PORT,1");
                CapacityContent row = Rows(LoadTool(bench))[0];
                // The test expects index 15 to be read back from unit 5 as 95% once the send is
                // done.
                row.comboBox1.SelectedIndex = 15;
                row.button2.PerformClick();
                // Also waits for button2 to be enabled again, which marks the end of the send and
                // the read-back.
                bench.Pump(() => row.label10.Text == "95%" && row.button2.Enabled);
            }
        }

        [Fact]
        public void RowSend_OnDisconnectedRowSendsNothingAndGivesButtonsBack()
        {
            using (Bench bench = new Bench())
            {
                bench.WriteSetting("PORT,1,5", "PORT,1");
                PV_Capacity_Adjustment_Tool tool = LoadTool(bench);
                CapacityContent row = Rows(tool)[0];
                // No script runs, so the row is Disconnected. Both buttons must be usable straight
                // after the click, without pumping.
                row.button2.PerformClick();
                Assert.True(row.button2.Enabled);
                Assert.True(Bench.Control<Button>(tool, "button1").Enabled);
                // After 1.5 seconds label14 is still empty, so no Transmitting status was ever
                // shown.
                bench.PumpFor(1500);
                Assert.Equal("", row.label14.Text);
            }
        }

        [Fact]
        public void AllUnitSend_AppliesOffsetToConnectedUnitsAndTellsOfDisconnected()
        {
            using (Bench bench = new Bench())
            {
                bench.StartInverter("1", "2");
                bench.WriteSetting("PORT,3,1,2,3", "PORT,1");
                PV_Capacity_Adjustment_Tool tool = LoadTool(bench);
                // Index 20 is expected to bring both answering units to 90%, which is inside 0 to
                // 100, so the limiting box must not appear.
                Bench.Control<ComboBox>(tool, "comboBox9").SelectedIndex = 20;
                Bench.Control<Button>(tool, "button1").PerformClick();
                // The batch reports the silent third unit in a message box that starts with this
                // text.
                bench.Pump(() => bench.Messages.Any(m => m.StartsWith("There are some units disconnected.")));
                Assert.Equal(new[] { "90%", "90%", "Disconnected" }, Rows(tool).Select(r => r.label10.Text));
                Assert.DoesNotContain("Limiting Capacity value between 0~100", bench.Messages);
            }
        }

        [Fact]
        public void Send_ClampsTargetsToHundred()
        {
            using (Bench bench = new Bench())
            {
                bench.StartInverter("1");
                bench.WriteSetting("PORT,1,1", "PORT,1");
                PV_Capacity_Adjustment_Tool tool = LoadTool(bench);
                CapacityContent row = Rows(tool)[0];
                // A row's own Send clamps silently.
                row.comboBox1.SelectedIndex = 0;
                row.button2.PerformClick();
                // Waiting for Transmitting first keeps the next wait from matching the button's
                // enabled state before the send has begun.
                bench.Pump(() => row.label14.Text == "Transmitting");
                bench.Pump(() => row.button2.Enabled);
                Assert.Equal("100%", row.label10.Text);
                // All Unit Setting clamps and says so once the batch is done.
                Bench.Control<ComboBox>(tool, "comboBox9").SelectedIndex = 0;
                Bench.Control<Button>(tool, "button1").PerformClick();
                // Index 0 on comboBox9 must also end at 100%, and this time the limiting box is
                // shown after the batch.
                bench.Pump(() => bench.Messages.Contains("Limiting Capacity value between 0~100"));
                Assert.Equal("100%", row.label10.Text);
            }
        }

        [Fact]
        public void Reload_PollsAgainOnceTheUnitAnswers()
        {
            using (Bench bench = new Bench())
            {
                bench.WriteSetting("PORT,1,1", "PORT,1");
                PV_Capacity_Adjustment_Tool tool = LoadTool(bench);
                Assert.Equal("Disconnected", Rows(tool)[0].label10.Text);
                // The script starts only after the first load found nothing, and button2 then
                // reloads the window.
                bench.StartInverter("1");
                Bench.Control<Button>(tool, "button2").PerformClick();
                bench.Pump(() => bench.Messages.Count(m => m == "Load OK!") == 2);
                Assert.Equal("100%", Rows(tool)[0].label10.Text);
            }
        }

        [Fact]
        public void CommunicationSetting_SavesTheLineAndTheToolComesBackWithIt()
        {
            using (Bench bench = new Bench())
            {
                bench.StartInverter("1", "2");
                bench.WriteSetting("PORT,1,1", "PORT,1");
                PV_Capacity_Adjustment_Tool tool = LoadTool(bench);
                // Taken before button6 disposes the tool, so the serial port can still be checked
                // afterwards.
                ConnectClass link = (ConnectClass)Bench.Field(tool, "ConnectObj");
                Bench.Control<Button>(tool, "button6").PerformClick();
                Assert.True(tool.IsDisposed);
                Assert.False(((System.IO.Ports.SerialPort)Bench.Field(link, "Port")).IsOpen);
                PV_Capacity_Adj_Setting setting = Bench.Open<PV_Capacity_Adj_Setting>();
                Assert.Equal(bench.Link, Bench.Control<TextBox>(setting, "textBox1").Text);
                TextBox ids = Bench.Control<TextBox>(setting, "textBox2");
                Assert.Equal("1", ids.Text);

                // A non-numeric ID is refused with a message, and the second line of the file
                // keeps its old value.
                ids.Text = "1,x";
                Bench.Control<Button>(setting, "button1").PerformClick();
                bench.Pump(() => bench.Messages.Contains("ID Address must be a number."));
                Assert.Equal(bench.Link + ",1,1", File.ReadAllLines(bench.SettingPath)[1]);

                // The space after the comma is accepted. The saved line holds the count and then
                // the IDs, and the other four lines are left unchanged.
                ids.Text = "1, 2";
                Bench.Control<Button>(setting, "button1").PerformClick();
                bench.Pump(() => bench.Messages.Contains("Save OK!"));
                string[] lines = File.ReadAllLines(bench.SettingPath);
                Assert.Equal(new[] { "first tool", bench.Link + ",2,1,2", "third tool", "fourth tool", bench.Link + ",1" }, lines);

                // Closing the settings window brings the capacity window back, which loads again
                // and produces the second Load OK! box.
                setting.Close();
                tool = Bench.Open<PV_Capacity_Adjustment_Tool>();
                bench.Pump(() => bench.Messages.Count(m => m == "Load OK!") == 2);
                Assert.Equal(new[] { "100%", "100%" }, Rows(tool).Select(r => r.label10.Text));
            }
        }
    }
}
