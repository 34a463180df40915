/*
 * Stand-in for the Windows CE system library coredll: the one function Frother imports,
 * PostQuitMessage. Under Mono there is no Windows message queue to post WM_QUIT to; the program
 * ends its message loop through the Application.Exit that follows the call.
 */
void PostQuitMessage(int exitCode)
{
    (void)exitCode;
}
