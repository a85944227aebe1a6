// Stand-in for a GSM modem on a serial port, and for the GSM call to a controller behind it.
// socat (Debian package socat) makes a pseudo-terminal whose name is the given link; the program
// opens that name as its modem port. This stand-in sits on socat's other end and answers the AT
// dialogue: ATE0/ATE1, AT..., ATD<number> dials (CONNECT, then the call carries the bytes to the
// stand-in controller's TK16L port over 127.0.0.1), +++ after a second of silence returns to
// command mode, ATH hangs up. The controller's end of the call answers "GO DIALUP180" with OK, as
// the controller does before it switches to dial-up; when the controller closes the connection
// the modem reports NO CARRIER.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInController
{
    /// <summary>
    /// GSM modem on a pseudo-terminal.
    /// </summary>
    public class GsmModemService
    {
        private const int GuardTime = 900;

        private readonly string _ttyLink;
        private readonly IPEndPoint _controller;
        private TcpListener _listener;
        private Process _socat;
        private volatile bool _stopped;

        /// <summary>
        /// The commands the modem got, in order (ATE0, ATD..., ATH)
        /// </summary>
        public readonly ConcurrentQueue<string> Commands = new ConcurrentQueue<string>();

        /// <param name="ttyLink">the name of the modem port (a link socat makes to the pseudo-terminal)</param>
        /// <param name="address">loopback address of the stand-in controller</param>
        /// <param name="portTK16L">the stand-in controller's TK16L port</param>
        public GsmModemService(string ttyLink, IPAddress address, int portTK16L)
        {
            _ttyLink = ttyLink;
            _controller = new IPEndPoint(address, portTK16L);
        }

        /// <summary>
        /// Makes the pseudo-terminal and waits until its name is there.
        /// </summary>
        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            int port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            ProcessStartInfo startInfo = new ProcessStartInfo("socat",
                string.Format("PTY,link={0},raw,echo=0 TCP:127.0.0.1:{1}", _ttyLink, port));
            startInfo.UseShellExecute = false;
            _socat = Process.Start(startInfo);
            Socket socket = _listener.AcceptSocket();
            for (int i = 0; i < 100 && !File.Exists(_ttyLink); i++)
            {
                Thread.Sleep(50);
            }
            Thread thread = new Thread(() => Serve(socket));
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            _stopped = true;
            _listener.Stop();
            if (_socat != null && !_socat.HasExited)
            {
                _socat.Kill();
                _socat.WaitForExit(2000);
            }
        }

        /// <summary>
        /// The modem: command mode, or a call carrying the bytes to the controller
        /// </summary>
        private void Serve(Socket terminal)
        {
            bool echo = true;
            StringBuilder line = new StringBuilder();
            Socket call = null;
            DateTime lastData = DateTime.MinValue;
            byte[] block = new byte[4096];
            try
            {
                while (!_stopped)
                {
                    if (call != null && call.Poll(0, SelectMode.SelectRead))
                    {
                        int count = call.Available > 0 ? call.Receive(block) : 0;
                        if (count == 0)
                        {
                            call.Close();
                            call = null;
                            Reply(terminal, "NO CARRIER");
                            continue;
                        }
                        terminal.Send(block, 0, count, SocketFlags.None);
                    }
                    if (!terminal.Poll(10000, SelectMode.SelectRead))
                        continue;
                    int received = terminal.Receive(block);
                    if (received == 0)
                        break;
                    if (call != null)
                    {
                        string text = Encoding.ASCII.GetString(block, 0, received);
                        if (text == "+++" && (DateTime.UtcNow - lastData).TotalMilliseconds >= GuardTime)
                        {
                            // command mode with the call held
                            Reply(terminal, "OK");
                            lastData = DateTime.UtcNow;
                            Socket held = call;
                            call = null;
                            string command = ReadCommand(terminal, echo);
                            if (command == null)
                                break;
                            Commands.Enqueue(command);
                            // ATH (or any other command) ends the call
                            held.Close();
                            Reply(terminal, "OK");
                            continue;
                        }
                        lastData = DateTime.UtcNow;
                        if (text.StartsWith("GO DIALUP", StringComparison.Ordinal))
                        {
                            // the controller's answer: it goes to dial-up
                            Reply(terminal, "OK");
                            continue;
                        }
                        call.Send(block, 0, received, SocketFlags.None);
                        continue;
                    }
                    for (int i = 0; i < received; i++)
                    {
                        char c = (char)block[i];
                        if (echo)
                            terminal.Send(block, i, 1, SocketFlags.None);
                        if (c == '\n')
                            continue;
                        if (c != '\r')
                        {
                            line.Append(c);
                            continue;
                        }
                        string command = line.ToString().Trim().ToUpperInvariant();
                        line.Length = 0;
                        if (command.Length == 0)
                            continue;
                        Commands.Enqueue(command);
                        if (command.StartsWith("ATD", StringComparison.Ordinal))
                        {
                            call = Dial();
                            Reply(terminal, call != null ? "CONNECT 9600" : "NO CARRIER");
                            lastData = DateTime.UtcNow;
                            // the rest of the block belongs to the call
                            break;
                        }
                        if (command == "ATE0")
                            echo = false;
                        else if (command == "ATE1" || command == "ATE")
                            echo = true;
                        Reply(terminal, command.StartsWith("AT", StringComparison.Ordinal) ? "OK" : "ERROR");
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (call != null)
                    call.Close();
                terminal.Close();
            }
        }

        /// <summary>
        /// One command line in command mode
        /// </summary>
        private string ReadCommand(Socket terminal, bool echo)
        {
            StringBuilder line = new StringBuilder();
            byte[] one = new byte[1];
            while (!_stopped)
            {
                if (terminal.Receive(one) == 0)
                    return null;
                if (echo)
                    terminal.Send(one);
                if (one[0] == '\r')
                {
                    string command = line.ToString().Trim().ToUpperInvariant();
                    if (command.Length > 0)
                        return command;
                    continue;
                }
                if (one[0] != '\n')
                    line.Append((char)one[0]);
            }
            return null;
        }

        private Socket Dial()
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.NoDelay = true;
                socket.Connect(_controller);
                return socket;
            }
            catch (SocketException)
            {
                socket.Close();
                return null;
            }
        }

        private static void Reply(Socket terminal, string result)
        {
            byte[] data = Encoding.ASCII.GetBytes("\r\n" + result + "\r\n");
            terminal.Send(data, 0, data.Length, SocketFlags.None);
        }
    }
}
