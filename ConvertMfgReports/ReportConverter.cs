/*
 * Converts report files in place into the reporting library's saved format. It runs either from a
 * window that lists files under a chosen folder or as a batch run driven by command-line
 * arguments. With no file arguments, the constructor builds the form. UpdateList and AddFiles then
 * fill the checked list, and cmdConvert_Click calls DoConvert on each checked entry, appending
 * results to Convert.log and file types to ReportType.csv in that folder. With file arguments, the
 * constructor starts a BackgroundWorker that calls DoConvert once for each argument. Each result
 * is shown in a message box, and the modal SingleProgress dialog closes when the worker finishes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Sage.Reporting.Engine.Model;
using Sage.Reporting.Model;
using Sage.Query.Engine;
using Sage.Query.Engine.Model;
using Sage.Query.Engine.Model.DataProvider;

namespace ConvertMfgReports
  {
  /// <summary>
  /// In command-line mode InitializeComponent is never called, so only the worker, the credentials,
  /// the argument array and the progress dialog are set up.
  /// </summary>
  public class ReportConverter : Form
    {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button cmdConvert;
    private System.Windows.Forms.FolderBrowserDialog rootFolder;
    private System.Windows.Forms.TextBox txtPath;
    private System.Windows.Forms.Button cmdBrowse;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.CheckBox chkRecursive;
    private System.Windows.Forms.Button cmdProgramPath;
    private System.Windows.Forms.CheckedListBox reportList;
    private System.Windows.Forms.Button cmdSelectAll;
    private System.Windows.Forms.Button cmdNone;
    private System.Windows.Forms.Button cmdSwap;
    private System.Windows.Forms.Timer timer1;
    /// <summary>
    /// InitializeComponent creates this worker for the form, and the constructor creates a separate
    /// one for command-line mode, attaching the same three handlers.
    /// </summary>
    internal System.ComponentModel.BackgroundWorker RunConverts;
    private System.Windows.Forms.ProgressBar progressBar1;

    /// <summary>
    /// Batch command argument variables.
    /// </summary>
    private bool _bCLI; //command line mode?
    /// <summary>
    /// An empty value means no credentials were given, and DoConvert then converts without adding
    /// attributes to the data provider.
    /// </summary>
    internal string _Username;
    internal string _Password;
    /// <summary>
    /// Holds every argument, including the /U and /P entries, which RunConverts_DoWork filters out
    /// again.
    /// </summary>
    internal string[] _args;
    /// <summary>
    /// Created only in command-line mode; its ShowDialog blocks the constructor until
    /// RunConverts_RunWorkerCompleted sets its DialogResult.
    /// </summary>
    private SingleProgress _ProgressWin;
    /// <summary>
    /// Last conversion message. The worker writes it and reports it to the progress handler.
    /// </summary>
    private string _Result;
    
    protected override void Dispose(bool disposing)
      {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
      }

    /// <summary>
    /// Each edit of txtPath starts timer1 (500 ms interval), and its tick stops the timer and
    /// rebuilds the list, so typing doesn't rescan the folder on every keystroke.
    /// </summary>
    private void InitializeComponent()
      {
      this.components = new System.ComponentModel.Container();
      this.cmdConvert = new System.Windows.Forms.Button();
      this.rootFolder = new System.Windows.Forms.FolderBrowserDialog();
      this.txtPath = new System.Windows.Forms.TextBox();
      this.cmdBrowse = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.chkRecursive = new System.Windows.Forms.CheckBox();
      this.cmdProgramPath = new System.Windows.Forms.Button();
      this.reportList = new System.Windows.Forms.CheckedListBox();
      this.cmdSelectAll = new System.Windows.Forms.Button();
      this.cmdNone = new System.Windows.Forms.Button();
      this.cmdSwap = new System.Windows.Forms.Button();
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.RunConverts = new System.ComponentModel.BackgroundWorker();
      this.progressBar1 = new System.Windows.Forms.ProgressBar();
      this.SuspendLayout();
      // 
      // cmdConvert
      // 
      this.cmdConvert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.cmdConvert.Location = new System.Drawing.Point(654, 507);
      this.cmdConvert.Name = "cmdConvert";
      this.cmdConvert.Size = new System.Drawing.Size(75, 23);
      this.cmdConvert.TabIndex = 0;
      this.cmdConvert.Text = "&Convert";
      this.cmdConvert.UseVisualStyleBackColor = true;
      this.cmdConvert.Click += new System.EventHandler(this.cmdConvert_Click);
      // 
      // txtPath
      // 
      this.txtPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtPath.Location = new System.Drawing.Point(102, 9);
      this.txtPath.Name = "txtPath";
      this.txtPath.Size = new System.Drawing.Size(627, 21);
      this.txtPath.TabIndex = 1;
      this.txtPath.TextChanged += new System.EventHandler(this.txtPath_TextChanged);
      // 
      // cmdBrowse
      // 
      this.cmdBrowse.Location = new System.Drawing.Point(102, 35);
      this.cmdBrowse.Name = "cmdBrowse";
      this.cmdBrowse.Size = new System.Drawing.Size(83, 23);
      this.cmdBrowse.TabIndex = 2;
      this.cmdBrowse.Text = "&Browse";
      this.cmdBrowse.UseVisualStyleBackColor = true;
      this.cmdBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(9, 12);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(87, 13);
      this.label1.TabIndex = 3;
      this.label1.Text = "Report Directory";
      // 
      // chkRecursive
      // 
      this.chkRecursive.AutoSize = true;
      this.chkRecursive.Location = new System.Drawing.Point(102, 64);
      this.chkRecursive.Name = "chkRecursive";
      this.chkRecursive.Size = new System.Drawing.Size(129, 17);
      this.chkRecursive.TabIndex = 10;
      this.chkRecursive.Text = "&Look in subdirectories";
      this.chkRecursive.UseVisualStyleBackColor = true;
      this.chkRecursive.CheckedChanged += new System.EventHandler(this.chkRecursive_CheckedChanged);
      // 
      // cmdProgramPath
      // 
      this.cmdProgramPath.AutoSize = true;
      this.cmdProgramPath.Location = new System.Drawing.Point(191, 35);
      this.cmdProgramPath.Name = "cmdProgramPath";
      this.cmdProgramPath.Size = new System.Drawing.Size(103, 23);
      this.cmdProgramPath.TabIndex = 12;
      this.cmdProgramPath.Text = "Use &Program Path";
      this.cmdProgramPath.UseVisualStyleBackColor = true;
      this.cmdProgramPath.Click += new System.EventHandler(this.cmdProgramPath_Click);
      // 
      // reportList
      // 
      this.reportList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
      this.reportList.CheckOnClick = true;
      this.reportList.FormattingEnabled = true;
      this.reportList.HorizontalScrollbar = true;
      this.reportList.IntegralHeight = false;
      this.reportList.Location = new System.Drawing.Point(12, 85);
      this.reportList.Name = "reportList";
      this.reportList.Size = new System.Drawing.Size(717, 416);
      this.reportList.TabIndex = 13;
      // 
      // cmdSelectAll
      // 
      this.cmdSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.cmdSelectAll.Location = new System.Drawing.Point(12, 507);
      this.cmdSelectAll.Name = "cmdSelectAll";
      this.cmdSelectAll.Size = new System.Drawing.Size(75, 23);
      this.cmdSelectAll.TabIndex = 14;
      this.cmdSelectAll.Text = "&Select All";
      this.cmdSelectAll.UseVisualStyleBackColor = true;
      this.cmdSelectAll.Click += new System.EventHandler(this.cmdSelectAll_Click);
      // 
      // cmdNone
      // 
      this.cmdNone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.cmdNone.Location = new System.Drawing.Point(93, 507);
      this.cmdNone.Name = "cmdNone";
      this.cmdNone.Size = new System.Drawing.Size(75, 23);
      this.cmdNone.TabIndex = 15;
      this.cmdNone.Text = "Select &None";
      this.cmdNone.UseVisualStyleBackColor = true;
      this.cmdNone.Click += new System.EventHandler(this.cmdNone_Click);
      // 
      // cmdSwap
      // 
      this.cmdSwap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.cmdSwap.Location = new System.Drawing.Point(174, 507);
      this.cmdSwap.Name = "cmdSwap";
      this.cmdSwap.Size = new System.Drawing.Size(75, 23);
      this.cmdSwap.TabIndex = 16;
      this.cmdSwap.Text = "S&wap";
      this.cmdSwap.UseVisualStyleBackColor = true;
      this.cmdSwap.Click += new System.EventHandler(this.cmdSwap_Click);
      // 
      // timer1
      // 
      this.timer1.Interval = 500;
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // RunConverts
      // 
      this.RunConverts.WorkerReportsProgress = true;
      this.RunConverts.DoWork += new System.ComponentModel.DoWorkEventHandler(this.RunConverts_DoWork);
      this.RunConverts.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.RunConverts_RunWorkerCompleted);
      this.RunConverts.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.RunConverts_ProgressChanged);
      // 
      // progressBar1
      // 
      this.progressBar1.Location = new System.Drawing.Point(12, 515);
      this.progressBar1.Name = "progressBar1";
      this.progressBar1.Size = new System.Drawing.Size(398, 15);
      this.progressBar1.TabIndex = 17;
      this.progressBar1.Visible = false;
      // 
      // ReportConverter
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(741, 542);
      this.Controls.Add(this.cmdSwap);
      this.Controls.Add(this.cmdNone);
      this.Controls.Add(this.cmdSelectAll);
      this.Controls.Add(this.reportList);
      this.Controls.Add(this.cmdProgramPath);
      this.Controls.Add(this.chkRecursive);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.cmdBrowse);
      this.Controls.Add(this.txtPath);
      this.Controls.Add(this.cmdConvert);
      this.Controls.Add(this.progressBar1);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.MaximizeBox = false;
      this.MinimumSize = new System.Drawing.Size(440, 286);
      this.Name = "ReportConverter";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Batch Report Converter";
      this.ResumeLayout(false);
      this.PerformLayout();

      }

    public ReportConverter(string[] args)
      {
      _Username = "";
      _Password = "";

      //strip username and password from command line.
      int dataPathCount = args.Length;
      // dataPathCount counts the arguments that are not /U or /P, and command-line mode needs at
      // least one. For example, {"/Ua", "/Pb", "x.srt"} gives 3 - 2 = 1. A .scc argument still
      // counts here even though the worker skips it. Credentials alone open the GUI.
      _bCLI = false;
      if (args.Length > 0)
        {
          foreach (string arg in args)
          {
              // Substring(2) keeps the rest of the argument, so "/Uadmin" gives "admin"; a
              // repeated /U or /P overwrites the earlier value, and each repeat still lowers the
              // count.
              if (arg.StartsWith("/U"))
              {
                  _Username = arg.Substring(2);
                  dataPathCount--;
              }
              if (arg.StartsWith("/P"))
              {
                  _Password = arg.Substring(2);
                  dataPathCount--;
              }
          }
        if (dataPathCount > 0)
          _bCLI = true;
        }

      if (_bCLI)
        {
          // Convert.log is opened for append in the current working directory and stays open until
          // the dialog closes.
          using (TextWriter logFile = new StreamWriter(Directory.GetCurrentDirectory() + "\\Convert.log", true))
            {
            //run in CLI mode.
            _ProgressWin = new SingleProgress();
            _args = args;
						// The worker is built here because InitializeComponent isn't called in
						// this mode, and its handlers must be attached before RunWorkerAsync.
						RunConverts = new System.ComponentModel.BackgroundWorker();
						RunConverts.WorkerReportsProgress = true;
						RunConverts.DoWork += new System.ComponentModel.DoWorkEventHandler(this.RunConverts_DoWork);
						RunConverts.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.RunConverts_RunWorkerCompleted);
						RunConverts.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.RunConverts_ProgressChanged);

            // RunWorkerAsync returns at once; the message loop of ShowDialog below is what lets
            // the worker's progress and completion events run on this thread.
            RunConverts.RunWorkerAsync();

            _ProgressWin.ShowDialog();
          }
          // Reached only after the dialog has closed, which happens once every argument has been
          // processed.
          Close();
        }
      else
        {
          InitializeComponent();
          // A non-empty path raises TextChanged, which starts timer1 and so fills the list shortly
          // after the form appears.
          txtPath.Text = GetProgramPath();
        }
      }

    /// <summary>
    /// Get the credentials from the DataSourceRegistry.
    /// </summary>
    /// <param name="username"></param>
    /// <param name="password"></param>
    private void GetCredentials(out string Username, out string Password)
      {
      Username = "";
      Password = "";

      DataSourceRegistry dataSourceRegistry = new DataSourceRegistry();
      if (dataSourceRegistry == null)
        {
        Username = "";
        Password = "";
        return;
        }

      // A missing entry, or one with an empty configuration, leaves both outputs empty, so
      // cmdConvert_Click starts no helper thread.
      RegisteredDataSource regDataSource = dataSourceRegistry.GetRegistered("Manufacturingv13");
      if (regDataSource == null || regDataSource.Configuration == null || regDataSource.Configuration.ToString() == "")
        {
        Username = "";
        Password = "";
        return;
        }

      // Provider string is a list of "key=value" pairs separated by ';', including "User ID" and "Password".

      string[] sections = regDataSource.Configuration.ToString().Split(';');
      foreach (string section in sections)
        {
        // Keys are matched exactly and case-sensitively, and only the text up to the next '=' is
        // kept as the value; a later pair with the same key overwrites an earlier one.
        string[] pair = section.Split('=');
        if (pair[0] == "User ID")
          Username = pair[1];
        if (pair[0] == "Password")
          Password = pair[1];
        }
      }

    /// <summary>
    /// Toggles each control directly on the form; cmdConvert_Click disables them before converting
    /// and re-enables them in its finally block.
    /// </summary>
    private void DisableChildren(bool disable)
      {
      // Disable all the controls on the form.
      foreach (Control c in Controls)
        {
        c.Enabled = !disable;
        }
      }

    private void cmdConvert_Click(object sender, EventArgs e)
      {
      // Set the wait cursor.
      Cursor = Cursors.WaitCursor;

      // Automatically enter password if needed, but wait for dialog to paint.
      if (_Username == "")
        GetCredentials(out _Username, out _Password);
      
      // Disable the controls.
      DisableChildren(true);

      // Setup dialog thread if appropriate.
      Password pswd = new Password(_Username, _Password);
      // The helper gets the credentials and runs on its own thread while the conversions block
      // this one; it is started only when a username is known.
      System.Threading.Thread pwThread = new System.Threading.Thread(pswd.EnterUsernamePassword);
      if (_Username != "")
        {
          pwThread.Start();
        }

      try
        {
        // The count is taken once. Items are rewritten in place and checked again, so
        // CheckedIndices[i] keeps naming the same entry.
        int NumSelectedItems = reportList.CheckedItems.Count;
        // Both files are opened in append mode in the chosen folder, so repeated runs add rows
        // rather than replacing them.
        using (TextWriter ReportTypeFile = new StreamWriter(txtPath.Text + "\\ReportType.csv", true))
          {
          using (TextWriter logFile = new StreamWriter(txtPath.Text + "\\Convert.log", true))
            {
            cmdSelectAll.Visible = false;
            cmdNone.Visible = false;
            cmdSwap.Visible = false;
            cmdConvert.Visible = false;
            progressBar1.Enabled = true;
            // The maximum equals the number of checked entries, so one step per file fills the bar
            // exactly.
            progressBar1.Maximum = NumSelectedItems;
            progressBar1.Value = 0;
            progressBar1.Visible = true;

            for (int i = 0; i < NumSelectedItems; i++)
              {
              string path = reportList.CheckedItems[i].ToString();
              // "Converted: " is 11 characters, so stripping it restores the path and a second run
              // converts the file again. Other result prefixes aren't stripped, so such an entry
              // comes back as "Unable to find report file".
              if (path.StartsWith("Converted: "))
                {
                path = path.Substring(11);
                }
              // This runs before DoConvert, so the type is recorded even when conversion fails. A
              // missing file has no type, and DoConvert reports it.
              if (File.Exists(path))
                OutputReportType(ReportTypeFile, path);
              string result = DoConvert(path, _Username, _Password);
              // update the list.
              int index = reportList.CheckedIndices[i];
              reportList.Items[index] = result;
              reportList.SetItemChecked(index, true);
              // Selecting the entry just written highlights the one most recently processed.
              reportList.SetSelected(index, true);
              logFile.WriteLine(result);
              progressBar1.Value += 1;
              // The loop runs on the UI thread, so this lets the bar and the list repaint between
              // files.
              Application.DoEvents();
              }

            progressBar1.Visible = false;
            cmdSelectAll.Visible = true;
            cmdNone.Visible = true;
            cmdSwap.Visible = true;
            cmdConvert.Visible = true;
            }
          }
        }
      finally
        {
        // This runs even when the conversion throws, so the helper thread always ends.
        if (pwThread.IsAlive)
          { 
            pswd.Stop(); 
          pwThread.Join();
          }

        // Enable the controls.
        DisableChildren(false);

        // Remove the wait cursor.
        Cursor = Cursors.Default;
        }
      }


    /// <summary>
    /// Reads the single byte at offset 8 of the file, or -1 if the file is shorter than nine bytes.
    /// It writes one row of directory, file name without extension, then that number; for
    /// C:\r\a.srt the row begins "C:\r,a,".
    /// </summary>
    private void OutputReportType(TextWriter ReportTypeFile, string path)
      {
      //check the report type
      FileStream rptFile = new FileStream(path, FileMode.Open, FileAccess.Read);
      //skip first 8 bytes
      rptFile.Seek(8, SeekOrigin.Begin);
      int reportType = rptFile.ReadByte();
      rptFile.Close();
      // output the directory, file name and report type to the report type file.
      ReportTypeFile.WriteLine("{1},{0},{2}", Path.GetFileNameWithoutExtension(path), Path.GetDirectoryName(path), reportType);
      }

    private void cmdBrowse_Click(object sender, EventArgs e)
      {
      // Show the FolderBrowserDialog.
      rootFolder.SelectedPath = txtPath.Text;
      rootFolder.Description = "Select the root of the tree in which you want to convert reports";
      DialogResult result = rootFolder.ShowDialog();
      // Only Cancel keeps the old path; the list is rebuilt in either case.
      if (DialogResult.Cancel != result)
        {
        txtPath.Text = rootFolder.SelectedPath;
        }

      UpdateList();
      }
    private void cmdProgramPath_Click(object sender, EventArgs e)
      {
      txtPath.Text = GetProgramPath();
      UpdateList();
      }
    /// <summary>
    /// Returns the ProgramFiles value of the current user's company key, or an empty string when
    /// the key is absent; an empty path makes UpdateList do nothing.
    /// </summary>
    private string GetProgramPath()
      {
      using (RegistryKey companyKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Sage\\Line 50 Manufacturing\\Company"))
        if (companyKey != null)
          return companyKey.GetValue("ProgramFiles").ToString();
        else
          return "";
      }


    /// <summary>
    /// A folder that doesn't exist leaves the previous list untouched. Every rebuild clears the
    /// check marks and the earlier conversion results.
    /// </summary>
    private void UpdateList()
      {
      if (Directory.Exists(txtPath.Text))
      {
        // Set the wait cursor.
        Cursor = Cursors.WaitCursor;

        reportList.BeginUpdate();
        reportList.Items.Clear();
        AddFiles(txtPath.Text);
        reportList.EndUpdate();
        
        // Remove the wait cursor.
        Cursor = Cursors.Default;
        }
      }

    /// <summary>
    /// Adds full paths grouped by extension in the order .srt, .sly, .slt, .slb, .stm. Because
    /// Directory.GetFiles matches a three-letter extension pattern against longer extensions too,
    /// "*.srt" also picks up names ending in ".srtx".
    /// </summary>
    private void AddFiles(string path)
      {
      string[] files = Directory.GetFiles(path, "*.srt");
      foreach (string file in files)
        {
        reportList.Items.Add(file);
        }

      files = Directory.GetFiles(path, "*.sly");
      foreach (string file in files)
        {
        reportList.Items.Add(file);
        }

      files = Directory.GetFiles(path, "*.slt");
      foreach (string file in files)
        {
        reportList.Items.Add(file);
        }
			files = Directory.GetFiles(path, "*.slb");
			foreach (string file in files)
				{
				reportList.Items.Add(file);
				}

			files = Directory.GetFiles(path, "*.stm");
			foreach (string file in files)
				{
				reportList.Items.Add(file);
				}

      if (chkRecursive.Checked)
        {
        string[] dirs = Directory.GetDirectories(path);
        foreach (string dir in dirs)
          {
          // The test runs on the whole upper-cased path, so any folder whose name ends in
          // DEMODATA, in any case, is skipped together with everything beneath it.
          if (!dir.ToUpper().EndsWith("DEMODATA"))
            {
            AddFiles(dir);
            }
          }
        }
      }

    private void chkRecursive_CheckedChanged(object sender, EventArgs e)
      {
      UpdateList();
      }

    private void cmdSelectAll_Click(object sender, EventArgs e)
      {
      // Set the wait cursor.
      Cursor = Cursors.WaitCursor;

      reportList.BeginUpdate();
      for (int i = 0; i < reportList.Items.Count; i++)
        {
        reportList.SetItemChecked(i, true);
        }
      reportList.EndUpdate();

      // Remove the wait cursor.
      Cursor = Cursors.Default;      
      }

    private void cmdNone_Click(object sender, EventArgs e)
      {
      // Set the wait cursor.
      Cursor = Cursors.WaitCursor;

      reportList.BeginUpdate();

      for (int i = 0; i < reportList.Items.Count; i++)
        {
        reportList.SetItemChecked(i, false);
        }

      reportList.EndUpdate();

      // Remove the wait cursor.
      Cursor = Cursors.Default;      
      }

    private void cmdSwap_Click(object sender, EventArgs e)
      {
      // Set the wait cursor.
      Cursor = Cursors.WaitCursor;

      reportList.BeginUpdate();

      for (int i = 0; i < reportList.Items.Count; i++)
        {
        // Inverts each entry on its own, so for example checked, unchecked, checked becomes
        // unchecked, checked, unchecked.
        reportList.SetItemChecked(i, !reportList.GetItemChecked(i));
        }

      reportList.EndUpdate();

      // Remove the wait cursor.
      Cursor = Cursors.Default;      
      }

    private void txtPath_TextChanged(object sender, EventArgs e)
      {
      // Start timer.
      timer1.Start();
      }

    /// <summary>
    /// Stopping first makes each burst of edits produce a single rebuild.
    /// </summary>
    private void timer1_Tick(object sender, EventArgs e)
      {
      // Stop and update list.
      timer1.Stop();
      UpdateList();
      }

    /// <summary>
    /// Runs on a thread-pool thread, in argument order. The .scc test compares the extension
    /// exactly, so ".SCC" is not skipped.
    /// </summary>
    private void RunConverts_DoWork(object sender, DoWorkEventArgs e)
      {
      foreach (string path in _args)
        {
        if (!path.StartsWith("/U") && !path.StartsWith("/P") && Path.GetExtension(path) != ".scc")
          {
            _Result = DoConvert(path, _Username, _Password);
            // The percentage is unused. Each result goes with its own report, because the worker
            // may overwrite _Result before ProgressChanged runs.
            RunConverts.ReportProgress(0, _Result);
          }
        }
      }

    private void RunConverts_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
      // now close the form
      MethodInvoker closeForm = delegate { _ProgressWin.DialogResult = DialogResult.OK; };
      // Invoke sets the result on the dialog's thread, which ends ShowDialog in the constructor
      // even from inside an open message box's loop, where Close would leave it open.
      _ProgressWin.Invoke(closeForm);
      }

    /// <summary>
    /// Runs on the thread that started the worker. The worker keeps converting while a box is open,
    /// and the loop of an open box can show the next result in another box.
    /// </summary>
    private void RunConverts_ProgressChanged(object sender, ProgressChangedEventArgs e)
      {
      MessageBox.Show(this, (string)e.UserState);
      }

    /// <summary>
    /// Never throws. It returns a one-line status: file not found, converted, failed when the
    /// converter returns null, or the exception message. With a username it adds User ID and
    /// Password attributes to the registered provider before the three-argument Convert and removes
    /// them after that call returns.
    /// </summary>
    internal string DoConvert(string path, string username, string password)
      {
      if (!File.Exists(path))
      {
        return "Unable to find report file: " + path;
      }
      try
      {
        Application.DoEvents();
        IReport RetReport = new Report();

        // if no username password provided then don't set the datasource.
        if (string.IsNullOrEmpty(username))
          {
          RetReport = Sage.Reporting.Conversion.ReportReader.Convert(path);
          }
          // else set the datasource and callthe 3 arg version of convert.
        else
          {
          DataSourceRegistry registry = new DataSourceRegistry();
          IDataProvider mfgDataProvider = registry["Manufacturingv13"];
          if (mfgDataProvider != null)
            {
            if (mfgDataProvider.Attributes == null)
              {
              mfgDataProvider.Attributes = new Attributes();
              }
            mfgDataProvider.Attributes.Add(new Sage.Query.Engine.Attribute("User ID", username));
            mfgDataProvider.Attributes.Add(new Sage.Query.Engine.Attribute("Password", password));

            RetReport = Sage.Reporting.Conversion.ReportReader.Convert(path, username, password);

            // Remove the new attributes cos we are BAAAAAAD and dont want to leave this changed.
            mfgDataProvider.Attributes.Remove("User ID");
            mfgDataProvider.Attributes.Remove("Password");
            }
          else
            {
            throw new Exception("DataSourceRegistry doesn't have a record for Manufacturingv13 (have you run Line 50 Manufacturing yet?)");
            }
          }

        Application.DoEvents();
        if (RetReport != null)
        {
          string ext = "report";
          // An unlisted type keeps the default "report" extension.
          switch (RetReport.ReportType)
          {
            case ReportType.Report:
              ext = "report";
              break;
            case ReportType.Layout:
              ext = "layout";
              break;
            case ReportType.Letter:
              ext = "letter";
              break;
            case ReportType.Label:
              ext = "label";
              break;
            case ReportType.Template:
              ext = "template";
              break;
            case ReportType.Form:
              ext = "form";
              break;
          }
          // Only command-line mode refuses to overwrite; the interactive path replaces an existing
          // converted file.
          if (_bCLI)
            {
            if (File.Exists(Path.ChangeExtension(path, ext)))
              {
              return "File "+Path.ChangeExtension(path, ext)+" already exists";
              }
            }
          // ChangeExtension swaps only the last extension, so C:\r\a.srt converted as a Layout is
          // saved as C:\r\a.layout next to the source.
          string ConvertedPath = Path.ChangeExtension(path, ext);
          // OR-ing keeps any flags the converter already set.
          RetReport.Flags = RetReport.Flags | ReportFlags.ReportDesignerConversion;
          ReportFile.SaveToFile(RetReport, ConvertedPath);
          return "Converted: " + path;
        }
        else
        {
          return "Conversion failed: " + path;
        }
      }
      catch (Exception ex)
      {
          return "Exception thrown: " + path +": "+ex.Message;
      }
      }

    /// <summary>
    /// Returns true on the first match: a table name found anywhere in a section's filter
    /// expression, at the start of a Variable's expression, or anywhere in a Textbox's conditional
    /// formatting. Children are checked whether or not the section has a filter, null sections are
    /// skipped, and an empty tables array gives false.
    /// </summary>
    private bool PageContains(string[] tables, Page page)
      {
      foreach (ISection section in page.Children)
      {
        if (section == null) { continue; }
        if (section.FilterExpression != null)
          foreach (string table in tables)
          {
            if (section.FilterExpression.Contains(table)) { 
              return true;
            }
          }
          foreach (object obj in section.Children)
          {
            Variable elem = obj as Variable;
            if (elem != null)
            {
              foreach (string table in tables)
              {
                if (elem.Expression.StartsWith(table))
                {
                  return true;
                }
              }
            }
            Textbox textbox = obj as Textbox;
            if (textbox != null)
            {
              if (textbox.ConditionalFormatting != null)
              {
                foreach (string table in tables)
                {
                  if (textbox.ConditionalFormatting.Contains(table))
                  {
                    return true;
                }
              }
            }
          }
        }
      }
      return false;
      }

    }
  }
