using System;
using System.Windows.Forms;

namespace ConvertMfgReports
  {
  static class Program
    {
    /// <summary>
    /// With file arguments the constructor converts them and closes the form itself, so it is not
    /// run.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
      {
      Application.EnableVisualStyles();
      ReportConverter converter = new ReportConverter(args);
      if (!converter.IsDisposed)
        Application.Run(converter);
      }
    }
  }
