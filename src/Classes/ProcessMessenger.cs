using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MusicManager.Classes
{
    internal static class ProcessMessenger
    {
        /// <summary>
        /// Sends the message to the process identified by the target hWnd, identifying the message as type.
        /// </summary>
        internal static bool SendMessage(IntPtr targetHWnd, MessageType type)
        {
            return SendMessage(targetHWnd, type, string.Empty);
        }

        /// <summary>
        /// Sends the message to the process identified by the target hWnd, identifying the message as type, also sending messageArguments to be processed.
        /// </summary>
        internal static bool SendMessage(IntPtr targetHWnd, MessageType type, string messageArguments)
        {
            return SendMessage(targetHWnd, type.ToString(), messageArguments);
        }

        /// <summary>
        /// Sends the message to the process identified by the target hWnd, identifying the message as type, also sending messageArguments to be processed.
        /// </summary>
        internal static bool SendMessage(IntPtr targetHWnd, string type, string messageArguments)
        {
            WinAPI.CopyDataStruct cds = new WinAPI.CopyDataStruct();

            string messageToSend = type + messageArguments;

            try
            {
                cds.cbData = (messageToSend.Length + 1) * 2; //2 bytes per char
                cds.lpData = WinAPI.LocalAlloc(0x0040, cds.cbData);
                Marshal.Copy(messageToSend.ToCharArray(), 0, cds.lpData, messageToSend.Length);
                cds.dwData = (IntPtr)1; //Tell the remote proc we are using unicode chars.
                int retVal = WinAPI.SendMessage(targetHWnd, WinAPI.WM.COPYDATA, IntPtr.Zero, ref cds);

                return (retVal == 0);
            }
            catch (Exception ex)
            {
                Logger.LogException("71854690-2f92-4d5c-a4f3-21be38be39d6", ex);
            }
            finally
            {
                cds.Dispose();
            }

            return false;
        }

        internal enum MessageType
        {
            BringToFront,
            ReceiveFiles
        }
    }
}
