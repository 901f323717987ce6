/*
 * Carries length-prefixed UTF-8 string messages both ways over one connected pipe stream.
 * NamedPipeServer builds each connection, subscribes to ReceiveMessage and Disconnected, and only
 * then calls Open. Open starts a background thread that runs ReadSync: it reads a 4-byte header,
 * then exactly that many body bytes, and raises ReceiveMessage once per frame until the stream
 * ends or fails. PushMessage can be called from other threads and writes each frame as one unit
 * under writeLock. Both delegates pass the connection itself, so one handler can serve many
 * clients.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace MoltenCoreDotnet.NamedPipeWrapper
{
    public delegate void ConnectionEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection);
    public delegate void ConnectionMessageEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection, TRead message);

    /// <summary>
    /// One client of a NamedPipeServer. A message travels as its UTF-8 bytes preceded by their
    /// length in 4 bytes, big-endian; TRead and TWrite are string.
    /// </summary>
    public class NamedPipeConnection<TRead, TWrite>
    {
        public int Id { get; private set; }

        public bool IsConnected
        {
            get { return this.pipeStream.IsConnected; }
        }

        internal event ConnectionMessageEventHandler<TRead, TWrite> ReceiveMessage;
        internal event ConnectionEventHandler<TRead, TWrite> Disconnected;

        private readonly PipeStream pipeStream;
        /// <summary>
        /// Header, body and flush are written under this one lock, so two concurrent PushMessage
        /// calls cannot interleave their frames.
        /// </summary>
        private readonly object writeLock = new object();

        internal NamedPipeConnection(int id, PipeStream pipeStream)
        {
            this.Id = id;
            this.pipeStream = pipeStream;
        }

        internal void Open()
        {
            // The thread is a background thread, so it does not keep the process alive. Frames
            // read before handlers are attached are lost, because the events are raised with
            // ?.Invoke.
            new Thread(this.ReadSync) { IsBackground = true }.Start();
        }

        public void PushMessage(TWrite message)
        {
            var body = Encoding.UTF8.GetBytes((string)(object)message);
            // Big-endian length: a 300-byte body (0x0000012C) gives the header bytes 0, 0, 1, 44.
            var header = new byte[] { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length };
            lock (this.writeLock) {
                this.pipeStream.Write(header, 0, header.Length);
                this.pipeStream.Write(body, 0, body.Length);
                this.pipeStream.Flush();
            }
        }

        /// <summary>
        /// Reads until the peer closes the pipe, then closes this end and raises Disconnected.
        /// </summary>
        private void ReadSync()
        {
            try {
                byte[] header;
                while (null != (header = this.ReadExactly(4))) {
                    // Rebuilds the length from the header, so 0, 0, 1, 44 gives 300. A length of 0
                    // returns an empty buffer without reading, which is delivered as an empty
                    // string.
                    var body = this.ReadExactly((header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3]);
                    if (null == body) {
                        break;
                    }
                    this.ReceiveMessage?.Invoke(this, (TRead)(object)Encoding.UTF8.GetString(body));
                }
            } catch (IOException) {
            }
            // A clean end and an IOException both reach this point, so handlers see a broken pipe
            // and a normal close the same way.
            this.pipeStream.Dispose();
            this.Disconnected?.Invoke(this);
        }

        /// <summary>
        /// Returns null when the pipe ends first.
        /// </summary>
        private byte[] ReadExactly(int length)
        {
            var buffer = new byte[length];
            // Read can return fewer bytes than asked, so the loop continues from offset until
            // length is reached. A return of 0 means the peer closed the pipe.
            for (int offset = 0, read; offset < length; offset += read) {
                read = this.pipeStream.Read(buffer, offset, length - offset);
                if (0 == read) {
                    return null;
                }
            }
            return buffer;
        }
    }
}
