/* Stand-in for user32.dll, the Win32 window library, built as libuser32.so where there is no
   Windows. This host has no Win32 windows, so EnumWindows calls back for none and succeeds. */
typedef int (*callback)(void *hWnd, int lParam);

int EnumWindows(callback callPtr, int lParam)
{
    (void)callPtr;
    (void)lParam;
    return 1;
}
