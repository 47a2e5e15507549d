/*
 * Opens one end of a Windows named pipe and returns it as an asynchronous FileStream. Server
 * creates the pipe and blocks until a client connects, using an overlapped connect signalled
 * through an event. Client retries opening the existing pipe every 100 ms until it succeeds. Both
 * store the handle in the one field that Dispose closes, and both use the configured size for the
 * pipe and stream buffers.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Alvetro.Utils.AlvetroIO
{
    public class AlvetroPipe : IDisposable
    {
        private string name;
        /// <summary>
        /// Packet size from the constructor, used for both pipe buffer sizes and for the FileStream
        /// buffer.
        /// </summary>
        private uint N_BYTES;
        /// <summary>
        /// Handle from the last Client or Server call, so one instance holds only one pipe end at a
        /// time.
        /// </summary>
        SafeFileHandle fhandle;
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern SafeFileHandle CreateNamedPipe(string pipeName, uint dwOpenMode, uint dwPipeMode, uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut, IntPtr lpSecurityAttributes);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int ConnectNamedPipe(SafeFileHandle hNamedPipe, IntPtr lpOverlapped);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string pipeName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplate);

        public FileStream Client()
        {
            // There is no timeout: the loop polls every 100 ms until the server has created the
            // pipe and CreateFile succeeds.
            while (true)
            {
                fhandle = CreateFile(this.name, /* GENERIC_READ | GENERIC_WRITE */ 0xC0000000, 0x00000000, IntPtr.Zero, /*OPEN_EXISTING*/ 0x3, /*FILE_FLAG_OVERLAPPED*/0x40000000, IntPtr.Zero);
                if (!fhandle.IsInvalid)
                {
                    break;
                }
                Thread.Sleep(100);
            }
            // The handle was opened with FILE_FLAG_OVERLAPPED, so the stream is created with
            // isAsync true to match.
            return new FileStream(fhandle, FileAccess.ReadWrite, (int)this.N_BYTES, true);
        }

        public FileStream Server()
        {
            this.fhandle = CreateNamedPipe(this.name, 0x40000003, 0x00000000, 255, this.N_BYTES, this.N_BYTES, 0x00000000, IntPtr.Zero);
            using (ManualResetEvent connected = new ManualResetEvent(false))
            {
                NativeOverlapped overlapped = new NativeOverlapped();
                overlapped.EventHandle = connected.SafeWaitHandle.DangerousGetHandle();
                // The OVERLAPPED structure is placed in unmanaged memory so its address stays
                // fixed while the connect is pending, and it is freed only after WaitOne returns.
                IntPtr pOverlapped = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeOverlapped)));
                try
                {
                    Marshal.StructureToPtr(overlapped, pOverlapped, false);
                    // A nonzero return, or a failure with any code other than ERROR_IO_PENDING,
                    // goes on without waiting.
                    if (ConnectNamedPipe(this.fhandle, pOverlapped) == 0 && Marshal.GetLastWin32Error() == /*ERROR_IO_PENDING*/ 997)
                    {
                        connected.WaitOne();
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pOverlapped);
                }
            }
            return new FileStream(this.fhandle, FileAccess.ReadWrite, (int)this.N_BYTES, true);
        }

        public AlvetroPipe(string pipeName, uint defPacketSize)
        {
            this.name = pipeName;
            this.N_BYTES = defPacketSize;
        }

        public void Dispose()
        {
            this.fhandle.Close();
            this.fhandle.Dispose();
        }
    }
}
