/*
 * Runs the program's Main through reflection while a WinForms timer plays the user. The tests
 * check that the program keeps running through the communication settings window and that a
 * command-line argument chooses the first window. Each test counts how many steps completed before
 * Main returned.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SolarEasySettingTool.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Runs Main on this thread while a timer plays the user: each step returns true when it
        /// has acted. Past the time limit every window closes and the loop is told to end.
        /// </summary>
        private static int RunMain(Bench bench, string[] args, params Func<bool>[] steps)
        {
            Type program = typeof(PV_Capacity_Adjustment_Tool).Assembly.GetType("SolarEasySettingTool.Program");
            int step = 0;
            DateTime end = DateTime.Now.AddSeconds(40);
            Timer user = new Timer();
            user.Interval = 100;
            // The timer ticks inside Main's own message loop. A step that returns false is tried
            // again on the next tick, so steps that wait simply poll.
            user.Tick += delegate
            {
                if (DateTime.Now > end)
                {
                    Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
                    // Ends the loop even if Main would keep running, so a stuck run shows up as a
                    // short step count.
                    Application.ExitThread();
                }
                else if (step < steps.Length && steps[step]())
                {
                    step++;
                }
            };
            user.Start();
            try
            {
                program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                user.Dispose();
                // Builds a delegate to the static ExitWhenNoWindowIsLeft. Delegates to the same
                // static method compare equal, so this removes that handler from Application.Idle
                // before the next test runs.
                Application.Idle -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), program.GetMethod("ExitWhenNoWindowIsLeft", BindingFlags.NonPublic | BindingFlags.Static));
            }
            // Its condition is already true, so this only asserts that no exception reached
            // Application.ThreadException during the run.
            bench.Pump(() => true);
            return step;
        }

        [Fact]
        public void Main_KeepsRunningThroughCommunicationSettingUntilTheLastWindowCloses()
        {
            using (Bench bench = new Bench())
            {
                bench.StartInverter("1");
                bench.WriteSetting("PORT,1,1", "PORT,1");
                Func<int> loads = () => bench.Messages.Count(m => m == "Load OK!");
                int done = RunMain(bench, new string[0],
                    () => loads() == 1 && Bench.Control<Button>(Bench.Open<PV_Capacity_Adjustment_Tool>(), "button6").Enabled,
                    () => { Bench.Control<Button>(Bench.Open<PV_Capacity_Adjustment_Tool>(), "button6").PerformClick(); return true; },
                    () => { Bench.Open<PV_Capacity_Adj_Setting>().Close(); return true; },
                    () => loads() == 2,
                    () => { Bench.Open<PV_Capacity_Adjustment_Tool>().Close(); return true; });
                Assert.Equal(5, done);
            }
        }

        [Fact]
        public void Main_WithActivePowerFeedArgumentOpensThatWindow()
        {
            using (Bench bench = new Bench())
            {
                bench.StartInverter("7");
                bench.WriteSetting("PORT,1,1", "PORT,7");
                // The argument must open Active_Power_Feed with no capacity window beside it.
                int done = RunMain(bench, new[] { "Active_Power_Feed" },
                    () => Bench.Open<Active_Power_Feed>() != null && Bench.Open<PV_Capacity_Adjustment_Tool>() == null,
                    () => { Bench.Open<Active_Power_Feed>().Close(); return true; });
                Assert.Equal(2, done);
            }
        }
    }
}
