using System;
using System.Text;
using System.Threading;

namespace ConvertMfgReports
  {
  /// <summary>
  /// Fills and confirms the ODBC Connect dialog with a known username and password, polling the
  /// windows every 50 ms from EnterUsernamePassword until Stop is called. The user32 calls are
  /// Progress's.
  /// </summary>
  public class Password
    {
    private string _username;
    private string _password;
    private volatile bool _bRunning = true;

    public Password(string username, string password)
      {
      _username = username;
      _password = password;
      }

    public void EnterUsernamePassword()
      {
      CallBackPtr callbackptr = new CallBackPtr(CheckWindow);

      while (_bRunning)
        {
        Thread.Sleep(50);
        Progress.EnumWindows(callbackptr, 0);
        }
      }

    public void Stop()
      {
      _bRunning = false;
      }

    private bool CheckWindow(IntPtr hWnd, int lParam)
      {
      StringBuilder sb = new StringBuilder(Progress.GetWindowTextLength(hWnd) + 1);
      Progress.GetWindowText(hWnd, sb, sb.Capacity);

      if (sb.ToString().StartsWith("Sage Line 50") && sb.ToString().EndsWith("ODBC Connect"))
        {
        Progress.SetDlgItemText(hWnd, 402, _username);
        Progress.SetDlgItemText(hWnd, 403, _password);
        // WM_COMMAND for button 1 confirms the dialog.
        Progress.SendMessage(hWnd, 0x0111, 1, Progress.GetDlgItem(hWnd, 1));
        return false;
        }
      return true;
      }
    }
  }
