namespace SolarEasySettingTool
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        /// <summary>
        /// With no argument the PV Generation Management Tool opens; with Active_Power_Feed, that
        /// window. "Communication Setting" closes the tool before it shows the setting window, so
        /// the program ends only when no window is left once the queue is idle.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length > 0 && args[0] == "Active_Power_Feed")
            {
                new Active_Power_Feed().Show();
            }
            else
            {
                new PV_Capacity_Adjustment_Tool().Show();
            }
            Application.Idle += ExitWhenNoWindowIsLeft;
            Application.Run();
        }

        private static void ExitWhenNoWindowIsLeft(object sender, EventArgs e)
        {
            if (Application.OpenForms.Count == 0)
            {
                Application.ExitThread();
            }
        }
    }
}
