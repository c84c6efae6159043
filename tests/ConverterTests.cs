using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ConvertMfgReports;
using Microsoft.Win32;
using Xunit;
using static Tests.Support;

namespace Tests
{
    public class ConverterTests
    {
        const string Report = "T2REPORT0\nDataObject=A CATEGORY STATIC JOIN COMPANY\n";
        /// <summary>
        /// Type byte '1' gives Layout, code 49. The reader splits each line at its first '=' only,
        /// so the filter reads as "x = 1" with its inner '=' kept.
        /// </summary>
        const string Layout = "T2REPORT1\nFilter=x = 1\n";

        /// <summary>
        /// ProgramFiles is written before the form is built, because the constructor takes its
        /// starting folder from that value (see the first test). Pump(700) follows Show so the
        /// shown form can do its pending work before the caller reads its controls.
        /// </summary>
        static ReportConverter Window(string programPath)
        {
            Registry.CurrentUser.CreateSubKey(ProgramKey).SetValue("ProgramFiles", programPath);
            ReportConverter form = new ReportConverter(new string[0]);
            form.Show();
            Pump(700);
            return form;
        }

        /// <summary>
        /// List entries carry whole paths, so they are compared by file name only; this keeps
        /// expected arrays independent of the temporary folder.
        /// </summary>
        static string[] Items(ListBox list)
        {
            return list.Items.Cast<object>().Select(item => Path.GetFileName(item.ToString())).ToArray();
        }

        /// <summary>
        /// A null configuration removes the value, and DeleteValue with false does not throw when
        /// it is already gone. This leaves the data source unregistered, which the credentials test
        /// needs.
        /// </summary>
        static void DataSource(string configuration)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(DataSourceKey);
            if (configuration == null)
                key.DeleteValue("Manufacturingv13", false);
            else
                key.SetValue("Manufacturingv13", configuration);
        }

        /// <summary>
        /// Checks both branches: the path box shows the registered folder, and once the key is
        /// deleted a new form starts with an empty path.
        /// </summary>
        [Fact]
        public void WindowOpensOnTheRegisteredProgramPath()
        {
            string dir = Folder();
            using (ReportConverter form = Window(dir))
            {
                Assert.Equal("Batch Report Converter", form.Text);
                Assert.Equal(dir, Get<TextBox>(form, "txtPath").Text);
            }
            Registry.CurrentUser.DeleteSubKeyTree(ProgramKey);
            using (ReportConverter form = new ReportConverter(new string[0]))
                Assert.Equal("", Get<TextBox>(form, "txtPath").Text);
        }

        /// <summary>
        /// The expected order is grouped by extension (srt, sly, slt, slb, then stm), not
        /// alphabetical, and f.txt is left out. Folders named XDEMODATA or demodata are skipped
        /// even when recursion is on.
        /// </summary>
        [Fact]
        public void ListingTakesReportFilesAndSubfoldersButNotDemoData()
        {
            string dir = Folder("a.stm=", "b.srt=", "c.sly=", "d.slt=", "e.slb=", "f.txt=", "sub/g.srt=", "sub/XDEMODATA/h.srt=", "demodata/i.srt=");
            using (ReportConverter form = Window(Folder()))
            {
                CheckedListBox list = Get<CheckedListBox>(form, "reportList");
                Get<TextBox>(form, "txtPath").Text = dir;
                Pump(700);
                Assert.Equal(new[] { "b.srt", "c.sly", "d.slt", "e.slb", "a.stm" }, Items(list));

                // Ticking the box refreshes the list at once, with no Pump, unlike the path edit
                // above.
                Get<CheckBox>(form, "chkRecursive").Checked = true;
                Assert.Equal(new[] { "b.srt", "c.sly", "d.slt", "e.slb", "a.stm", "g.srt" }, Items(list));

                // The program-path button reads the registry again rather than reusing the value
                // read at start-up, so it now lists only sub. Its XDEMODATA folder stays excluded.
                Registry.CurrentUser.CreateSubKey(ProgramKey).SetValue("ProgramFiles", Path.Combine(dir, "sub"));
                Get<Button>(form, "cmdProgramPath").PerformClick();
                Assert.Equal(new[] { "g.srt" }, Items(list));
            }
        }

