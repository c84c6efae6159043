/*
 * Converts report files to a new report format, either every matching file under a folder with a
 * progress dialog, or one file with no UI and results written to a TextWriter. Convert checks the
 * path and, in UI mode, gathers the files through CountReports. It then calls ConvertReport for
 * each file, which reads the report, adjusts its data source and filter in RepmapAccrepJoins, and
 * saves it beside the source with a .report extension. While this runs, a helper thread polls the
 * top-level windows every 50 ms and fills in and confirms a matching ODBC connect dialog with the
 * stored username and password. The threads share _bRunning, which must be cleared before the
 * helper is joined, and the Cancel button sets _bCancelling, which the loop reads between files.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Threading;
using Sage.Reporting.Engine;
using Sage.Reporting.Model;
using Sage.Reporting.Conversion;

namespace ConvertMfgReports
{
	public class Progress : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lStatus;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.ListBox lstProgress;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Label lProgress;
		private System.Windows.Forms.Button cmdCopy;
		
		/// <summary>
		/// In UI mode this is a folder to scan, and in no-UI mode a single report file; Convert
		/// rejects an empty string or a path that does not exist.
		/// </summary>
		private string	_Path;
		private string  _username;
		private string  _password;
		/// <summary>
		/// Set only in UI mode, from the counted list, and used as the progress bar maximum and the
		/// total in the "n of total" text.
		/// </summary>
		private int		_ReportCount;
		private bool    _bRecursive;
		/// <summary>
		/// True from just before the helper thread starts until the conversions end; the helper
		/// loops while it holds, and cmdCancel_Click uses it to choose between cancelling and
		/// closing.
		/// </summary>
		private bool    _bRunning;
		/// <summary>
		/// Set on the UI thread and seen by the loop only after a file finishes, so the current
		/// file always completes; the loop clears it after stopping.
		/// </summary>
		private bool    _bCancelling;
		/// <summary>
		/// When true the designer controls are never created, so every control access in this class
		/// is guarded by this flag.
		/// </summary>
		private bool    _bNoUI;

		[DllImport("user32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		internal static extern int GetWindowTextLength(IntPtr hWnd);
 
		[DllImport("user32.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		internal static extern int GetWindowText(IntPtr hWnd, [Out()] System.Text.StringBuilder lpString, int nMaxCount);
		
		[DllImport("user32.dll")]
		internal static extern bool SetDlgItemText(IntPtr hDlg, int nIDDlgItem, string lpString);

		[DllImport("user32.dll",SetLastError=true, CharSet=CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd,uint Msg,int wParam,IntPtr lParam);
	
		[DllImport("user32.dll")]
		internal static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem); 

		[DllImport("user32.dll")]
		public static extern int EnumWindows(CallBackPtr callPtr, int lPar);

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lStatus = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.lstProgress = new System.Windows.Forms.ListBox();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.lProgress = new System.Windows.Forms.Label();
			this.cmdCopy = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lStatus
			// 
			this.lStatus.AutoSize = true;
			this.lStatus.Location = new System.Drawing.Point(12, 9);
			this.lStatus.Name = "lStatus";
			this.lStatus.Size = new System.Drawing.Size(0, 13);
			this.lStatus.TabIndex = 0;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(12, 78);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(541, 20);
			this.progressBar1.TabIndex = 1;
			// 
			// lstProgress
			// 
			this.lstProgress.FormattingEnabled = true;
			this.lstProgress.HorizontalScrollbar = true;
			this.lstProgress.Location = new System.Drawing.Point(12, 113);
			this.lstProgress.Name = "lstProgress";
			this.lstProgress.Size = new System.Drawing.Size(541, 238);
			this.lstProgress.TabIndex = 2;
			// 
			// cmdCancel
			// 
			this.cmdCancel.Location = new System.Drawing.Point(285, 360);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(75, 23);
			this.cmdCancel.TabIndex = 5;
			this.cmdCancel.Text = "&Cancel";
			this.cmdCancel.UseVisualStyleBackColor = true;
			this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			// 
			// lProgress
			// 
			this.lProgress.AutoSize = true;
			this.lProgress.Location = new System.Drawing.Point(12, 51);
			this.lProgress.Name = "lProgress";
			this.lProgress.Size = new System.Drawing.Size(0, 13);
			this.lProgress.TabIndex = 4;
			// 
			// cmdCopy
			// 
			this.cmdCopy.Enabled = false;
			this.cmdCopy.Location = new System.Drawing.Point(204, 360);
			this.cmdCopy.Name = "cmdCopy";
			this.cmdCopy.Size = new System.Drawing.Size(75, 23);
			this.cmdCopy.TabIndex = 3;
			this.cmdCopy.Text = "Copy Log";
			this.cmdCopy.UseVisualStyleBackColor = true;
			this.cmdCopy.Click += new System.EventHandler(this.cmdCopy_Click);
			// 
			// Progress
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(565, 395);
			this.Controls.Add(this.cmdCopy);
			this.Controls.Add(this.lProgress);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.lstProgress);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.lStatus);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "Progress";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Progress";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Leaves _bNoUI false, so Convert treats Path as a folder.
		/// </summary>
		public Progress()
		{
			InitializeComponent();

			_bRunning = false;
			_bCancelling = false;
		}

		public Progress(bool bNoUI)
		{
			if ( !bNoUI )
			{
				InitializeComponent();
			}

			_bRunning = false;
			_bCancelling = false;
			_bNoUI = bNoUI;
		} 
 
		public string Path
		{
			set { _Path = value; }
			get { return _Path; }
		}
		
		public string username
		{
			set { _username = value; }
		}

		public string password
		{
			set { _password = value; }
		}

		public bool recursive
		{
			set { _bRecursive = value; }
		}

		/// <summary>
		/// Without a log writer the no-UI results, which that mode writes only to LogFile, are
		/// discarded.
		/// </summary>
		public bool Convert()
		{
			return Convert(TextWriter.Null);
		}

		public bool Convert(TextWriter LogFile)
		{
			if (_bNoUI)
			{
				// Check for file
				if (_Path == "" || !File.Exists(_Path))
				{
					// Couldn't find file, so abort
					return false;
				}
			}
			else
			{
				// Check for folder
				if (_Path == "" || !Directory.Exists(_Path))
				{
					// Couldn't find folder, so abort
					return false;
				}
			}

			// Stays empty in no-UI mode, where only _Path itself is converted.
			ArrayList		FileList = new ArrayList();
			int				ReportsConverted = 0;

            if (!_bNoUI)
			{
				Application.DoEvents();

				lStatus.Text = "Counting reports...";
				this.Cursor = Cursors.WaitCursor;
				// The whole list is built before converting so the progress bar maximum is known
				// up front.
				CountReports(_Path, ref FileList);
				_ReportCount = FileList.Count;
				progressBar1.Maximum = _ReportCount;
				progressBar1.Value = 0;
				lStatus.Text = "Converting reports...";
			}
			_bRunning = true;
			// Started before any conversion so a matching connect dialog that appears while a
			// report converts is answered.
			Thread t = new Thread(new ThreadStart(EnterUsernamePassword));
			t.Start();

			try
			{
				if (!_bNoUI)
				{
					foreach (string Filename in FileList)
					{
						// Counted before converting, so after a cancel the count includes the file
						// just finished, but the label and bar are not updated for it.
						ReportsConverted++;
						ConvertReport(Filename, LogFile);
						if (_bCancelling == true)
						{
							lStatus.Text = "Cancelled...";
							_bCancelling = false;
							break;
						}

						lProgress.Text = ReportsConverted.ToString() + " of " + _ReportCount.ToString();
						progressBar1.Value = ReportsConverted;

						// Pumping messages here lets a Cancel click run between files, which is
						// how _bCancelling gets set during the loop.
						Application.DoEvents();
					}
				}
				else
				{
					ConvertReport(_Path, LogFile);
				}
			}
			finally
			{
				// The flag is cleared before Join because the helper thread loops until it drops; in
				// the other order Join would never return. Both run even when a conversion throws.
				_bRunning = false;
				t.Join();
			}

			if ( !_bNoUI )
			{
				this.Cursor = Cursors.Default;
				cmdCancel.Text = "&Close";
				cmdCopy.Enabled = true;
			}

			// Also true after a cancel or when every file failed; only a missing path gives false.
			return true;
		}

		private void CountReports(string path, ref ArrayList FileList)
		{
			Application.DoEvents();

			string[]	FolderList;
			string[]	FoundFiles;
			
			// Subfolders are walked before this folder's files are added, so with folder R holding
			// a.srt and subfolder S holding b.srt the list is S\b.srt, then R\a.srt.
			FolderList = Directory.GetDirectories(path);

			// now look in the folders found

			if (_bRecursive == true)
			{
				foreach (string Folder in FolderList)
				{
					CountReports(Folder, ref FileList);
				}
			}

			// Within one folder all .srt files come before .sly, .slt, .slb and .stm files, and
			// this list order is the conversion order.
			FoundFiles = Directory.GetFiles(path, "*.srt");
			foreach (string FoundFile in FoundFiles)
			{
				FileList.Add(FoundFile);
			}

			FoundFiles = Directory.GetFiles(path, "*.sly");
			foreach (string FoundFile in FoundFiles)
			{
				FileList.Add(FoundFile);
			}

			FoundFiles = Directory.GetFiles(path, "*.slt");
			foreach (string FoundFile in FoundFiles)
			{
				FileList.Add(FoundFile);
			}

			FoundFiles = Directory.GetFiles(path, "*.slb");
			foreach (string FoundFile in FoundFiles)
			{
				FileList.Add(FoundFile);
			}

			FoundFiles = Directory.GetFiles(path, "*.stm");
			foreach (string FoundFile in FoundFiles)
			{
				FileList.Add(FoundFile);
			}
		}

		private bool ConvertReport(string path, TextWriter LogFile)
		{
			if (!File.Exists(path))
			{
				if (_bNoUI)
				{
					LogFile.WriteLine(path + ": unable to find report file");
				}
				else
				{
					lstProgress.Items.Add (path + ": Unable to find report file");
				}
				return false;
			}

            try
            {
				// A null result is logged as a failed conversion, and any exception from reading,
				// rewriting or saving is caught below, so one bad file does not stop the batch.
				Sage.Reporting.Model.IReport report = ReportReader.Convert(path, _username, _password);

				if (report != null)
				{
					RepmapAccrepJoins(ref report);

					// For example, C:\R\sales.srt is saved as C:\R\sales.report in the same
					// folder.
					string NewFilename = System.IO.Path.ChangeExtension(path, "report");
                    report.Flags |= ReportFlags.EmbedData;
					Sage.Reporting.Engine.Model.ReportFile.SaveToFile(report, NewFilename);
					if (!_bNoUI)
					{
						lstProgress.Items.Add (path + ": Converted");
					}
					else
					{
						LogFile.WriteLine(path + ": Converted");
					}
					return true;
				}

				if (!_bNoUI)
				{
					lstProgress.Items.Add (path + ": Conversion failed");
				}
				else
				{
					LogFile.WriteLine(path + ": Conversion failed");
				}
				return false;

			}
			catch (Exception ex)
			{
				if (_bNoUI)
				{
					LogFile.WriteLine(path + ": Exception thrown: " + ex.Message);
				}
				else
				{
					lstProgress.Items.Add (path + ": Exception thrown: " + ex.Message);
				}
				return false;
			}
		}

		/// <summary>
		/// Changes the report's data source and filter in place for two join patterns; reports
		/// matching neither are left unchanged.
		/// </summary>
		private void RepmapAccrepJoins(ref Sage.Reporting.Model.IReport pReport)
		{
			// Sort out any Accrep nominal accounts
			if (pReport.DataObject != null && pReport.DataObject.Contains(" CATEGORY"))        
			{
				if (!pReport.DataObject.Contains("NOMINAL_LEDGER"))
				{
					bool bStaticJoin = false;
					if (pReport.DataObject.EndsWith("STATIC JOIN COMPANY"))
					{
						bStaticJoin = true;
						// Cuts the clause and the character before it, so "X CATEGORY STATIC JOIN
						// COMPANY" becomes "X CATEGORY" and ends as "X CATEGORY CROSS JOIN
						// NOMINAL_LEDGER STATIC JOIN COMPANY", keeping the static join last.
						pReport.DataObject = pReport.DataObject.Substring(0, pReport.DataObject.IndexOf("STATIC JOIN COMPANY") - 1);
					}

					pReport.DataObject += " CROSS JOIN NOMINAL_LEDGER ";
					
					if (bStaticJoin)
					{
						pReport.DataObject += "STATIC JOIN COMPANY";
					}
				}

				// Limits the cross join to ledger rows whose ACCOUNT_REF lies between the
				// category's LOW and HIGH values.
				if (pReport.FilterExpression == "")
				{
					pReport.FilterExpression = "Compare(NOMINAL_LEDGER.ACCOUNT_REF, CATEGORY.LOW) >= 0 And Compare(NOMINAL_LEDGER.ACCOUNT_REF, CATEGORY.HIGH) <= 0";
				}
				else
				{
					pReport.FilterExpression += " AND Compare(NOMINAL_LEDGER.ACCOUNT_REF, CATEGORY.LOW) >= 0 And Compare(NOMINAL_LEDGER.ACCOUNT_REF, CATEGORY.HIGH) <= 0";
				}
			}

			// Matches each AUDIT_HISTORY_SPLIT transaction to a CLEARED_TRAN_RANGE whose start and
			// end numbers enclose it, joined with AND onto any existing filter.
			if (pReport.DataObject != null && pReport.DataObject.Contains("CLEARED_TRAN_RANGE") && pReport.DataObject.Contains("AUDIT_HISTORY_SPLIT"))        
			{
				if (pReport.FilterExpression != "")
				{
					pReport.FilterExpression += " AND ";
				}
				
				pReport.FilterExpression += "CLEARED_TRAN_RANGE.START_TRAN_NUMBER <= AUDIT_HISTORY_SPLIT.TRAN_NUMBER AND CLEARED_TRAN_RANGE.END_TRAN_NUMBER >= AUDIT_HISTORY_SPLIT.TRAN_NUMBER";
			}
		}

		private void cmdCancel_Click(object sender, System.EventArgs e)
		{
			// After Convert finishes, the button reads Close and _bRunning is false, so a click
			// closes the form.
			if (_bRunning == true)
			{
				_bCancelling = true;
				cmdCancel.Text = "Cancelling...";
			}
			else
			{
				Close();
			}
		}

		/// <summary>
		/// Runs on the helper thread once per top-level window; the buffer holds the title length
		/// plus one for the terminator.
		/// </summary>
		public bool CheckWindow(IntPtr hWnd, int lParam)
		{
			int length = GetWindowTextLength(hWnd);
			System.Text.StringBuilder sb = new System.Text.StringBuilder(length + 1);
			GetWindowText(hWnd, sb, sb.Capacity);
 
			// Returning false stops EnumWindows once the dialog has been filled. Without a
			// username set, the MANAGER account with an empty password is entered.
			if (sb.ToString().StartsWith("Sage Line 50") && sb.ToString().EndsWith("ODBC Connect"))
			{
				SetDlgItemText(hWnd, 402, _username ?? "MANAGER");
				SetDlgItemText(hWnd, 403, _password ?? "");

				// 0x0111 is WM_COMMAND; sending it with wParam 1 and the handle of control 1 acts
				// as a click on that control and confirms the dialog.
				SendMessage(hWnd, 0x0111, 1, GetDlgItem(hWnd, 1));

				return false;
			}

			return true;
		}

		private void EnterUsernamePassword()
		{
			CallBackPtr  callbackptr = new CallBackPtr(CheckWindow);

			// The windows are checked every 50 ms, and the loop ends at the next check after
			// Convert clears _bRunning.
			while (_bRunning == true)
			{
				Thread.Sleep(50);

				EnumWindows(callbackptr, 0);
			}
		}

		private void cmdCopy_Click(object sender, System.EventArgs e)
		{
			Clipboard.Clear();
			string Data = "";

			// Each item becomes one line ending in "\n", including the last item.
			foreach (var Row in lstProgress.Items)
			{
				Data += Row.ToString();
				Data += "\n";
			}

			Clipboard.SetText(Data);
		}
	}
}
