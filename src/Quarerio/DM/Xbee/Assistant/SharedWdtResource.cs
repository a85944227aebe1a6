namespace Quarerio.DM.Xbee.Assistant
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Named one-way message channel between processes. Each message is one file
    /// in a folder named after the channel under the temporary directory; files are
    /// numbered so that the receiver takes them in the order they were sent.
    /// </summary>
    internal static class SharedWdtResource
    {
        internal static string GetDirectory(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "TK16L_SharedWdt_" + name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static string GetOldestMessage(string dir)
        {
            string[] files = Directory.GetFiles(dir, "*.msg");
            if (files.Length == 0)
            {
                return null;
            }
            Array.Sort(files, StringComparer.Ordinal);
            return files[0];
        }
    }

    /// <summary>
    /// Sending side of a named channel.
    /// </summary>
    public class SharedWdtResourceSender
    {
        private readonly string _directory;
        private static long _counter;

        public SharedWdtResourceSender(string name)
        {
            _directory = SharedWdtResource.GetDirectory(name);
        }

        /// <summary>
        /// Puts count bytes of buffer, starting at offset, into the channel as one message.
        /// </summary>
        public void SendBuffer(byte[] buffer, int offset, int count)
        {
            string name = string.Format("{0:D20}_{1:D10}", DateTime.UtcNow.Ticks, Interlocked.Increment(ref _counter));
            string tmpFile = Path.Combine(_directory, name + ".tmp");
            using (FileStream stream = new FileStream(tmpFile, FileMode.CreateNew, FileAccess.Write))
            {
                stream.Write(buffer, offset, count);
            }
            File.Move(tmpFile, Path.Combine(_directory, name + ".msg"));
        }
    }

    /// <summary>
    /// Receiving side of a named channel.
    /// </summary>
    public class SharedWdtResourceReceiver
    {
        private readonly string _directory;

        public SharedWdtResourceReceiver(string name)
        {
            _directory = SharedWdtResource.GetDirectory(name);
        }

        /// <summary>
        /// Size of the oldest waiting message, 0 when none waits.
        /// </summary>
        public int GetBufferSize()
        {
            string file = SharedWdtResource.GetOldestMessage(_directory);
            if (file == null)
            {
                return 0;
            }
            return (int)new FileInfo(file).Length;
        }

        /// <summary>
        /// Takes the oldest waiting message into buffer at offset; returns its length, 0 when none waits.
        /// </summary>
        public int ReceiveBuffer(byte[] buffer, int offset)
        {
            string file = SharedWdtResource.GetOldestMessage(_directory);
            if (file == null)
            {
                return 0;
            }
            byte[] data = File.ReadAllBytes(file);
            File.Delete(file);
            Buffer.BlockCopy(data, 0, buffer, offset, data.Length);
            return data.Length;
        }
    }
}
