using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using FocusLockUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FocusLock.Tests
{
    /// <summary>
    /// The main window, created directly behind the licence on its own UI thread as the tests'
    /// one program, with helpers to click it, answer its message boxes and reach its members.
    /// The test command points HOME at a fresh folder; guide frames are written there.
    /// </summary>
    internal static class Ui
    {
        internal static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        internal static readonly string Repo = FindRepo();
        internal static readonly string FramesFolder = Path.Combine(Home, "frames");
        internal static readonly int[][,] Frames;
        private static readonly object startLock = new object();
        private static FocusLockMainForm main;

        static Ui()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Home, "eventlog"));
            Frames = TestFrames.Write(FramesFolder);
            // Mono's X11 driver posts a message loop's quit without a main form to the thread
            // that started the driver. The tests run the program's Main on a thread beside the
            // main window, so the driver is started on a thread that runs no message loop.
            var driver = new Thread(() => RuntimeHelpers.RunClassConstructor(typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").TypeHandle));
            driver.Start();
            driver.Join();
            // The test host keeps two thread-pool threads waiting (its message loop and the running
            // test), which the program alone does not; Mono's web requests wait on the pool too.
            int workers, ports;
            ThreadPool.GetMinThreads(out workers, out ports);
            ThreadPool.SetMinThreads(workers + 2, ports);
        }

        /// <summary>
        /// Points the stand-in cameras at the test frames, one every 150 ms. Each test class that
        /// reads guide frames calls it as it starts, so none leans on another having run first.
        /// </summary>
        internal static void UseTestFrames()
        {
            Environment.SetEnvironmentVariable("FOCUSLOCK_STUB_FRAME_MS", "150");
            Environment.SetEnvironmentVariable("FOCUSLOCK_STUB_FRAMES", FramesFolder);
        }

        /// <summary>
        /// Stops the polling timer that a filter wheel or camera back-end starts as it is built.
        /// Disconnecting stops it too, but a device that never connected keeps it running, so a
        /// device that a test is done with no longer takes the thread pool's time from the tests
        /// after it.
        /// </summary>
        internal static void StopPolling(params object[] devices)
        {
            foreach (object device in devices.Where(d => d != null))
                Field<System.Timers.Timer>(device, "UpdateTimer").Stop();
        }

        internal static FocusLockMainForm Main
        {
            get
            {
                lock (startLock)
                {
                    if (main == null)
                    {
                        var shown = new ManualResetEvent(false);
                        var thread = new Thread(() =>
                        {
                            main = new FocusLockMainForm();
                            main.Shown += (s, e) => shown.Set();
                            Application.Run(main);
                        }) { IsBackground = true, Name = "UI" };
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                        Assert.True(shown.WaitOne(60000), "the main window did not open");
                    }
                    return main;
                }
            }
        }

        internal static void Do(Action action)
        {
            Main.Invoke(action);
        }

        internal static T Get<T>(Func<T> function)
        {
            return (T)Main.Invoke(function);
        }

        /// <summary>
        /// Starts work on the UI thread without waiting, for work that opens a modal window.
        /// </summary>
        internal static IAsyncResult Begin(Action action)
        {
            return Main.BeginInvoke(action);
        }

        internal static void End(IAsyncResult work)
        {
            Assert.True(work.AsyncWaitHandle.WaitOne(60000), "the UI work did not finish");
            Main.EndInvoke(work);
        }

        internal static void Click(object owner, string field)
        {
            Do(() => Field<ToolStripItem>(owner, field).PerformClick());
        }

        internal static IAsyncResult BeginClick(object owner, string field)
        {
            return Begin(() =>
            {
                object item = Field<object>(owner, field);
                if (item is ToolStripItem) ((ToolStripItem)item).PerformClick();
                else ((Button)item).PerformClick();
            });
        }

        internal static void WaitUntil(Func<bool> condition, string what, int milliseconds = 20000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.ElapsedMilliseconds < milliseconds, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        internal static T WaitForForm<T>(Func<T, bool> match = null) where T : Form
        {
            T found = null;
            WaitUntil(() =>
            {
                try
                {
                    found = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (match == null || match(f)));
                }
                catch (InvalidOperationException)
                {
                    found = null; // a window opened or closed meanwhile
                }
                return found != null;
            }, "a " + typeof(T).Name + " window");
            return found;
        }

        /// <summary>
        /// Waits for the next message box, answers it and returns its text.
        /// </summary>
        internal static string Answer(DialogResult result = DialogResult.OK)
        {
            Form box = WaitForForm<Form>(f => f.GetType().Name == "MessageBoxForm");
            string text = Field<string>(box, "msgbox_text");
            box.Invoke(new MethodInvoker(() => box.DialogResult = result));
            WaitUntil(() => !box.Visible, "the message box to close");
            return text;
        }

        /// <summary>
        /// Answers every message box that opens until the work on the UI thread is done.
        /// </summary>
        internal static string[] AnswerAll(IAsyncResult work, DialogResult result)
        {
            var texts = new System.Collections.Generic.List<string>();
            WaitUntil(() =>
            {
                Form box = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
                if (box != null)
                    texts.Add(Answer(result));
                return work.IsCompleted;
            }, "the UI work to finish");
            End(work);
            return texts.ToArray();
        }

        internal static void Close(Form form)
        {
            form.Invoke(new MethodInvoker(form.Close));
            WaitUntil(() => !form.Visible, "the window to close");
        }

        internal static T Field<T>(object owner, string name)
        {
            for (Type type = owner as Type ?? owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(owner is Type ? null : owner);
            }
            throw new MissingFieldException(owner.ToString(), name);
        }

        internal static object Call(object owner, string name, params object[] args)
        {
            Type type = owner as Type ?? owner.GetType();
            MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length);
            try
            {
                return method.Invoke(owner is Type ? null : owner, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Starts a stand-in server of stubs/ and waits until it listens.
        /// </summary>
        internal static Process StartServer(string script, params string[] args)
        {
            var start = new ProcessStartInfo("python3", Path.Combine(Repo, "stubs", script) + " " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            Process server = Process.Start(start);
            Assert.Contains("listening", server.StandardOutput.ReadLine());
            return server;
        }

        internal static void StopServer(Process server)
        {
            server.Kill();
            server.WaitForExit();
        }

        private static string FindRepo()
        {
            string folder = Path.GetDirectoryName(typeof(Ui).Assembly.Location);
            while (!File.Exists(Path.Combine(folder, "FocusLock.csproj")))
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            return folder;
        }
    }

    /// <summary>
    /// Guide frames of a star, written as PGM files: slightly longer across than high for 20
    /// frames, then stretching further for 20, so the roundness the lock measures rises and falls.
    /// </summary>
    internal static class TestFrames
    {
        internal static int[][,] Write(string folder)
        {
            var frames = new int[40][,];
            for (int n = 0; n < frames.Length; n++)
                frames[n] = Star(40, 30, n < 20 ? 2.4 : 2.4 + (n - 19) * 0.3, 2.0, 0);
            Save(folder, frames);
            return frames;
        }

        /// <summary>
        /// A star with the given spreads along and across its major axis, turned by angle degrees.
        /// </summary>
        internal static int[,] Star(int width, int height, double major, double minor, double angle)
        {
            var random = new Random(width * 1000 + (int)(major * 100));
            double c = Math.Cos(angle * Math.PI / 180), s = Math.Sin(angle * Math.PI / 180);
            var frame = new int[width, height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    double dx = x - width / 2, dy = y - height / 2;
                    double u = dx * c + dy * s, v = -dx * s + dy * c;
                    frame[x, y] = (int)(1000 + random.Next(-40, 40) + 30000 * Math.Exp(-(u * u / (2 * major * major) + v * v / (2 * minor * minor))));
                }
            return frame;
        }

        internal static void Save(string folder, params int[][,] frames)
        {
            Directory.CreateDirectory(folder);
            for (int n = 0; n < frames.Length; n++)
            {
                int width = frames[n].GetLength(0), height = frames[n].GetLength(1);
                var text = new System.Text.StringBuilder("P2\n" + width + " " + height + "\n65535\n");
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        text.Append(frames[n][x, y]).Append(x == width - 1 ? "\n" : " ");
                File.WriteAllText(Path.Combine(folder, "star" + n.ToString("00") + ".pgm"), text.ToString());
            }
        }

        internal static bool IsOneOf(int[,] image)
        {
            return image != null && Ui.Frames.Any(f => f.GetLength(0) == image.GetLength(0) && f.GetLength(1) == image.GetLength(1) && f.Cast<int>().SequenceEqual(image.Cast<int>()));
        }
    }
}
