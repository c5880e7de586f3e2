/* Stand-in for the two kernel32.dll console calls that MelviRex makes (AttachConsole and
 * FreeConsole). Windows is not the host here: the process already writes to its terminal, so
 * there is nothing to attach or free, and both report success. App.config maps kernel32.dll to
 * this library (libkernel32.so) on non-Windows hosts. */
int AttachConsole(int dwProcessId)
{
    (void)dwProcessId;
    return 1;
}

int FreeConsole(void)
{
    return 1;
}
