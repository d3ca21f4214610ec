/* Stand-in for the native loader PPTZSStartAddin(64).dll that registers the add-in with COM on Windows:
   there is no COM here, so registering and unregistering do nothing and report S_OK. */
int DllRegisterServer(void) { return 0; }
int DllUnregisterServer(void) { return 0; }