        /// <summary>
        /// Swap inverts every check: with only index 1 checked, indices 0 and 2 end up checked.
        /// </summary>
        [Fact]
        public void SelectAllNoneAndSwap()
        {
            using (ReportConverter form = Window(Folder("a.srt=", "b.srt=", "c.srt=")))
            {
                CheckedListBox list = Get<CheckedListBox>(form, "reportList");
                Get<Button>(form, "cmdSelectAll").PerformClick();
                Assert.Equal(3, list.CheckedItems.Count);
                Get<Button>(form, "cmdNone").PerformClick();
                Assert.Empty(list.CheckedItems);
                list.SetItemChecked(1, true);
                Get<Button>(form, "cmdSwap").PerformClick();
                Assert.Equal(new[] { 0, 2 }, list.CheckedIndices.Cast<int>());
            }
        }

        /// <summary>
        /// Each file takes a different outcome. a.srt is converted and overwrites the existing
        /// a.report in this window path. c.slt has no T2REPORT header, so the reader gives null and
        /// the file fails. d.slb is deleted after it was listed, so it cannot be found.
        /// </summary>
        [Fact]
        public void ConvertReplacesEachCheckedEntryWithItsResult()
        {
            string dir = Folder("a.srt=" + Report, "a.report=old", "b.sly=" + Layout, "c.slt=junk", "d.slb=" + Report);
            DataSource("User ID=MANAGER;Password=secret;Timeout=5");
            using (ReportConverter form = Window(dir))
            {
                CheckedListBox list = Get<CheckedListBox>(form, "reportList");
                File.Delete(Path.Combine(dir, "d.slb"));
                Get<Button>(form, "cmdSelectAll").PerformClick();
                string[] threads = Threads();
                Get<Button>(form, "cmdConvert").PerformClick();

                // Each checked entry is replaced in place by its result text, in list order.
                Assert.Equal(new[] { "Converted: " + dir + "/a.srt", "Converted: " + dir + "/b.sly", "Conversion failed: " + dir + "/c.slt", "Unable to find report file: " + dir + "/d.slb" },
                    list.Items.Cast<object>().Select(item => item.ToString()));
                Assert.Contains("Flags=ReportDesignerConversion", File.ReadAllLines(Path.Combine(dir, "a.report")));
                Assert.Contains("Type=Layout", File.ReadAllLines(Path.Combine(dir, "b.layout")));
                // Each line is folder, name without extension, type code. The failed file is given
                // -1, and the file that was not found gets no line.
                Assert.Equal(new[] { dir + ",a,48", dir + ",b,49", dir + ",c,-1" }, File.ReadAllLines(Path.Combine(dir, "ReportType.csv")));
                // Convert.log in the chosen folder repeats the list entries line for line.
                Assert.Equal(list.Items.Cast<object>().Select(item => item.ToString()), File.ReadAllLines(Path.Combine(dir, "Convert.log")));
                // The registered credentials were used, and their helper thread was stopped.
                Assert.Equal("MANAGER", Get<string>(form, "_Username"));
                Assert.Equal("secret", Get<string>(form, "_Password"));
                NoThreadsBeyond(threads);
                Assert.True(Get<Button>(form, "cmdConvert").Visible && Get<Button>(form, "cmdConvert").Enabled);

                // A folder that can't take the log fails the click, but the helper thread still ends
                // and the window stays usable.
                Get<TextBox>(form, "txtPath").Text = dir + "/missing";
                Assert.Throws<DirectoryNotFoundException>(() => Get<Button>(form, "cmdConvert").PerformClick());
                NoThreadsBeyond(threads);
                Assert.True(Get<Button>(form, "cmdConvert").Enabled);
            }
            DataSource(null);
        }

