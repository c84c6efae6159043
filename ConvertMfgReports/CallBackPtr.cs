using System;

namespace ConvertMfgReports
  {
  /// <summary>
  /// The callback that EnumWindows calls for each top-level window; returning false stops it.
  /// </summary>
  public delegate bool CallBackPtr(IntPtr hWnd, int lParam);
  }
