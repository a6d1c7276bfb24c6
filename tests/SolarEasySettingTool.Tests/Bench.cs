/*
 * Gives each test its own surroundings: a python script on a unique link path acting as the
 * inverter, a Setting.con beside the program, and a WinForms timer that closes message boxes and
 * records their text. Both the timer and the forms' own code run only while the message loop is
 * pumped, so tests wait through Pump. Pump also fails on any exception raised to
 * Application.ThreadException. Dispose tears down windows first, then the timer, the handler, the
 * process and the files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolarEasySettingTool.Tests
{
    /// <summary>
    /// One test's surroundings: the inverter stand-in on a pseudo-terminal, Setting.con where the
    /// program looks for it, and a timer that answers every message box and keeps its text.
    /// </summary>
    public sealed class Bench : IDisposable
    {
        /// <summary>
        /// Unique per Bench so that links from different benches cannot collide. Dispose deletes
        /// it.
        /// </summary>
        public readonly string Link = "/tmp/ttyINV-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Every test writes this same file, which is one reason test parallelization is disabled
        /// above.
        /// </summary>
        public readonly string SettingPath = Path.Combine(Application.StartupPath, "Setting.con");
        private readonly List<Exception> errors = new List<Exception>();
        private readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer();
        private Process inverter;

        public Bench()
        {
            Application.ThreadException += OnThreadException;
            answerer.Interval = 50;
            answerer.Tick += delegate
            {
                // The open forms are copied to a list first because Close changes
                // Application.OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        // The text is read by reflection from the box's own field before closing
                        // it, so Messages keeps the boxes in the order they appeared.
                        Messages.Add((string)Field(form, "msgbox_text"));
                        form.Close();
                    }
                }
            };
            answerer.Start();
        }

        /// <summary>Starts the stand-in answering as the given slave IDs (and flags).</summary>
        public void StartInverter(params string[] args)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                // Climbs one directory per pass until it reaches a folder that contains stubs.
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            ProcessStartInfo start = new ProcessStartInfo("python3", Path.Combine(root, "stubs", "inverter.py") + " " + Link + " " + string.Join(" ", args));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            inverter = Process.Start(start);
            // Blocks until the script writes its first line of output, which is discarded, so
            // tests go on only after the script has started.
            inverter.StandardOutput.ReadLine();
        }

        public void WriteSetting(string pvLine, string feedLine)
        {
            // Writes five lines: the PV tool's line second and the feed's line fifth, with PORT
            // replaced by Link. The other three lines are filler that a settings save is expected
            // to keep unchanged.
            File.WriteAllLines(SettingPath, new[] { "first tool", pvLine.Replace("PORT", Link), "third tool", "fourth tool", feedLine.Replace("PORT", Link) });
        }

        /// <summary>Runs the message loop until the condition holds, or fails after the timeout.</summary>
        public void Pump(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Stops as soon as an exception has been captured, so a failing form is reported at
            // once instead of after the timeout.
            while (!done() && DateTime.Now < end && errors.Count == 0)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.Empty(errors);
            Assert.True(done(), "timed out");
        }

        public void PumpFor(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // This still runs under Pump's 20 second limit, so durations at or beyond that fail as
            // a timeout.
            Pump(() => DateTime.Now >= end);
        }

        public static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        public static T Control<T>(Form form, string name) where T : Control
        {
            // Searches nested containers too, and throws if no control has that name.
            return (T)form.Controls.Find(name, true)[0];
        }

        public static T Open<T>() where T : Form
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form is T)
                {
                    return (T)form;
                }
            }
            // Returns null when no window of that type is open, which ProgramTests uses to check
            // that a window is absent.
            return null;
        }

        private void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            errors.Add(e.Exception);
        }

        public void Dispose()
        {
            // Closing the setting window opens the tool again, so close until none is left.
            for (int i = 0; i < 5 && Application.OpenForms.Count > 0; i++)
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    form.Close();
                    form.Dispose();
                }
            }
            answerer.Dispose();
            Application.ThreadException -= OnThreadException;
            if (inverter != null)
            {
                inverter.Kill();
                inverter.WaitForExit();
            }
            File.Delete(Link);
            File.Delete(SettingPath);
        }
    }
}
