/*
 * Small fixed-size dialog with a marquee progress bar and no control box, shown modally during
 * command-line conversions until the converter sets its DialogResult.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ConvertMfgReports
  {
  public class SingleProgress : Form
    {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ProgressBar progressBar1;

    public SingleProgress()
      {
      InitializeComponent();
      }

    protected override void Dispose(bool disposing)
      {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
      }

    private void InitializeComponent()
      {
      this.progressBar1 = new System.Windows.Forms.ProgressBar();
      this.SuspendLayout();
      // 
      // progressBar1
      // 
      this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
			this.progressBar1.Location = new System.Drawing.Point(12, 12);
      this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(254, 19);
			this.progressBar1.Step = 1;
      this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
      this.progressBar1.TabIndex = 0;
      this.progressBar1.UseWaitCursor = true;
      // 
      // SingleProgress
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(274, 39);
      this.ControlBox = false;
      this.Controls.Add(this.progressBar1);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SingleProgress";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Converting Report";
      this.UseWaitCursor = true;
      this.ResumeLayout(false);

      }
    }
  }
