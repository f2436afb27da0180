/* Stand-in for Windows' user32.dll (QuickToggles' BOSS minimise): the window belongs to the engine
   stand-in, so the calls only answer as they would on Windows. Built as user32.dll.so, the name
   .NET probes for DllImport("user32.dll") on Linux and macOS. */
void *GetActiveWindow(void) { return (void *)1; }
int ShowWindow(void *hWnd, int nCmdShow) { return 1; }
