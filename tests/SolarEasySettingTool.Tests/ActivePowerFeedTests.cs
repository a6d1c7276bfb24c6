/*
 * Drives the Active_Power_Feed window against the inverter script on Bench's link. The feed line
 * of Setting.con names slave 7, and each test checks the status that label25 shows after loading,
 * sending or reloading. Every test opens the form through LoadFeed, then reads its controls by
 * name.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace SolarEasySettingTool.Tests
{
    public class ActivePowerFeedTests
    {
        /// <summary>
        /// Returns only once label25 shows the given status and button2 is enabled, so the next
        /// step starts from a finished load. Otherwise Pump fails after 20 seconds.
        /// </summary>
        private static Active_Power_Feed LoadFeed(Bench bench, string label)
        {
            Active_Power_Feed feed = new Active_Power_Feed();
            feed.Show();
            bench.Pump(() => Bench.Control<Label>(feed, "label25").Text == label && Bench.Control<Button>(feed, "button2").Enabled);
            return feed;
        }

        [Fact]
        public void Load_ReadsStatismoDrawsCurveAndShowsConnected()
        {
            using (Bench bench = new Bench())
            {
                bench.StartInverter("7");
                bench.WriteSetting("PORT,1,1", "PORT,7");
                Active_Power_Feed feed = LoadFeed(bench, "Connected");
                // ToString uses the current culture, so this comparison holds whatever decimal
                // separator the machine uses.
                Assert.Equal(2.4.ToString("0.0"), Bench.Control<ComboBox>(feed, "comboBox8").Text);
                Bitmap curve = (Bitmap)Bench.Control<PictureBox>(feed, "pictureBox1").Image;
                Assert.Equal(Color.DarkBlue.ToArgb(), curve.GetPixel(300, 51).ToArgb());
            }
        }

        [Fact]
        public void Send_WritesTheSelectionAndReloadReadsItBack()
        {
            using (Bench bench = new Bench())
            {
                bench.StartInverter("7");
                bench.WriteSetting("PORT,1,1", "PORT,7");
                Active_Power_Feed feed = LoadFeed(bench, "Connected");
                ComboBox statismo = Bench.Control<ComboBox>(feed, "comboBox8");
                // Index 10 is far from 0. Setting 0 before the reload proves that the value shown
                // afterwards was read back from the unit.
                statismo.SelectedIndex = 10;
                Bench.Control<Button>(feed, "button1").PerformClick();
                bench.Pump(() => Bench.Control<Label>(feed, "label25").Text == "Success");
                statismo.SelectedIndex = 0;
                Bench.Control<Button>(feed, "button2").PerformClick();
                bench.Pump(() => Bench.Control<Label>(feed, "label25").Text == "Connected");
                Assert.Equal(10, statismo.SelectedIndex);
            }
        }

        [Fact]
        public void Load_NoAnswerShowsDisconnected()
        {
            using (Bench bench = new Bench())
            {
                // The script answers only as slave 1 while the feed line asks for 7, so no reply
                // comes.
                bench.StartInverter("1");
                bench.WriteSetting("PORT,1,1", "PORT,7");
                LoadFeed(bench, "Disconnected");
            }
        }

        [Fact]
        public void Load_BadCrcReplyShowsDisconnected()
        {
            using (Bench bench = new Bench())
            {
                bench.StartInverter("--bad-crc", "7");
                bench.WriteSetting("PORT,1,1", "PORT,7");
                LoadFeed(bench, "Disconnected");
            }
        }
    }
}