        /// <summary>Runs the command line as Main does, reading and closing each message box it shows.</summary>
        static List<string> CommandLine(params string[] args)
        {
            // The program's main thread has no synchronization context until its first form.
            SynchronizationContext.SetSynchronizationContext(null);
            List<string> shown = new List<string>();
            int idleTicks = 0;
            using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                closer.Tick += delegate
                {
                    // The message-box form type and its text field are found by name through
                    // reflection, because they are not public.
                    List<Form> boxes = Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList();
                    foreach (Form box in boxes)
                    {
                        shown.Add(Get<string>(box, "msgbox_text"));
                        box.DialogResult = DialogResult.OK;
                    }
                    // Once the boxes are gone the marquee dialog must end by itself; after 5 s it is closed here, and counted.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is SingleProgress);
                    // idleTicks counts only ticks with no boxes open while the dialog is open. 100
                    // ticks of 50 ms make the 5 s limit.
                    if (boxes.Count == 0 && dialog != null && ++idleTicks == 100)
                    {
                        shown.Add("left open");
                        dialog.DialogResult = DialogResult.OK;
                    }
                };
                closer.Start();
                Assert.True(new ReportConverter(args).IsDisposed);
            }
            // Sorting makes the result independent of the order the boxes appeared in; every
            // expected array is written in sorted order.
            shown.Sort();
            return shown;
        }

        /// <summary>
        /// x.scc shows no message at all. c.srt is refused because c.report already exists, unlike
        /// the window path, which overwrites.
        /// </summary>
        [Fact]
        public void CommandLineConvertsEachFileAndShowsItsOwnResult()
        {
            string dir = Folder("a.srt=" + Report, "b.sly=" + Layout, "x.scc=", "c.srt=" + Report, "c.report=");
            Assert.Equal(new[] { "Converted: " + dir + "/a.srt", "Converted: " + dir + "/b.sly", "File " + dir + "/c.report already exists" },
                CommandLine(dir + "/a.srt", dir + "/x.scc", dir + "/b.sly", dir + "/c.srt"));
            Assert.Contains("Type=Report", File.ReadAllLines(dir + "/a.report"));
            Assert.Contains("Type=Layout", File.ReadAllLines(dir + "/b.layout"));
        }

        /// <summary>
        /// The /U and /P switches need the Manufacturingv13 data source registered. Without it,
        /// each file reports the exception instead of a result.
        /// </summary>
        [Fact]
        public void CommandLineCredentialsNeedTheRegisteredDataSource()
        {
            string dir = Folder("a.srt=" + Report);
            DataSource(null);
            Assert.Equal(new[] { "Exception thrown: " + dir + "/a.srt: DataSourceRegistry doesn't have a record for Manufacturingv13 (have you run Line 50 Manufacturing yet?)" },
                CommandLine("/Uadmin", "/Psecret", dir + "/a.srt"));
        }

        /// <summary>
        /// With recursion on, files in subfolders are converted before the folder's own files. The
        /// bar reaches 3, so failed files are counted as well.
        /// </summary>
        [Fact]
        public void ProgressDialogConvertsTheFolderSubfoldersFirst()
        {
            string dir = Folder("a.srt=" + Report, "sub/b.slt=" + Layout, "c.sly=junk");
            using (Progress progress = new Progress { Path = dir, recursive = true })
            {
                progress.Show();
                Assert.True(progress.Convert());
                ListBox list = Get<ListBox>(progress, "lstProgress");
                string[] log = { dir + "/sub/b.slt: Converted", dir + "/a.srt: Converted", dir + "/c.sly: Conversion failed" };
                Assert.Equal(log, list.Items.Cast<object>().Select(item => item.ToString()));
                Assert.Equal(3, Get<ProgressBar>(progress, "progressBar1").Value);
                string[] report = File.ReadAllLines(dir + "/a.report");
                // Unlike the window path, which sets ReportDesignerConversion, this path sets
                // EmbedData. CROSS JOIN NOMINAL_LEDGER is put after the CATEGORY table, and the
                // range filter becomes the whole filter because the report had none.
                Assert.Contains("Flags=EmbedData", report);
                Assert.Contains("DataObject=A CATEGORY CROSS JOIN NOMINAL_LEDGER STATIC JOIN COMPANY", report);
                Assert.Contains("Filter=Compare(NOMINAL_LEDGER.ACCOUNT_REF, CATEGORY.LOW) >= 0 And Compare(NOMINAL_LEDGER.ACCOUNT_REF, CATEGORY.HIGH) <= 0", report);
                Assert.True(File.Exists(dir + "/sub/b.report"));

                // When the run ends, the Cancel button becomes Close. Copy puts every log line,
                // each ending in "\n", on the clipboard.
                Assert.Equal("&Close", Get<Button>(progress, "cmdCancel").Text);
                Get<Button>(progress, "cmdCopy").PerformClick();
                Assert.Equal(string.Join("\n", log) + "\n", Clipboard.GetText());
            }
        }

        [Fact]
        public void ProgressCancelStopsBetweenFiles()
        {
            string dir = Folder("a.srt=" + Report, "b.srt=" + Report, "c.srt=" + Report);
            using (Progress progress = new Progress { Path = dir })
            {
                progress.Show();
                // Cancel is clicked once the first file is counted, while the loop is running.
                Get<Label>(progress, "lProgress").TextChanged += delegate { Get<Button>(progress, "cmdCancel").PerformClick(); };
                Assert.True(progress.Convert());
                Assert.Equal("Cancelled...", Get<Label>(progress, "lStatus").Text);
                // Convert still returns true after a cancel. Only 2 entries are logged, so the
                // last of the three files is not reached.
                Assert.Equal(2, Get<ListBox>(progress, "lstProgress").Items.Count);
            }
        }

        [Fact]
        public void ProgressWithoutUiWritesEachResultToTheLog()
        {
            string dir = Folder("a.srt=" + Report, "b.srt=junk");
            StringWriter log = new StringWriter();
            // Passing true builds the converter without showing it. Path may name a single file,
            // and it can be changed between runs of the same instance.
            Progress progress = new Progress(true) { Path = dir + "/a.srt" };
            Assert.True(progress.Convert(log));
            progress.Path = dir + "/b.srt";
            Assert.True(progress.Convert(log));
            progress.Path = dir + "/none.srt";
            // A missing file makes Convert return false and write nothing, while an unreadable
            // file still returns true and logs Conversion failed.
            Assert.False(progress.Convert(log));
            Assert.Equal(dir + "/a.srt: Converted\n" + dir + "/b.srt: Conversion failed\n", log.ToString());

            // A writer that fails ends the run, and its helper thread with it.
            progress.Path = dir + "/a.srt";
            string[] threads = Threads();
            log.Dispose();
            Assert.Throws<ObjectDisposedException>(() => progress.Convert(log));
            NoThreadsBeyond(threads);
        }

        /// <summary>
        /// The files have no final newline; the reader splits on '\n', so their last line is still
        /// read.
        /// </summary>
        [Fact]
        public void ProgressMendsAccrepJoinsOnAnExistingFilter()
        {
            string dir = Folder("a.srt=T2REPORT0\nDataObject=N CATEGORY\nFilter=x", "b.srt=T2REPORT0\nDataObject=CLEARED_TRAN_RANGE AUDIT_HISTORY_SPLIT");
            new Progress(true) { Path = dir + "/a.srt" }.Convert(new StringWriter());
            new Progress(true) { Path = dir + "/b.srt" }.Convert(new StringWriter());
            string[] a = File.ReadAllLines(dir + "/a.report");
            // The inserted join ends in a space, and an existing filter "x" is kept, followed by "
            // AND " and the range condition. For the cleared-range report, which has no filter,
            // the transaction-number range is the whole filter with no AND.
            Assert.Contains("DataObject=N CATEGORY CROSS JOIN NOMINAL_LEDGER ", a);
            Assert.Contains("Filter=x AND Compare(NOMINAL_LEDGER.ACCOUNT_REF, CATEGORY.LOW) >= 0 And Compare(NOMINAL_LEDGER.ACCOUNT_REF, CATEGORY.HIGH) <= 0", a);
            Assert.Contains("Filter=CLEARED_TRAN_RANGE.START_TRAN_NUMBER <= AUDIT_HISTORY_SPLIT.TRAN_NUMBER AND CLEARED_TRAN_RANGE.END_TRAN_NUMBER >= AUDIT_HISTORY_SPLIT.TRAN_NUMBER", File.ReadAllLines(dir + "/b.report"));
        }
    }
}
