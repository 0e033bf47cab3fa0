/*
 * Stand-in for user32.dll off Windows: Mono has no user32, so teldeZaLoginForm's Load handler
 * would fail on its SetForegroundWindow call. Built into libuser32.so next to the exe and mapped
 * there by App.config. There is no window manager to ask: it reports success for any window.
 */
int SetForegroundWindow(void *hWnd)
{
    return hWnd != 0;
}
