/*
 * Ui keeps one background STA thread that runs queued test bodies in turn and rethrows their
 * failures on the calling test thread. Tests reach private members by reflection and answer modal
 * boxes from a timer. StandIn runs a Python script from the stubs folder and collects its printed
 * lines. With parallel runs off, one test runs at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SellaTra.Tests
{
    /// <summary>Runs a test on a UI thread of its own and drives the program's forms.</summary>
    static class Ui
    {
        // Mono's WindowsFormsSynchronizationContext posts to the first UI thread only, so every
        // test runs on the same one.
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        /// <summary>
        /// Runs once, on first use of Ui; as a background thread it does not keep the test process
        /// alive.
        /// </summary>
        static Ui()
        {
            Thread t = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action a in queue.GetConsumingEnumerable()) a();
            });
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        public static void Run(Action body)
        {
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            queue.Add(() =>
            {
                // Catching here keeps the shared thread alive after a failing body, and done is
                // set either way, so a throwing body still releases Run.
                try { body(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                done.Set();
            });
            done.Wait();
            if (error != null) error.Throw();
        }

        /// <summary>
        /// Polls every 20 ms, pumping messages in between so forms and timers on this thread keep
        /// working, and fails once the limit passes; 20 s is at most about a thousand polls.
        /// </summary>
        public static void WaitFor(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Looks the name up among public and non-public instance methods; an unknown name makes
        /// the call throw.
        /// </summary>
        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        public static object Get(object o, string field)
        {
            return o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);
        }

        /// <summary>Handles the next modal form (a message box or a dialog) while the action runs; returns the message boxes' texts.</summary>
        public static List<string> Answer(Action action, Action<Form> onDialog)
        {
            List<string> seen = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // A modal box keeps pumping messages, so this tick runs while action is still
                // blocked inside it.
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
                if (f == null) return;
                // Stopped while the form is handled so a nested tick cannot pick it again, then
                // restarted for a later box, as in the two-box clear-cache flow.
                timer.Stop();
                // Only forms whose type has a non-public msgbox_text field add text; other dialogs
                // are answered without it.
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                if (text != null) seen.Add((string)text.GetValue(f));
                onDialog(f);
                timer.Start();
            };
            timer.Start();
            action();
            timer.Stop();
            return seen;
        }

        public static Control Find(Form f, string name)
        {
            return f.Controls.Find(name, true)[0];
        }

        public static void Click(Form f, string text)
        {
            f.Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        public static MainForm NewMainForm()
        {
            MainForm form = new MainForm();
            form.Show();
            return form;
        }
    }

    /// <summary>A stand-in of stubs/ started for a test; its printed lines are kept.</summary>
    class StandIn : IDisposable
    {
        readonly Process process;
        public readonly List<string> Lines = new List<string>();

        public StandIn(string python, string script, string args)
        {
            // -u keeps Python unbuffered so each line arrives when printed; redirecting output
            // needs UseShellExecute false.
            process = new Process { StartInfo = new ProcessStartInfo(python, "-u " + Repo("stubs/" + script) + " " + args) { UseShellExecute = false, RedirectStandardOutput = true } };
            // Null Data marks the end of the stream; the handler runs on another thread, hence the
            // lock shared with Text.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Lines) Lines.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            // Blocks until the output contains that text, or fails after the default 20 s.
            Ui.WaitFor(() => Text().Contains("127.0.0.1"));
        }

        public string Text()
        {
            lock (Lines) return string.Join("\n", Lines);
        }

        public static string Repo(string path)
        {
            // Walks up from the test binary folder to the first one holding stubs; trimming the
            // slash makes each step drop a whole folder.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, path);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
