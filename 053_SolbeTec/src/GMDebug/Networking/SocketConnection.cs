/*
 * Runs the debugger's TCP session with the game on a background thread and hands its results to
 * the owner through a concurrent queue. Connect starts the worker; Run connects, writes a packed
 * login struct, waits a bounded time for a signed reply, then loops reading signed,
 * length-prefixed responses until the stream ends or fails. Each outcome it reports, whether
 * logged in, failed, closed or a payload, becomes a Received entry that the owner polls with
 * TryTake. Close sets a flag before closing the client so the worker's resulting read error is not
 * reported as a failure.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using SolbeTec.GMDebug.Debugger;

namespace SolbeTec.GMDebug.Networking
{
    public enum eConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        ConnectionError
    }

    internal enum eNetworkError
    {
        None,
        NULL_Argument,
        Socket_Error,
        General_Exception,
        LoginError,
        InvalidGameStructure,
        VersionError
    };

    /// <summary>
    /// The TCP link to the game. A worker thread connects, logs in (SNetworkLogin answered by an
    /// SLogin_Response header) and then reads the game's responses, each an SLogin_Response
    /// header whose Size bytes of payload follow. The owner takes what arrived with TryTake on its
    /// own thread; sending happens on the owner's thread.
    /// </summary>
    internal class SocketConnection
    {
        /// <summary>
        /// A session yields one LoggedIn, then a Packet per response, and ends with Closed or
        /// Failed.
        /// </summary>
        internal enum eEvent
        {
            LoggedIn,
            Failed,
            Closed,
            Packet
        }

        /// <summary>
        /// Payload is set only for Packet; Error and Message only for entries made by Report.
        /// </summary>
        internal struct Received
        {
            public eEvent Event;
            public eNetworkError Error;
            public string Message;
            public byte[] Payload;
        }

        /// <summary>
        /// Bounds only the wait for the login reply; Run resets the timeout to 0 afterwards.
        /// </summary>
        private const int LOGIN_TIMEOUT_MS = 5000;

        /// <summary>
        /// The worker thread enqueues and the owner's thread dequeues, so the queue must be a
        /// concurrent one.
        /// </summary>
        private readonly ConcurrentQueue<Received> m_received = new ConcurrentQueue<Received>();
        private TcpClient m_client;
        private NetworkStream m_stream;
        /// <summary>
        /// Written by Close on the owner's thread and read by the worker in its catch, hence
        /// volatile.
        /// </summary>
        private volatile bool m_closing;

        public void Connect(string _host, int _port, int _gameId)
        {
            // A background thread does not keep the process alive if the owner exits without
            // closing.
            var worker = new Thread(() => Run(_host, _port, _gameId)) { IsBackground = true, Name = "GMDebugger socket" };
            worker.Start();
        }

        public bool TryTake(out Received _received)
        {
            return m_received.TryDequeue(out _received);
        }

        public bool Send(byte[] _packet)
        {
            try
            {
                // Before the worker has opened the stream m_stream is null, the write is skipped
                // and the method returns false.
                m_stream?.Write(_packet, 0, _packet.Length);
                return m_stream != null;
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is SocketException)
            {
                return false;
            }
        }

        public void Close()
        {
            // Set before closing so that the read error the close causes in Run is recognised as
            // expected and not reported.
            m_closing = true;
            m_client?.Close();
        }

        private void Run(string _host, int _port, int _gameId)
        {
            try
            {
                m_client = new TcpClient();
                m_client.Connect(_host, _port);
                m_stream = m_client.GetStream();
            }
            catch (SocketException e)
            {
                Report(eEvent.Failed, eNetworkError.Socket_Error, e.Message);
                return;
            }
            catch (Exception e)
            {
                // An out-of-range port throws ArgumentOutOfRangeException, which derives from
                // ArgumentException and so is also reported as NULL_Argument.
                Report(eEvent.Failed, e is ArgumentException ? eNetworkError.NULL_Argument : eNetworkError.General_Exception, e.Message);
                return;
            }

            try
            {
                // With Pack=1 the four 4-byte fields give a Size of 16 bytes and no padding, and
                // MemoryMarshal.Write copies them in the machine's byte order.
                var login = new SNetworkLogin
                {
                    SIG1 = SNetworkLogin.NETWORK_SIG1,
                    SIG2 = SNetworkLogin.NETWORK_SIG2,
                    Size = Marshal.SizeOf<SNetworkLogin>(),
                    GameID = _gameId
                };
                byte[] loginBytes = new byte[login.Size];
                MemoryMarshal.Write(loginBytes, in login);
                m_stream.Write(loginBytes, 0, loginBytes.Length);

                // A timeout makes NetworkStream.Read throw IOException, caught below and turned
                // into a login error like a missing or badly signed reply.
                m_client.ReceiveTimeout = LOGIN_TIMEOUT_MS;
                byte[] accepted;
                try
                {
                    accepted = ReadResponse();
                }
                catch (System.IO.IOException)
                {
                    accepted = null;
                }
                if (accepted == null)
                {
                    Report(eEvent.Failed, eNetworkError.LoginError, "the game did not accept the login");
                    return;
                }
                // 0 means no timeout, so the game may stay silent between responses for any length
                // of time.
                m_client.ReceiveTimeout = 0;
                m_received.Enqueue(new Received { Event = eEvent.LoggedIn });

                // ReadResponse returns null both when the stream ends and when a header's
                // signatures are wrong, and both end the loop with the same Closed report.
                while (true)
                {
                    byte[] payload = ReadResponse();
                    if (payload == null)
                        break;
                    m_received.Enqueue(new Received { Event = eEvent.Packet, Payload = payload });
                }
                Report(eEvent.Closed, eNetworkError.None, "the game closed the connection");
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is SocketException)
            {
                // When Close caused the error nothing is enqueued, so the owner sees no final
                // event.
                if (!m_closing)
                    Report(eEvent.Failed, eNetworkError.Socket_Error, e.Message);
            }
            finally
            {
                // Runs on every exit from this block, including the early return after a failed
                // login.
                m_client.Close();
            }
        }

        /// <summary>
        /// One response: its payload, or null when the stream ended or the header's signatures
        /// are wrong.
        /// </summary>
        private byte[] ReadResponse()
        {
            // The header is 12 bytes: three 4-byte fields packed without padding.
            byte[] header = new byte[Marshal.SizeOf<SLogin_Response>()];
            if (!ReadFully(header))
                return null;
            var response = MemoryMarshal.Read<SLogin_Response>(header);
            // A Size of 40 means the next 40 bytes are the payload; a Size of 0 gives an empty
            // array, since ReadFully's loop then does not run.
            if (response.SIG1 != SLogin_Response.NETWORK_RESPONSE_SIG1 || response.SIG2 != SLogin_Response.NETWORK_RESPONSE_SIG2 || response.Size < 0)
                return null;
            byte[] payload = new byte[response.Size];
            return ReadFully(payload) ? payload : null;
        }

        /// <summary>
        /// Read may return fewer bytes than asked, so this loops until the buffer is full; a return
        /// of 0 means the peer closed and any partial data is dropped.
        /// </summary>
        private bool ReadFully(byte[] _buffer)
        {
            int read = 0;
            while (read < _buffer.Length)
            {
                int n = m_stream.Read(_buffer, read, _buffer.Length - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        private void Report(eEvent _event, eNetworkError _error, string _message)
        {
            m_received.Enqueue(new Received { Event = _event, Error = _error, Message = _message });
        }
    }

    /// <summary>
    /// A change of the connection's state; VersionError tells that the game's layout version is
    /// outside the range this debugger reads.
    /// </summary>
    internal class ConnectionEventArgs : EventArgs
    {
        public eConnectionState ConnState { get; }
        public bool VersionError { get; }

        public ConnectionEventArgs(eConnectionState _state, bool _versionError = false)
        {
            ConnState = _state;
            VersionError = _versionError;
        }
    }

    /// <summary>
    /// The game's state as it stands after a response was read.
    /// </summary>
    internal class ReceivedDataEventArgs : EventArgs
    {
        public TargetState TargetState { get; }

        public ReceivedDataEventArgs(TargetState _state)
        {
            TargetState = _state;
        }
    }
}
