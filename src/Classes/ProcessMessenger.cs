using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace MusicManager.Classes
{
    /// <summary>
    /// Passes a string to another running instance: through WM_COPYDATA on Windows, or through a
    /// loopback TCP connection under Mono.
    /// </summary>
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

            // Type and arguments are joined with no separator. For example, BringToFront without
            // arguments sends just "BringToFront".
            string messageToSend = type + messageArguments;

            if (pLoopback) { return SendLoopback(messageToSend); }

            try
            {
                // Counts one extra char for the terminator: "abc" gives 8 bytes, and Marshal.Copy
                // writes only the 3 chars.
                cds.cbData = (messageToSend.Length + 1) * 2; //2 bytes per char
                cds.lpData = WinAPI.LocalAlloc(0x0040, cds.cbData);
                Marshal.Copy(messageToSend.ToCharArray(), 0, cds.lpData, messageToSend.Length);
                cds.dwData = (IntPtr)1; //Tell the remote proc we are using unicode chars.
                // Blocks until the target window has handled the message.
                int retVal = WinAPI.SendMessage(targetHWnd, WinAPI.WM.COPYDATA, IntPtr.Zero, ref cds);

                // A result of 0 from the receiver means success; the loopback path uses the same
                // rule.
                return (retVal == 0);
            }
            catch (Exception ex)
            {
                Logger.LogException("71854690-2f92-4d5c-a4f3-21be38be39d6", ex);
            }
            finally
            {
                // Frees the copied text whether or not the send threw.
                cds.Dispose();
            }

            return false;
        }

        internal enum MessageType
        {
            BringToFront,
            ReceiveFiles
        }

        #region Mono

        // Under Mono (X11) no window message reaches another process, MainWindowHandle is 0 and Process names every
        // other mono program "mono-sgen": the running Music Manager listens on a loopback port instead (written with
        // its process id to a file of its data folder) and hands what it receives to its main window as the
        // WM_COPYDATA that Windows would have delivered.
        internal static readonly bool pLoopback = Type.GetType("Mono.Runtime") != null && Environment.OSVersion.Platform == PlatformID.Unix;

        /// <summary>
        /// Holds "&lt;pid&gt; &lt;port&gt;", for example "1234 40211".
        /// </summary>
        private static readonly string pInstanceFile = Path.Combine(Paths.AppData, "ProcessMessenger");

        private static TcpListener pListener = null;

        /// <summary>
        /// The running processes of the program (under Mono: the one that listens, if it still runs).
        /// </summary>
        internal static Process[] GetProcessesByName(string name)
        {
            if (!pLoopback) { return Process.GetProcessesByName(name); }

            try
            {
                int port;
                Process running = GetListeningProcess(out port);
                // Under Mono at most one process is returned.
                if (running != null) { return new Process[] { running }; }
            }
            catch (Exception ex)
            {
                Logger.LogException("21aa8169-8c5c-4df4-b4a0-50596a5499fa", ex);
            }

            // The array is empty when there is no listener file, the listed process has ended, or
            // the file cannot be read.
            return new Process[0];
        }

        internal static bool Responding(Process process)
        {
            // Under Mono a listener that has not exited counts as responding.
            return pLoopback ? !process.HasExited : process.Responding;
        }

        private static Process GetListeningProcess(out int port)
        {
            port = 0;
            if (!File.Exists(pInstanceFile)) { return null; }

            string[] instance = File.ReadAllText(pInstanceFile).Split(' ');
            // A malformed file throws here, and the callers catch and log it.
            port = int.Parse(instance[1]);
            try
            {
                return Process.GetProcessById(int.Parse(instance[0]));
            }
            catch (ArgumentException)
            {
                // GetProcessById throws ArgumentException when no process has that id.
                return null; // it doesn't run any more
            }
        }

        /// <summary>
        /// Under Mono: lets a second start reach the target window (the main window) until StopListening.
        /// </summary>
        internal static void Listen(Control target)
        {
            if (!pLoopback) { return; }

            try
            {
                IntPtr handle = target.Handle; // messages are delivered through Invoke, which needs the window made
                // Port 0 lets the system pick a free port; the real port is read after Start.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                pListener = listener;
                // The file is written after Start, so a second start never finds a port that is
                // not yet listening.
                File.WriteAllText(pInstanceFile, Process.GetCurrentProcess().Id + " " + ((IPEndPoint)listener.LocalEndpoint).Port);

                Thread receiver = new Thread(delegate() { Receive(listener, target); });
                // The thread runs in the background, so it does not keep the process alive.
                receiver.IsBackground = true;
                receiver.Start();
            }
            catch (Exception ex)
            {
                Logger.LogException("aa52ca19-04bf-42a6-b53a-821284e6aef1", ex);
            }
        }

        internal static void StopListening()
        {
            try
            {
                TcpListener listener = pListener;
                if (listener == null) { return; }

                pListener = null; // first: the receiver then takes the end of its wait for what it is
                listener.Stop();
                File.Delete(pInstanceFile);
            }
            catch (Exception ex)
            {
                Logger.LogException("dd67e4ef-b69d-4253-a4d2-19f67d35c67c", ex);
            }
        }

        private static void Receive(TcpListener listener, Control target)
        {
            // The loop ends once StopListening clears or replaces pListener.
            while (pListener == listener)
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        // The sender's BinaryWriter.Write(string) prefixes the length, which
                        // ReadString consumes.
                        string message = new BinaryReader(stream).ReadString();
                        // Invoke runs Deliver on the UI thread and waits, so the WndProc result
                        // can be sent back.
                        int result = (int)target.Invoke(new Func<Control, string, int>(Deliver), target, message);
                        new BinaryWriter(stream).Write(result);
                    }
                }
                catch (Exception ex)
                {
                    // After StopListening, the exception from the closed listener is expected and
                    // is not logged.
                    if (pListener == listener)
                    {
                        Logger.LogException("5a924d96-a3ab-4840-b247-199c8ae89fd5", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the message to the target's WndProc as a WM_COPYDATA, as SendMessage does on Windows; returns its result.
        /// </summary>
        private static int Deliver(Control target, string message)
        {
            WinAPI.CopyDataStruct cds = new WinAPI.CopyDataStruct();
            IntPtr lParam = IntPtr.Zero;

            try
            {
                cds.cbData = (message.Length + 1) * 2;
                cds.lpData = WinAPI.LocalAlloc(0x0040, cds.cbData);
                Marshal.Copy(message.ToCharArray(), 0, cds.lpData, message.Length);
                cds.dwData = (IntPtr)1;
                // lParam must point to a CopyDataStruct, just as in a real WM_COPYDATA.
                lParam = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
                Marshal.StructureToPtr(cds, lParam, false);

                Message m = Message.Create(target.Handle, (int)WinAPI.WM.COPYDATA, IntPtr.Zero, lParam);
                target.WindowTarget.OnMessage(ref m);

                // Deliver returns -1 when delivery fails, and the sender treats any non-zero
                // result as failure.
                return m.Result.ToInt32();
            }
            catch (Exception ex)
            {
                Logger.LogException("83821be9-8655-4772-97c1-bc376d0fa557", ex);
            }
            finally
            {
                // FreeHGlobal does nothing for IntPtr.Zero, so this also holds when the allocation
                // never happened.
                Marshal.FreeHGlobal(lParam);
                cds.Dispose();
            }

            return -1;
        }

        private static bool SendLoopback(string message)
        {
            try
            {
                int port;
                if (GetListeningProcess(out port) == null) { return false; }

                using (TcpClient client = new TcpClient())
                {
                    // The wait for the reply is limited to 10 seconds. A timeout throws, and the
                    // method returns false.
                    client.ReceiveTimeout = 10000;
                    client.Connect(IPAddress.Loopback, port);
                    NetworkStream stream = client.GetStream();
                    new BinaryWriter(stream).Write(message);

                    return new BinaryReader(stream).ReadInt32() == 0;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("d849bf46-415b-48c5-97f8-3d1ff42d1a4e", ex);
            }

            return false;
        }

        #endregion
    }
}
