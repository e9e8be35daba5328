/*
 * Switches the Windows screen saver off through the Win32 SystemParametersInfo call the moment an
 * instance is constructed, so a running game is not interrupted.
 */
using System;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using jalvaNex;

using System.Runtime.InteropServices;

namespace jalvaNex
{
    //-------------------------
    // スクリーンセーバーを抑制
    //-------------------------
    class SCLSVR_cancel
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SystemParametersInfo(uint uiAction,
            uint uiParam, IntPtr pvParam, uint fWinIni);

        private const uint SPI_SETSCREENSAVEACTIVE = 0x0011;

        public SCLSVR_cancel()
        {
            // uiParam 0 turns the setting off. fWinIni 0 means it is not written to the user
            // profile. The returned bool is not checked.
            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, 0, IntPtr.Zero, 0);
        }//スクリーンセーバーを無効にする

    }//SCLSVR_cancel
}//jalvaNex
