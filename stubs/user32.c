/* Stand-in for Windows' user32.dll: only SystemParametersInfo, which SCLSVR_cancel calls to keep
   the screen saver off. It reports success and changes nothing. */
int SystemParametersInfo(unsigned int uiAction, unsigned int uiParam, void *pvParam, unsigned int fWinIni)
{
    (void)uiAction; (void)uiParam; (void)pvParam; (void)fWinIni;
    return 1;
}
