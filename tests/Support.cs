using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The forms, the registry and the working folder are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Support
    {
        // Keys under HKEY_CURRENT_USER, which the test host keeps in a HOME of its own (test.runsettings).
        public const string ProgramKey = @"SOFTWARE\Sage\Line 50 Manufacturing\Company";
        public const string DataSourceKey = @"Software\ReportingEngine\DataSources";

        /// <summary>A new folder holding each "relative path=content" entry as a file.</summary>
        public static string Folder(params string[] files)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            foreach (string file in files)
            {
                string[] pair = file.Split(new[] { '=' }, 2);
                string path = Path.Combine(dir, pair[0]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, pair[1]);
            }
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static string[] Threads()
        {
            return Directory.GetDirectories("/proc/self/task");
        }

        /// <summary>Fails when a thread started since the snapshot is still alive 2 s later.</summary>
        public static void NoThreadsBeyond(string[] threads)
        {
            for (int i = 0; i < 100 && Threads().Except(threads).Any(); i++)
                Thread.Sleep(20);
            Assert.Empty(Threads().Except(threads));
        }

        /// <summary>Lets the form's timers and messages run for a while, as its message loop would.</summary>
        public static void Pump(int ms)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10))
            {
                Application.DoEvents();
            }
        }
    }
}
