/*
 * Reads and writes a named NTFS alternate data stream by opening the path "file:stream" through
 * Win32 CreateFile and wrapping the raw handle in a FileStream. The SafeFileHandle is created with
 * ownership, so disposing it closes the native handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SolsaVels.Profiler.Client.Util
{
    internal static class AlternativeDataStreamFileUtil
    {
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_SHARE_READ = 1;
        private const uint FILE_SHARE_WRITE = 2;
        private const uint CREATE_NEW = 1;
        private const uint CREATE_ALWAYS = 2;
        private const uint OPEN_EXISTING = 3;
        private const uint OPEN_ALWAYS = 4;

        /// <summary>
        /// SetLastError lets the Win32 error of a failed open be read afterwards through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "CreateFile", SetLastError = true)]
        private static extern IntPtr CreateFile(string filename, uint desiredAccess, uint shareMode, IntPtr attributes,
                                                uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        public static byte[] ReadBytes(string file, string stream)
        {
            // OPEN_EXISTING means the stream must already exist; its whole length is then read in
            // one call.
            using (var handle = new SafeFileHandle(CreateFile(file + ":" + stream, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero), true))
            using (var fileStream = new FileStream(handle, FileAccess.Read))
            {
                return new BinaryReader(fileStream).ReadBytes((int)fileStream.Length);
            }
        }

        public static void Write(byte[] buffer, string file, string stream)
        {
            // CREATE_ALWAYS creates the stream or truncates an existing one, so the buffer
            // replaces the old content instead of overwriting only its start.
            using (var handle = new SafeFileHandle(CreateFile(file + ":" + stream, GENERIC_WRITE, FILE_SHARE_WRITE, IntPtr.Zero, CREATE_ALWAYS, 0, IntPtr.Zero), true))
            using (var fileStream = new FileStream(handle, FileAccess.Write))
            {
                fileStream.Write(buffer, 0, buffer.Length);
            }
        }
    }
}
