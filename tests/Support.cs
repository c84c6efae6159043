using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The forms, the registry and the working folder are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Support
    {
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

        /// <summary>Sets (or, for null, deletes) a value under HKEY_CURRENT_USER until disposed.</summary>
        public static IDisposable Registered(string key, string name, string value)
        {
            RegistryKey k = Registry.CurrentUser.CreateSubKey(key);
            object old = k.GetValue(name);
            Action<object> set = v => { if (v == null) k.DeleteValue(name, false); else k.SetValue(name, v); };
            set(value);
            return new Undo(() => { set(old); k.Close(); });
        }

        class Undo : IDisposable
        {
            readonly Action _undo;
            public Undo(Action undo) { _undo = undo; }
            public void Dispose() { _undo(); }
        }

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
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
