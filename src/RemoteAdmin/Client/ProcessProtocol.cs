/*
 * Drives a remote administration server through a ClientSocket built on an ITransfer. Each public
 * operation packs its inputs into an Arguments object and starts a background worker thread. It
 * then blocks the caller behind a modal progress form until the worker signals completion. Workers
 * connect (checking the password once per set of credentials), build request bytes with
 * ClientCommand and exchange them through SendCommand, which holds a lock on the socket. They
 * decode and validate each answer with CheckAnswer and finish in CompleteTask, which signals
 * completion and then disconnects. Composite operations such as software and settings updates call
 * the public methods from inside their own worker, so every step runs a nested worker and opens a
 * fresh connection. Results travel back through fields of the Arguments object, which the public
 * method reads after the wait ends.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using Quarerio.Common.Server;
using Quarerio.Public;
using Quarerio.Common.Shared;
using Quarerio.TK16L.Common;
using RemoteAdmin.Protocol;

namespace RemoteAdmin.Client
{
    #region ProcessProtocol

    /// <summary>
    /// COM-visible client that owns one ClientSocket and reuses it, together with the current
    /// credentials and the password-checked flag, across every operation. Every public operation
    /// blocks until its worker finishes, so a caller sees a plain synchronous call that returns
    /// true on success. When a nested operation ends it disconnects the shared socket, so each
    /// following step connects again.
    /// </summary>
    [ProgId("Quarerio.RemoteAdmin")]
	[ComVisible(true)]
	public class ProcessProtocol : IDisposable
	{
        /// <summary>
        /// Holds the state one operation shares between the calling thread and its worker: inputs,
        /// the _result output, the worker thread and a manual-reset event that WaitFor watches. It
        /// also implements IQuarerioProcessShow by forwarding to whichever form RunWorkSplash or
        /// RunWorkInfo attached. Workers therefore report only through args, and reports made while
        /// no form is attached are dropped.
        /// </summary>
        private class Arguments : IQuarerioProcessShow
        {
            /// <summary>
            /// Title given to the progress form, used as the header of every shown message and as
            /// the prefix of log lines.
            /// </summary>
            public string _header = string.Empty;
            /// <summary>
            /// Each operation gets its own ClientCommand, which builds the request bytes and
            /// decodes the server's answers for that operation.
            /// </summary>
            public ClientCommand _clientCommand = new ClientCommand();
            /// <summary>
            /// When true, ShowError and ShowException only log. In the upload, download and update
            /// workers it also turns a failed attempt into a counted automatic retry instead of a
            /// retry prompt.
            /// </summary>
            public bool _silent;
            /// <summary>
            /// Written by the worker and read by the public method after WaitFor returns. It stays
            /// false unless the worker reaches its success path.
            /// </summary>
            public bool _result;
            /// <summary>
            /// Worker thread, started once by RunAsync with this object as its parameter, so each
            /// worker casts the parameter back to its own Arguments subclass.
            /// </summary>
            public Thread _thread;
            public IQuarerioProcessShow _processShow;
            /// <summary>
            /// Starts unsignaled. Completed sets it, and WaitFor polls it to learn that the worker
            /// has finished.
            /// </summary>
            private ManualResetEvent _complete = new ManualResetEvent(false);

            public Arguments(ParameterizedThreadStart doWork)
            {
                // The thread runs the given worker method, which receives this object as its
                // single parameter when RunAsync starts it.
                _thread = new Thread(doWork);
                // As a background thread, a worker that is still running does not keep the process
                // alive once the foreground threads end.
                _thread.IsBackground = true;
            }

            public void SetProcessShow(IQuarerioProcessShow processShow)
            {
                // Called before RunAsync, so the worker's first progress report already reaches
                // the form.
                _processShow = processShow;
            }

            public void RunAsync()
            {
                // Clears the event before the thread starts, so WaitFor cannot return before this
                // worker calls Completed. A Thread can be started only once, so RunAsync is valid
                // once per Arguments object.
                _complete.Reset();
                _thread.Start(this);
            }

            public void WaitFor()
            {
                // The main form decides how the wait behaves. On the UI thread, the loop pumps
                // messages with Application.DoEvents so windows keep repainting. On a worker
                // thread, or when no main form exists, it sleeps 100 ms between checks. Nested
                // operations started from another worker's thread take the sleeping branch.
                Form mainForm = Common.GetMainForm();
                // Polls with a 1 ms timeout instead of blocking, so the loop body can pump
                // messages or sleep between checks.
                while (!_complete.WaitOne(1, false))
                {
                    if (mainForm == null || mainForm.InvokeRequired)
                        Thread.Sleep(100);
                    else
                        Application.DoEvents();
                }
            }

            #region IQuarerioProcessShow Members

            /// <summary>
            /// Each ShowInfo overload forwards unchanged to the attached form and does nothing when
            /// no form is attached. Info messages are shown even when _silent is set.
            /// </summary>
            public void ShowInfo(string header, string message)
            {
                if (_processShow != null)
                    _processShow.ShowInfo(header, message);
            }

            /// <summary>
            /// Progress overload; the upload and download workers pass a percentage from 0 to 100.
            /// </summary>
            public void ShowInfo(string header, int progress)
            {
                if (_processShow != null)
                    _processShow.ShowInfo(header, progress);
            }

            /// <summary>
            /// The third argument carries a line of output text; the update workers use it to build
            /// a running log in the info form.
            /// </summary>
            public void ShowInfo(string header, string message, string outputInfo)
            {
                if (_processShow != null)
                    _processShow.ShowInfo(header, message, outputInfo);
            }

            /// <summary>
            /// Used by the run and test workers to pass exit state, exit code and output or error
            /// text on each server message.
            /// </summary>
            public void ShowInfo(string header, string message, bool hasExited, int exitCode, string outputInfo, string errorInfo)
            {
                if (_processShow != null)
                    _processShow.ShowInfo(header, message, hasExited, exitCode, outputInfo, errorInfo);
            }

            /// <summary>
            /// Always writes the message to the log. It shows it on the form only when the
            /// operation is not silent.
            /// </summary>
            public void ShowError(string header, string message)
            {
                Common.LogError(message);

                if (_processShow != null && !_silent)
                    _processShow.ShowError(header, message);
            }

            /// <summary>
            /// Logs the exception with the caller's message, but builds the shown text from the
            /// header and ex.Message, so the message argument reaches only the log.
            /// </summary>
            public void ShowException(string header, string message, Exception ex)
            {
                Common.LogException(message, ex);

                if (_processShow != null && !_silent)
                    _processShow.ShowError(header, string.Format("Ошибка при выполнении операции: \r\n{0}\r\n\r\n{1}", header, ex.Message));
            }

            /// <summary>
            /// Sets the event before notifying the form, so a caller blocked in WaitFor is released
            /// whatever the form does in its own Completed.
            /// </summary>
            public void Completed()
            {
                _complete.Set();

                if (_processShow != null)
                    _processShow.Completed();
            }

            /// <summary>
            /// Only the attached form can report cancellation; with no form attached the operation
            /// is never treated as canceled.
            /// </summary>
            public bool IsCancel
            {
                get
                {
                    if (_processShow != null && _processShow.IsCancel)
                        return true;
                    return false;
                }
            }

            #endregion
        }

        /// <summary>
        /// Browse inputs and output. _xml collects the XML text returned over all portions, and
        /// _sizePortion is passed with each request.
        /// </summary>
        private class ArgumentsBrowse : Arguments
        {
            public string _rootDirectory = string.Empty;
            public bool _browseChild = true;
            public uint _sizePortion;
            public bool _compress;
            public string _xml = string.Empty;

            public ArgumentsBrowse(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// Upload inputs. When _fileStream is set, the data is read from it, and _fileSource only
        /// supplies the file name for the target path. _countTry limits the silent retries.
        /// </summary>
        private class ArgumentsUpload : Arguments
        {
            public string _fileSource = string.Empty;
            public Stream _fileStream;
            public string _pathTarget = string.Empty;
            public uint _sizePortion;
            public bool _forceCreateDirectory;
            public bool _compress;
            public byte _countTry;

            public ArgumentsUpload(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// Download inputs. The target file is _pathTarget combined with the file name of
        /// _fileSource.
        /// </summary>
        private class ArgumentsDownload : Arguments
        {
            public string _fileSource = string.Empty;
            public string _pathTarget = string.Empty;
            public uint _sizePortion;
            public bool _compress;
            public byte _countTry;

            public ArgumentsDownload(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// RunFile inputs. With _waitForExit true, the worker keeps reading server messages until
        /// one reports that the process has exited.
        /// </summary>
        private class ArgumentsRunFile : Arguments
        {
            public string _fileName = string.Empty;
            public string _arguments = string.Empty;
            public bool _waitForExit = true;

            public ArgumentsRunFile(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// RunTest inputs. _debugMode is passed in the last position of CommandRun.
        /// </summary>
        private class ArgumentsRunTest : Arguments
        {
            public string _fileName = string.Empty;
            public bool _debugMode;

            public ArgumentsRunTest(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// DeleteFile input: the server-side path of the file to delete.
        /// </summary>
        private class ArgumentsDelete : Arguments
        {
            public string _fileName = string.Empty;

            public ArgumentsDelete(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// Shutdown input, passed unchanged to CommandShutdown.
        /// </summary>
        private class ArgumentsShutdown : Arguments
        {
            public int _timeout;

            public ArgumentsShutdown(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// RunTests inputs: the server directory of the tests and the debug flag.
        /// </summary>
        private class ArgumentsTests : Arguments
        {
            public string _testsDirectiory = string.Empty;
            public bool _debugMode;

            public ArgumentsTests(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// UpdateSoft inputs. _replaceShutdown turns on the startup-file upload and reboot before
        /// the program files are uploaded.
        /// </summary>
        private class ArgumentsUpdate : Arguments
        {
            public string _programDirectory = string.Empty;
            public string _programNewVersionDirectory = string.Empty;
            public string _fileStartup = string.Empty;
            public uint _sizePortion;
            public byte _countTry;
            public bool _replaceShutdown;
            public bool _compress;

            public ArgumentsUpdate(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// Pause input in seconds; PauseThread multiplies it by 1000 before comparing it with
        /// elapsed milliseconds.
        /// </summary>
        private class ArgumentsPause : Arguments
        {
            public int _timeout;

            public ArgumentsPause(ParameterizedThreadStart doWork)
				: base(doWork)
			{
			}
		}

		/// <summary>
		/// Shared by the read and write registry operations. A read fills _valueType and _value
		/// from the answer, while a write sends them as inputs.
		/// </summary>
		private class ArgumentsRegistryKey : Arguments
		{
            public RegistryRoot _root;
            public string _subKey = string.Empty;
            public string _valueName = string.Empty;
            public RegistryValueType _valueType;
			public object _value;

			public ArgumentsRegistryKey(ParameterizedThreadStart doWork)
				: base(doWork)
			{
			}
		}

        /// <summary>
        /// CreateEvent inputs plus the _created and _signaled flags decoded from the server's
        /// answer.
        /// </summary>
        private class ArgumentsCreateEvent : Arguments
        {
            public string _eventName = string.Empty;
            public EventMode _eventMode;
            public int _holdTime;
            public bool _created;
            public bool _signaled;

            public ArgumentsCreateEvent(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// Lets RunWorkSplash and RunWorkInfo re-invoke themselves on the main form's thread
        /// through Form.Invoke.
        /// </summary>
        private delegate void RunWorkHandler(Arguments arguments);

        /// <summary>
        /// UpdateSettings inputs. _shutdownAfterUpdate chooses between a reboot and a reload event
        /// as the final step.
        /// </summary>
        private class ArgumentsUpdateSettings : Arguments
        {
            public SettingsType _settingsType;
            public string _settingsFile = string.Empty;
            public bool _shutdownAfterUpdate;

            public ArgumentsUpdateSettings(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// ReadSettingsPath input, plus the resolved server path as output.
        /// </summary>
        private class ArgumentsReadSettingsPath : Arguments
        {
            public SettingsType _settingsType;
            public string _pathSettings = string.Empty;

            public ArgumentsReadSettingsPath(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// ReadXmlValue inputs, plus the values decoded from the answer.
        /// </summary>
        private class ArgumentsReadXmlValue : Arguments
        {
            public string _fileName = string.Empty;
            public string[] _xpaths;
            public string[] _values;

            public ArgumentsReadXmlValue(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }
        /// <summary>
        /// WriteXmlValue inputs. _removeEmptyValue is passed through to CommandWriteXmlValue.
        /// </summary>
        private class ArgumentsWriteXmlValue : Arguments
        {
            public string _fileName = string.Empty;
            public XPathValue[] _xpathValues;
            public bool _removeEmptyValue;

            public ArgumentsWriteXmlValue(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// SetPassword inputs. This _userType is separate from the connection's own _userType field
        /// of ProcessProtocol.
        /// </summary>
        private class ArgumentsSetPassword : Arguments
        {
            public UserType _userType;
            public string _password = string.Empty;
            public bool _shutdownAfterSet;

            public ArgumentsSetPassword(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// Defaults to the local time at construction, and this stays the output when the server's
        /// answer carries no time.
        /// </summary>
        private class ArgumentsGetDateTime : Arguments
        {
            public DateTime _dateTime = DateTime.Now;

            public ArgumentsGetDateTime(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// The time to set. After a successful answer the worker overwrites it with the time the
        /// server returns.
        /// </summary>
        private class ArgumentsSetDateTime : Arguments
        {
            public DateTime _dateTime = DateTime.Now;

            public ArgumentsSetDateTime(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// ReadNetworkSettings outputs: the controller name and one entry per interface whose
        /// driver value is present.
        /// </summary>
        private class ArgumentsReadNetworkSettings : Arguments
        {
            public string _controllerName = string.Empty;
            public NetworkSettings[] _networkSettings;

            public ArgumentsReadNetworkSettings(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }
        /// <summary>
        /// WriteNetworkSettings inputs. A null _networkSettings writes only the controller name.
        /// </summary>
        private class ArgumentsWriteNetworkSettings : Arguments
        {
            public string _controllerName = string.Empty;
            public NetworkSettings[] _networkSettings;
            public bool _shutdownAfterSet;

            public ArgumentsWriteNetworkSettings(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// Parallel arrays, where value i is the answer for name i; GetParamValue depends on that
        /// pairing.
        /// </summary>
        private class ArgumentsRegistryKeys : Arguments
        {
            public RegistryParamName[] _paramsName;
            public RegistryParamValue[] _paramsValue;

            public ArgumentsRegistryKeys(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// _waitChange is in milliseconds and is compared against a stopwatch in
        /// ReadEventRegistryKeysThread.
        /// </summary>
        private class ArgumentsEventRegistryKeys : ArgumentsRegistryKeys
        {
            public string _eventName;
            public int _waitChange;

            public ArgumentsEventRegistryKeys(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// IsEqualFile inputs: a local source file and a server target file. _isEqual stays false
        /// unless both size and CRC match.
        /// </summary>
        private class ArgumentsIsEqualFile : Arguments
        {
            public string _fileSource = string.Empty;
            public string _fileTarget = string.Empty;
            public bool _isEqual;

            public ArgumentsIsEqualFile(ParameterizedThreadStart doWork)
                : base(doWork)
            {
            }
        }

        /// <summary>
        /// File names that CompareUploadFiles moves to the end of each directory's upload order,
        /// matched case-insensitively.
        /// </summary>
        private string[] _launcherFiles = new string[2]{"launcher.cfg", "launcher.cmd"};

        /// <summary>
        /// All operations share the one socket created here. The line description is copied once
        /// from the socket and reused in log and header text.
        /// </summary>
        public ProcessProtocol(ITransfer transfer)
        {
            _clientSocket = new ClientSocket(transfer);
            _lineInfo = _clientSocket.LineInfo;
        }

        /// <summary>
        /// Fixed credentials. ConnectSocket checks them against the server the first time it
        /// connects.
        /// </summary>
        public ProcessProtocol(ITransfer transfer, UserType userType, string password)
            : this(transfer)
        {
            _userType = userType;
            _password = password;
        }

        /// <summary>
        /// ConnectSocket calls the handler on every connect. When the returned credentials differ
        /// from the stored ones, they replace them, the socket is dropped, and the password is
        /// checked again.
        /// </summary>
        public ProcessProtocol(ITransfer transfer, GetPasswordHandler getPasswordHandler)
            : this(transfer)
        {
            _getPasswordHandler = getPasswordHandler;
        }

        #region IDisposable Members

		/// <summary>
		/// Releases the socket. A failure during disposal is logged, not thrown.
		/// </summary>
		public void Dispose()
		{
			try
			{
                _clientSocket.Dispose();
			}
			catch
			{
                Common.LogError("Отключение от сервера");
			}
		}

		#endregion

        public string LineInfo
        {
            get { return _lineInfo; }
        }

        private string _lineInfo = string.Empty;

        /// <summary>
        /// Reads and writes are serialized on this instance's monitor.
        /// </summary>
        public IQuarerioProcessShow ProcessShow
        {
            get
            {
                lock (this)
                    return _processShow;
            }
            set
            {
                lock (this)
                    _processShow = value;
            }
        }

        /// <summary>
        /// Every access goes through ConnectSocket, ConnectedSocket, DisconnectSocket, SendCommand
        /// and ReadCommand, which all lock on this object.
        /// </summary>
        private ClientSocket _clientSocket;
        private UserType _userType;
        private string _password = string.Empty;
        private GetPasswordHandler _getPasswordHandler;
        /// <summary>
        /// Set after the password check succeeds and cleared only when the credentials change.
        /// Later reconnects with the same credentials skip the registry check.
        /// </summary>
        private bool _isCheckPassword;
        private IQuarerioProcessShow _processShow;
        /// <summary>
        /// Shared stopwatch for ReadCommand's timeout. It is used only inside that method's lock on
        /// the socket.
        /// </summary>
        private Stopwatch _readTimeout = new Stopwatch();

        #region Connect

        /// <summary>
        /// Runs ConnectThread behind the splash form. Because CompleteTask disconnects at the end
        /// of every worker, the connection does not outlive this call. The result only tells
        /// whether connecting and the password check succeeded.
        /// </summary>
        public bool Connect(bool silent)
        {
            Arguments arguments = new Arguments(new ParameterizedThreadStart(ConnectThread));
            arguments._header = "Подключение к серверу";
            arguments._silent = silent;
            arguments._result = false;
            RunSplash(arguments);
            return arguments._result;
        }

        /// <summary>
        /// Every worker has the same shape. A ThreadAbortException only lets IsCancel drop the
        /// socket if the user canceled. Other exceptions are reported unless the operation was
        /// canceled. The finally block always calls CompleteTask so the waiting caller is released.
        /// </summary>
        private void ConnectThread(object parameter)
        {
            Arguments args = (Arguments)parameter;
            args._result = false;

            try
            {
                // ConnectSocket has already shown its own error or seen a cancel when it returns
                // false, so the worker just leaves with _result false.
                if (!ConnectSocket(args))
                    return;

                args._result = true;
            }
            catch (ThreadAbortException)
            {
                // The abort is absorbed here and not rethrown; IsCancel only disconnects and logs
                // when the form reports cancel.
                IsCancel(args);
            }
            catch (Exception ex)
            {
                // A failure caused by canceling is not reported as an error.
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("Подключение к серверу, Line=({0})", _lineInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region Disconnect

        public bool Disconnect(bool silent)
        {
            Arguments arguments = new Arguments(new ParameterizedThreadStart(DisconnectThread));
            arguments._header = "Отключение от сервера";
            arguments._silent = silent;
            arguments._result = false;
            RunSplash(arguments);
            return arguments._result;
        }

        /// <summary>
        /// Disconnects only when the socket reports connected; an already closed socket still
        /// counts as success unless the user canceled.
        /// </summary>
        private void DisconnectThread(object parameter)
        {
            Arguments args = (Arguments)parameter;
            args._result = false;

            try
            {
                if (ConnectedSocket)
                {
                    args.ShowInfo("Отключение от сервера", "Отключение ...");
                    // The finally block disconnects again through CompleteTask, after this
                    // explicit disconnect.
                    DisconnectSocket();
                    Common.Log("Отключение от сервера - OK");
                }

                if (IsCancel(args))
                    return;

                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, "Отключение от сервера", ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region Browse

        /// <summary>
        /// Returns the XML built by concatenating every portion the server sent. xml is empty on
        /// failure, since the worker resets _xml at its start.
        /// </summary>
        public bool Browse(string rootDirectory, bool browseChild, uint sizePortion, bool compress, bool silent, out string xml)
        {
            xml = string.Empty;
            ArgumentsBrowse arguments = new ArgumentsBrowse(new ParameterizedThreadStart(BrowseThread));
            arguments._header = "Просмотр файловой системы";
            arguments._rootDirectory = rootDirectory;
            arguments._browseChild = browseChild;
            arguments._sizePortion = sizePortion;
            arguments._compress = compress;
            arguments._silent = silent;
            arguments._xml = string.Empty;
            arguments._result = false;
            RunSplash(arguments);
            xml = arguments._xml;
            return arguments._result;
        }

        /// <summary>
        /// Requests the listing in portions. positionID starts at 0 and advances by the sizeData
        /// the server reports, and the loop ends when a portion carries no XML. For example,
        /// portions with sizeData 4000 and 2500 followed by an empty one request positions 0, 4000
        /// and 6500.
        /// </summary>
        private void BrowseThread(object parameter)
        {
            ArgumentsBrowse args = (ArgumentsBrowse)parameter;
            args._result = false;
            args._xml = string.Empty;
            string commandInfo = string.Format("RootDir={0}, BrowseChild={1}",
                args._rootDirectory,
                args._browseChild);

            try
            {
                // Connects once; every portion request then reuses the same connection.
                if (!ConnectSocket(args))
                    return;

                UInt32 positionID = 0;
                while (true)
                {
                    args.ShowInfo(args._header, "Просмотр файловой системы ...");
                    Byte[] writeData = null;

                    // The compressed variant also passes the compress flag inside the command.
                    // Both variants take the same position and portion size.
                    if (args._compress)
                        writeData = args._clientCommand.CommandBrowseCompress(args._rootDirectory, args._browseChild, args._compress, positionID, args._sizePortion);
                    else
                        writeData = args._clientCommand.CommandBrowse(args._rootDirectory, args._browseChild, positionID, args._sizePortion);

                    Byte[] readData = null;
                    if (!SendCommand(args, writeData, out readData))
                        return;

                    if (IsCancel(args))
                        return;

                    ResultCommand resultCommand = ResultCommand.OK;
                    string errorMessage = string.Empty;
                    bool isLastData = false;
                    bool isEmpty = false;
                    uint totalSize = 0;
                    UInt32 sizeData = 0;
                    string xmlData = string.Empty;
                    bool decodeResult = false;

                    if (args._compress)
                        decodeResult = args._clientCommand.DecodeBrowseCompress(readData, out resultCommand, out errorMessage, out isLastData, out isEmpty, out totalSize, out sizeData, out xmlData);
                    else
                        decodeResult = args._clientCommand.DecodeBrowse(readData, out resultCommand, out errorMessage, out isLastData, out totalSize, out sizeData, out xmlData);

                    // A decode failure or a non-OK result ends the browse with _result false and
                    // discards the XML gathered so far from the output.
                    if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                        return;

                    // An empty portion is the end marker. A listing whose first portion is empty
                    // succeeds with empty XML.
                    if (xmlData == null || xmlData.Length == 0)
                        break;

                    args._xml += xmlData;
                    positionID += sizeData;
                }
                
                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region UploadFile

        /// <summary>
        /// Uploads from the local path; delegates with a null stream.
        /// </summary>
        public bool UploadFile(string fileSource, string pathTarget, uint sizePortion, bool forceCreateDirectory, byte countTry, bool compress, bool silent)
        {
            return UploadFile(fileSource, null, pathTarget, sizePortion, forceCreateDirectory, countTry, compress, silent);
        }

        /// <summary>
        /// The target on the server is pathTarget combined with the file name of fileSource, even
        /// when the bytes come from fileStream.
        /// </summary>
        public bool UploadFile(string fileSource, Stream fileStream, string pathTarget, uint sizePortion, bool forceCreateDirectory, byte countTry, bool compress, bool silent)
        {
            ArgumentsUpload arguments = new ArgumentsUpload(new ParameterizedThreadStart(UploadThread));
            arguments._header = string.Format("Закачивание файла {0}", Path.GetFileName(fileSource));
            arguments._fileSource = fileSource;
            arguments._fileStream = fileStream;
            arguments._pathTarget = pathTarget;
            arguments._sizePortion = sizePortion;
            arguments._forceCreateDirectory = forceCreateDirectory;
            arguments._countTry = countTry;
            arguments._compress = compress;
            arguments._silent = silent;
            arguments._result = false;
            RunSplash(arguments);
            return arguments._result;
        }

        /// <summary>
        /// Uploads in portions and can resume. Each attempt asks the server about the target file
        /// and continues after its current length when the CRCs match. A failed attempt disconnects
        /// and, depending on _silent, retries a limited number of times or asks the user.
        /// </summary>
        private void UploadThread(object parameter)
        {
            ArgumentsUpload args = (ArgumentsUpload)parameter;
            args._result = false;
            // A portion size of 0 falls back to 32768 bytes.
            if (args._sizePortion == 0)
                args._sizePortion = 32768;
            string commandInfo = string.Format("FileSource={0}, FileStream={1}, ForceCreateDirectory={2}, PathTarget={3}, SizePortion={4}",
                args._fileSource, args._fileStream != null, args._forceCreateDirectory, args._pathTarget, args._sizePortion);

            try
            {
                bool result = true;
                int countRetry = 0;

                // Retry loop. Each pass reconnects and recomputes the resume position, so a retry
                // continues after the bytes the server already holds.
                while (true)
                {
                    try
                    {
                        // A false return here ends the whole upload without retry, unlike
                        // exceptions, which reach the retry handler below.
                        if (!ConnectSocket(args))
                            return;

                        uint position = 0;
                        string fileTarget = Path.Combine(args._pathTarget, Path.GetFileName(args._fileSource));
                        // position becomes the server file's length when its CRC matches the
                        // same-length prefix of the local data. Otherwise the server file is
                        // deleted and position stays 0.
                        if (!GetUploadFilePosition(args, fileTarget, commandInfo, out position))
                            return;

                        if (IsCancel(args))
                            return;

                        // The whole source is read into memory on every attempt. The stream branch
                        // reads from the caller's stream without disposing it.
                        byte[] data = null;
                        if (args._fileStream != null)
                        {
                            if (!ReadFile(args, args._fileSource, args._fileStream, out data))
                                return;
                        }
                        else
                        {
                            if (!ReadFile(args, args._fileSource, out data))
                                return;
                        }

                        // count is 1% of the length, so position / count gives a percentage. For
                        // 1,000,000 bytes count is 10,000, and after one 32768-byte portion the
                        // progress shows 3.
                        uint count = (uint)(data.Length / 100);
                        // Guards the progress division for files under 100 bytes; for an empty
                        // file count stays 0 and no progress is shown.
                        if (count == 0)
                            count = (uint)data.Length;

                        if (count > 0)
                            args.ShowInfo(args._header, (int)(position / count));

                        // The last portion is shortened to fit. For 70,000 bytes with 32768-byte
                        // portions, the sends start at 0, 32768 and 65536, and the last one
                        // carries 4464 bytes.
                        while (position < data.Length)
                        {
                            uint sizeData = args._sizePortion;
                            if (position + sizeData > data.Length)
                                sizeData = (uint)(data.Length - position);

                            Byte[] writeData = null;

                            // position is passed twice: once as the target offset in the file and
                            // once as the offset into data where the portion starts.
                            if (args._compress)
                                writeData = args._clientCommand.CommandUploadCompress(fileTarget, args._forceCreateDirectory, args._compress, position, data, position, sizeData);
                            else
                                writeData = args._clientCommand.CommandUpload(fileTarget, args._forceCreateDirectory, position, data, position, sizeData);

                            Byte[] readData = null;
                            // Throwing instead of returning sends a missing answer into the retry
                            // handler below.
                            if (!SendCommand(args, writeData, out readData))
                                throw new Exception("Нет ответа от сервера");

                            if (IsCancel(args))
                                return;

                            ResultCommand resultCommand = ResultCommand.OK;
                            string errorMessage = string.Empty;
                            bool isEmpty = false;
                            uint newPosition = 0;
                            bool decodeResult = false;

                            if (args._compress)
                                decodeResult = args._clientCommand.DecodeUploadCompress(readData, out resultCommand, out errorMessage, out isEmpty, out newPosition);
                            else
                                decodeResult = args._clientCommand.DecodeUpload(readData, out resultCommand, out errorMessage, out newPosition);

                            // A rejected portion also throws, so it is retried like a transport
                            // failure.
                            if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                                throw new Exception("Ошибка декодирования ответа");

                            // Advances by the size sent, not by the newPosition the server
                            // returned.
                            position += sizeData;
                            args.ShowInfo(args._header, (int)(position / count));

                            Common.Log(string.Format("Файл {0}, Закачано {1} байт из {2}", Path.GetFileName(fileTarget), position, data.Length));

                            if (IsCancel(args))
                                return;
                        }
                        // Leaves the retry loop only after the last portion was accepted.
                        break;
                    }
                    catch (ThreadAbortException)
                    {
                        IsCancel(args);
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Drops the connection so the next attempt starts with a fresh one.
                        DisconnectSocket();

                        if (IsCancel(args))
                            return;

                        Common.LogException(string.Format("{0}, {1}", args._header, commandInfo), ex);
                        string message = string.Format("Ошибка при выполнении операции: {0}  ({1})", args._header, ex.Message);
                        args.ShowError(args._header, message);

                        // Silent mode counts failures. With _countTry 3, failures one and two
                        // retry and the third stops, so there are three attempts in all; 0 or 1
                        // gives a single attempt.
                        if (args._silent)
                        {
                            countRetry++;
                            if (countRetry < args._countTry)
                                continue;
                        }
                        else
                        {
                            // In interactive mode each failure asks the user, and choosing OK
                            // retries with no limit.
                            if (MessageBoxShow(message + "\r\nПовторить ?", "Ошибка", MessageBoxType.Retry))
                                continue;
                        }

                        // Out of retries or declined by the user: the loop ends with result false.
                        result = false;
                        break;
                    }
                }

                // Runs after the loop whether it ended in success or failure; the outcome is
                // carried only by result.
                args.ShowInfo(args._header, 100);
                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = result;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region DownloadFile

        /// <summary>
        /// Downloads fileSource from the server into pathTarget under the same file name, resuming
        /// a partly written local file when its CRC matches.
        /// </summary>
        public bool DownloadFile(string fileSource, string pathTarget, uint sizePortion, byte countTry, bool compress, bool silent)
        {
            ArgumentsDownload arguments = new ArgumentsDownload(new ParameterizedThreadStart(DownloadThread));
            arguments._header = string.Format("Скачивание файла {0}", Path.GetFileName(fileSource));
            arguments._fileSource = fileSource;
            arguments._pathTarget = pathTarget;
            arguments._sizePortion = sizePortion;
            arguments._countTry = countTry;
            arguments._compress = compress;
            arguments._silent = silent;
            arguments._result = false;
            RunSplash(arguments);
            return arguments._result;
        }

        /// <summary>
        /// Mirrors UploadThread. GetDownloadFilePosition picks the resume point, each portion is
        /// requested by offset and size and written with WriteToFile, and failed attempts are
        /// retried the same way.
        /// </summary>
        private void DownloadThread(object parameter)
        {
            ArgumentsDownload args = (ArgumentsDownload)parameter;
            args._result = false;
            // A portion size of 0 falls back to 32768 bytes.
            if (args._sizePortion == 0)
                args._sizePortion = 32768;
            string commandInfo = string.Format("FileSource={0}, PathTarget={1}, SizePortion={2}",
                args._fileSource, args._pathTarget, args._sizePortion);

            try
            {
                bool result = true;
                int countRetry = 0;

                while (true)
                {
                    try
                    {
                        if (!ConnectSocket(args))
                            return;

                        uint position = 0;
                        uint sizeSource = 0;
                        string fileTarget = Path.Combine(args._pathTarget, Path.GetFileName(args._fileSource));
                        // sizeSource is the full server file length, and position is where writing
                        // resumes: the local file's length, or 0 after the local file was deleted.
                        if (!GetDownloadFilePosition(args, fileTarget, commandInfo, out position, out sizeSource))
                            return;

                        if (IsCancel(args))
                            return;

                        // Percentage divisor, as in the upload. For 500,000 bytes it is 5000, and
                        // after the first 32768-byte portion the progress shows 6.
                        uint count = sizeSource / 100u;
                        if (count == 0)
                            count = sizeSource;

                        if (count > 0)
                            args.ShowInfo(args._header, (int)(position / count));

                        // When the local copy is already complete, position equals sizeSource and
                        // no portion is requested.
                        while (position < sizeSource)
                        {
                            // The last request is shortened. For 40,000 bytes with 32768-byte
                            // portions, the requests are (0, 32768) and (32768, 7232).
                            uint sizeRead = args._sizePortion;
                            if (position + sizeRead > sizeSource)
                                sizeRead = sizeSource - position;

                            Byte[] writeData = null;

                            if (args._compress)
                                writeData = args._clientCommand.CommandDownloadCompress(args._fileSource, args._compress, position, sizeRead);
                            else
                                writeData = args._clientCommand.CommandDownload(args._fileSource, position, sizeRead);

                            Byte[] readData = null;
                            // A missing answer throws into the retry handler and counts as a
                            // failed attempt.
                            if (!SendCommand(args, writeData, out readData))
                                throw new Exception("Нет ответа от сервера");

                            if (IsCancel(args))
                                return;

                            ResultCommand resultCommand = ResultCommand.OK;
                            string errorMessage = string.Empty;
                            bool isEmpty = false;
                            uint size = 0;
                            byte[] data = null;
                            bool decodeResult = false;

                            if (args._compress)
                                decodeResult = args._clientCommand.DecodeDownloadCompress(readData, out resultCommand, out errorMessage, out isEmpty, out size, out data);
                            else
                                decodeResult = args._clientCommand.DecodeDownload(readData, out resultCommand, out errorMessage, out size, out data);

                            // Unlike the upload, a rejected answer ends the download here without
                            // retry.
                            if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                                return;

                            // Opens and closes the local file for each portion. position then
                            // advances by the requested size, not by the size returned in the
                            // answer.
                            WriteToFile(fileTarget, position, data);
                            position += sizeRead;
                            args.ShowInfo(args._header, (int)(position / count));

                            Common.Log(string.Format("Файл {0}, Скачано {1} байт из {2}", Path.GetFileName(fileTarget), position, sizeSource));

                            if (IsCancel(args))
                                return;
                        }
                        break;
                    }
                    catch (ThreadAbortException)
                    {
                        IsCancel(args);
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Drops the connection so the next attempt reconnects and recomputes the
                        // resume point.
                        DisconnectSocket();

                        if (IsCancel(args))
                            return;

                        Common.LogException(string.Format("{0}, {1}", args._header, commandInfo), ex);
                        string message = string.Format("Ошибка при выполнении операции: {0}  ({1})", args._header, ex.Message);
                        args.ShowError(args._header, message);

                        // Same retry rule as the upload: _countTry attempts in silent mode,
                        // otherwise repeated while the user chooses OK.
                        if (args._silent)
                        {
                            countRetry++;
                            if (countRetry < args._countTry)
                                continue;
                        }
                        else
                        {
                            if (MessageBoxShow(message + "\r\nПовторить ?", "Ошибка", MessageBoxType.Retry))
                                continue;
                        }

                        result = false;
                        break;
                    }
                }

                // Reached after success or after giving up; result carries the outcome.
                args.ShowInfo(args._header, 100);
                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = result;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region RunFile

        /// <summary>
        /// Runs a program on the server. With waitForExit false, it succeeds on the first valid
        /// answer.
        /// </summary>
        public bool RunFile(string fileName, string arguments, bool waitForExit, bool silent)
        {
            ArgumentsRunFile args = new ArgumentsRunFile(new ParameterizedThreadStart(RunFileThread));
            args._header = string.Format("Выполнение файла {0}", Path.GetFileName(fileName));
            args._fileName = fileName;
            args._arguments = arguments;
            args._waitForExit = waitForExit;
            args._silent = silent;
            args._result = false;
            RunSplash(args);
            return args._result;
        }

        /// <summary>
        /// Sends one run command, then keeps decoding server messages. The first comes from
        /// SendCommand's answer and the rest are polled with ReadCommand. It stops when the process
        /// has exited, or after the first message when not waiting.
        /// </summary>
        private void RunFileThread(object parameter)
        {
            ArgumentsRunFile args = (ArgumentsRunFile)parameter;
            args._result = false;
            string commandInfo = string.Format("FileName={0}, Arguments={1}, WaitForExit={2}",
                args._fileName, args._arguments, args._waitForExit);

            try
            {
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, "Выполнение файла ...");
                // The last argument is the debug flag; RunTestThread passes its _debugMode in that
                // position.
                Byte[] writeData = args._clientCommand.CommandRun(args._fileName, args._arguments, args._waitForExit, false);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;

                // The stopwatch measures silence, not total run time. It restarts on every
                // received message, and only a gap of RunMessageTimeout milliseconds without a
                // message fails the run.
                Stopwatch timeout = new Stopwatch();
                timeout.Start();
                while (true)
                {
                    if (timeout.ElapsedMilliseconds >= Settings.AppParams.RunMessageTimeout)
                    {
                        args.ShowError(args._header, "Нет сообщения от сервера");
                        return;
                    }

                    if (IsCancel(args))
                        return;

                    // On the first pass readData still holds the answer from SendCommand. Later
                    // passes poll the socket with a 1 ms read timeout, and an empty poll goes back
                    // to the timeout and cancel checks at the top.
                    if (readData == null)
                    {
                        CommandAnswer commandAnswer = CommandAnswer.Unknown;
                        readData = ReadCommand(1, out commandAnswer);
                        if (readData == null)
                            continue;
                        if (readData.Length == 0)
                            continue;

                        Common.Log(string.Format("IN: {0}", Common.DataToStr(readData)));

                        timeout.Reset();
                        timeout.Start();
                    }

                    ResultCommand resultCommand = ResultCommand.OK;
                    string outputInfo = string.Empty;
                    string errorInfo = string.Empty;
                    bool hasExited = false;
                    int exitCode = 0;
                    string splashMessage = string.Empty;
                    string errorMessage = string.Empty;
                    bool decodeResult = args._clientCommand.DecodeRun(readData, out resultCommand, out outputInfo, out errorInfo, out hasExited, out exitCode, out splashMessage, out errorMessage);
                    // A decode failure or a non-OK result on any message ends the run with _result
                    // false.
                    if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                        return;
                    
                    // Clearing it makes the next pass read a new message instead of decoding the
                    // same one again.
                    readData = null;

                    // Ends on the first decoded message when not waiting, or on the message that
                    // reports the exit.
                    if (!args._waitForExit || hasExited)
                        break;
                }
                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion
        #region RunTest

        /// <summary>
        /// Runs a test file with the run command. It uses the program-info form instead of the
        /// splash form, and waiting for exit is always on.
        /// </summary>
        public bool RunTest(string fileName, bool debugMode, bool silent)
        {
            ArgumentsRunTest args = new ArgumentsRunTest(new ParameterizedThreadStart(RunTestThread));
            args._header = string.Format("Выполнение теста {0}", Path.GetFileName(fileName));
            args._fileName = fileName;
            args._debugMode = debugMode;
            args._silent = silent;
            args._result = false;
            RunInfo(args);
            return args._result;
        }

        /// <summary>
        /// Same message loop as RunFileThread, but it forwards every decoded message to the form
        /// with exit state and output. After the exit it waits until the form reports cancel before
        /// completing.
        /// </summary>
        private void RunTestThread(object parameter)
        {
            ArgumentsRunTest args = (ArgumentsRunTest)parameter;
            args._result = false;
            string commandInfo = string.Format("FileName={0}, DebugMode={1}",
                args._fileName, args._debugMode);

            try
            {
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, "Выполнение теста ...");
                // Always waits for exit and passes the debug flag in the last position.
                Byte[] writeData = args._clientCommand.CommandRun(args._fileName, String.Empty, true, args._debugMode);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;

                Stopwatch timeout = new Stopwatch();
                timeout.Start();
                while (true)
                {
                    if (timeout.ElapsedMilliseconds >= Settings.AppParams.RunMessageTimeout)
                    {
                        args.ShowError(args._header, "Нет сообщения от сервера");
                        return;
                    }

                    if (IsCancel(args))
                        return;

                    if (readData == null)
                    {
                        CommandAnswer commandAnswer = CommandAnswer.Unknown;
                        readData = ReadCommand(1, out commandAnswer);
                        if (readData == null)
                            continue;
                        if (readData.Length == 0)
                            continue;

                        Common.Log(string.Format("IN: {0}", Common.DataToStr(readData)));

                        timeout.Reset();
                        timeout.Start();
                    }

                    ResultCommand resultCommand = ResultCommand.OK;
                    string outputInfo = string.Empty;
                    string errorInfo = string.Empty;
                    bool hasExited = false;
                    int exitCode = 0;
                    string splashMessage = string.Empty;
                    string errorMessage = string.Empty;
                    bool decodeResult = args._clientCommand.DecodeRun(readData, out resultCommand, out outputInfo, out errorInfo, out hasExited, out exitCode, out splashMessage, out errorMessage);
                    if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                        return;
                    
                    readData = null;

                    if (hasExited)
                    {
                        // On exit, splashMessage is passed as both the output text and the error
                        // text.
                        args.ShowInfo(args._header, "Выполнение завершено", hasExited, exitCode, splashMessage, splashMessage);
                        break;
                    }
                    else
                        args.ShowInfo(args._header, "Выполнение ...", hasExited, exitCode, splashMessage, errorMessage);

                }
                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                // Shows the OK message box even when the operation is silent, because the silent
                // argument here is a literal false.
                ShowResult(args._header, true, false);
                args._result = true;
                // Keeps the worker and its form open after success until the form reports cancel.
                // Only then does CompleteTask release the caller.
                while (!args.IsCancel)
                    Thread.Sleep(1);
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region DeleteFile

        /// <summary>
        /// Deletes a file on the server; fileName is the server-side path.
        /// </summary>
        public bool DeleteFile(string fileName, bool silent)
        {
            ArgumentsDelete args = new ArgumentsDelete(new ParameterizedThreadStart(DeleteThread));
            args._header = string.Format("Удаление файла {0}", Path.GetFileName(fileName));
            args._fileName = fileName;
            args._silent = silent;
            args._result = false;
            RunSplash(args);
            return args._result;
        }

        /// <summary>
        /// One request and one answer. Success needs a decodable answer with an OK result.
        /// </summary>
        private void DeleteThread(object parameter)
        {
            ArgumentsDelete args = (ArgumentsDelete)parameter;
            args._result = false;
            string commandInfo = string.Format("FileName={0}", args._fileName);

            try
            {
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, "Удаление файла ...");
                Byte[] writeData = args._clientCommand.CommandDeleteFile(args._fileName);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;
                
                if (IsCancel(args))
                    return;

                ResultCommand resultCommand = ResultCommand.OK;
                string errorMessage = string.Empty;
                bool decodeResult = args._clientCommand.DecodeDeleteFile(readData, out resultCommand, out errorMessage);
                if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                    return;

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region Shutdown

        /// <summary>
        /// Asks the server controller to reboot; timeout is sent unchanged in the command.
        /// </summary>
        public bool Shutdown(int timeout, bool silent)
        {
            ArgumentsShutdown args = new ArgumentsShutdown(new ParameterizedThreadStart(ShutdownThread));
            args._header = "Перегрузка контроллера";
            args._timeout = timeout;
            args._silent = silent;
            args._result = false;
            RunSplash(args);
            return args._result;
        }

        /// <summary>
        /// The answer only confirms that the command was accepted. This method does not wait for
        /// the controller to go down or come back.
        /// </summary>
        private void ShutdownThread(object parameter)
        {
            ArgumentsShutdown args = (ArgumentsShutdown)parameter;
            args._result = false;
            string commandInfo = string.Format("Timeout={0}", args._timeout);

            try
            {    
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, "Перегрузка контроллера ...");
                Byte[] writeData = args._clientCommand.CommandShutdown(args._timeout);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;
                
                if (IsCancel(args))
                    return;

                ResultCommand resultCommand = ResultCommand.OK;
                bool decodeResult = args._clientCommand.DecodeShutdown(readData, out resultCommand);
                if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                    return;

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region RunTests

        /// <summary>
        /// Runs every test in a server directory, showing progress in the program-info form.
        /// </summary>
        public bool RunTests(string testsDirectiory, bool debugMode, bool silent)
        {
            ArgumentsTests args = new ArgumentsTests(new ParameterizedThreadStart(TestsThread));
            args._header = string.Format("Выполнение тестов {0}", testsDirectiory);
            args._testsDirectiory = testsDirectiory;
            args._debugMode = debugMode;
            args._silent = silent;
            args._result = false;
            RunInfo(args);
            return args._result;
        }

        /// <summary>
        /// Same message loop as RunTestThread, with DecodeRunTests. After the exit it waits for the
        /// form's cancel before completing.
        /// </summary>
        private void TestsThread(object parameter)
        {
            ArgumentsTests args = (ArgumentsTests)parameter;
            args._result = false;
            string commandInfo = string.Format("TestsDirectiory={0}",
                args._testsDirectiory);

            try
            {
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, "Выполнение тестов ...");
                Byte[] writeData = args._clientCommand.CommandRunTests(args._testsDirectiory, args._debugMode);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;

                Stopwatch timeout = new Stopwatch();
                timeout.Start();
                while (true)
                {
                    if (timeout.ElapsedMilliseconds >= Settings.AppParams.RunMessageTimeout)
                    {
                        args.ShowError(args._header, "Нет сообщения от сервера");
                        return;
                    }

                    if (IsCancel(args))
                        return;

                    if (readData == null)
                    {
                        CommandAnswer commandAnswer = CommandAnswer.Unknown;
                        readData = ReadCommand(1, out commandAnswer);
                        if (readData == null)
                            continue;
                        if (readData.Length == 0)
                            continue;

                        Common.Log(string.Format("IN: {0}", Common.DataToStr(readData)));

                        timeout.Reset();
                        timeout.Start();
                    }

                    ResultCommand resultCommand = ResultCommand.OK;
                    string testResult = string.Empty;
                    bool hasExited = false;
                    int errorCount = 0;
                    string splashMessage = string.Empty;
                    string completedMessage = string.Empty;
                    // The error count is passed to the form in the exit-code position of ShowInfo.
                    bool decodeResult = args._clientCommand.DecodeRunTests(readData, out resultCommand, out testResult, out hasExited, out errorCount, out completedMessage, out splashMessage);
                    if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                        return;

                    readData = null;

                    if (hasExited)
                    {
                        // On completion, completedMessage is passed as both the output text and
                        // the error text.
                        args.ShowInfo(args._header, "Выполнение завершено", hasExited, errorCount, completedMessage, completedMessage);
                        break;
                    }
                    else
                        args.ShowInfo(args._header, "Выполнение ...", hasExited, errorCount, completedMessage, splashMessage);
                }
                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                ShowResult(args._header, true, false);
                args._result = true;
                while (!args.IsCancel)
                    Thread.Sleep(1);
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region UpdateSoft

        /// <summary>
        /// Updates a server's program files from a local directory and reboots the controller,
        /// reporting in the program-info form.
        /// </summary>
        public bool UpdateSoft(string programDirectory, string programNewVersionDirectory, string fileStartup, uint sizePortion, byte countTry, bool replaceShutdown, bool compress, bool silent)
        {
            ArgumentsUpdate args = new ArgumentsUpdate(new ParameterizedThreadStart(UpdateSoftThread));
            args._header = "Обновление ПО";
            args._programDirectory = programDirectory;
            args._programNewVersionDirectory = programNewVersionDirectory;
            args._fileStartup = fileStartup;
            args._sizePortion = sizePortion;
            args._countTry = countTry;
            args._replaceShutdown = replaceShutdown;
            args._compress = compress;
            args._silent = silent;
            args._result = false;
            RunInfo(args);
            return args._result;
        }

        /// <summary>
        /// Runs the update as a series of nested public calls, each retried up to _countTry times.
        /// With _replaceShutdown set, the steps are: upload the startup file, reboot, pause,
        /// reconnect. It then uploads the new version's directory tree and reboots again. Any step
        /// that runs out of tries throws into the handler, which prompts to retry the whole
        /// sequence in interactive mode or gives up in silent mode.
        /// </summary>
        private void UpdateSoftThread(object parameter)
        {
            ArgumentsUpdate args = (ArgumentsUpdate)parameter;
            args._result = false;
            string header = "Обновление ПО";
            string commandInfo = string.Format("Line=({0}), ProgramDirectory={1}, ProgramNewVersionDirectory={2}, FileStartup={3}",
                _lineInfo, args._programDirectory, args._programNewVersionDirectory, args._fileStartup);
            // At least one try per step. A value of 0 would otherwise make the first failure of
            // any step throw at once.
            if (args._countTry < 1)
                args._countTry = 1;
            
            try
            {
                bool result = true;
                string headerLine = string.Format("Обновление ПО на {0}", _lineInfo);
                string commandInfoLine = string.Format("Line=({0}), ProgramDirectory={1}, ProgramNewVersionDirectory={2}, FileStartup={3}, SizePortion={4}", 
                    _lineInfo, args._programDirectory, args._programNewVersionDirectory, args._fileStartup, args._sizePortion);
                int countTry = 0;

                while (true)
                {
                    try
                    {
                        // The third argument adds a separator line naming the connection to the
                        // form's output.
                        args.ShowInfo(headerLine, "...", string.Format("------------ {0} ------------", _lineInfo));

                        // A failed connect is either a cancel, which ends quietly, or an error
                        // rethrown with the last message recorded by Common, so it reaches the
                        // retry handler.
                        if (!ConnectSocket(args))
                        {
                            if (IsCancel(args))
                            {
                                args.ShowInfo(headerLine, "Отмена операции", "Отмена операции");
                                return;
                            }
                            throw new Exception(Common.LastErrorMessage);
                        }
                        args.ShowInfo(headerLine, "Подключение - OK", string.Format("Подключение - ОК, Line=({0})", _lineInfo));

                        if (args._replaceShutdown)
                        {
                            // The startup-file phase runs only when a startup file is given.
                            if (args._fileStartup != null && args._fileStartup.Length > 0)
                            {
                                args.ShowInfo(headerLine, "Закачивание файла автозапуска ...");
                                countTry = 0;
                                // Each nested UploadFile makes one attempt (countTry 1). This loop
                                // provides the retries, and the upload keeps the update's silent
                                // flag.
                                while (!UploadFile(args._fileStartup, Settings.AppParams.UpdateDirectoryFileStartup, args._sizePortion, true, 1, args._compress, args._silent))
                                {
                                    if (IsCancel(args))
                                    {
                                        args.ShowInfo(headerLine, "Отмена операции", "Отмена операции");
                                        return;
                                    }
                                    countTry++;
                                    if (countTry >= args._countTry)
                                        throw new Exception(Common.LastErrorMessage);
                                }
                                args.ShowInfo(headerLine, "Закачивание файла автозапуска - OK", string.Format("Закачивание файла автозапуска - ОК, Line=({0}), FileName={1}, ProgramDirectory={2}, SizePortion={3}",
                                    _lineInfo, args._fileStartup, Settings.AppParams.UpdateDirectoryFileStartup, args._sizePortion));

                                args.ShowInfo(headerLine, "Перезагрузка ...");
                                int shutdownTimeout = Settings.AppParams.UpdateShutdownTimeout;
                                countTry = 0;
                                // Reboots with UpdateShutdownTimeout. Every failed nested call is
                                // counted against _countTry in the same way.
                                while (!Shutdown(shutdownTimeout, args._silent))
                                {
                                    if (IsCancel(args))
                                    {
                                        args.ShowInfo(headerLine, "Отмена операции", "Отмена операции");
                                        return;
                                    }
                                    countTry++;
                                    if (countTry >= args._countTry)
                                        throw new Exception(Common.LastErrorMessage);
                                }
                                args.ShowInfo(headerLine, "Перезагрузка - OK", string.Format("Перезагрузка - ОК, Line=({0}), Timeout={1}", _lineInfo, shutdownTimeout));
                                // Drops the socket after the reboot, so the reconnect below starts
                                // fresh.
                                DisconnectSocket();

                                int timeout = Settings.AppParams.UpdatePauseAfterShutdown;
                                // Waits UpdatePauseAfterShutdown seconds. A failed pause ends the
                                // update: quietly on cancel, otherwise by throwing into the retry
                                // handler.
                                if (!Pause(timeout, args._silent))
                                {
                                    if (IsCancel(args))
                                        args.ShowInfo(headerLine, "Отмена операции", "Отмена операции");
                                    else
                                        throw new Exception(Common.LastErrorMessage);
                                    return;
                                }
                                args.ShowInfo(headerLine, "Пауза - OK", string.Format("Пауза - ОК, Timeout={0}", timeout));


                                countTry = 0;
                                // Connection attempts follow each other with no delay between
                                // them, up to _countTry.
                                while (!ConnectSocket(args))
                                {
                                    if (IsCancel(args))
                                    {
                                        args.ShowInfo(headerLine, "Отмена операции", "Отмена операции");
                                        return;
                                    }
                                    countTry++;
                                    if (countTry >= args._countTry)
                                        throw new Exception(Common.LastErrorMessage);
                                }
                                args.ShowInfo(headerLine, "Подключение - OK", string.Format("Подключение - ОК, Line=({0})", _lineInfo));
                            }
                        }

                        // Uploads the new version tree into the program directory with args as the
                        // progress target. False means the user canceled. Exhausted retries throw
                        // from inside UploadFiles.
                        if (!UploadFiles(args, headerLine, args._programNewVersionDirectory, args._programDirectory, args._sizePortion, args._countTry, args._compress, args._silent))
                            return;

                        countTry = 0;
                        // The final reboot applies the uploaded files.
                        while (!Shutdown(Settings.AppParams.UpdateShutdownTimeout, args._silent))
                        {
                            if (IsCancel(args))
                            {
                                args.ShowInfo(headerLine, "Отмена операции", "Отмена операции");
                                return;
                            }
                            countTry++;
                            if (countTry >= args._countTry)
                                throw new Exception(Common.LastErrorMessage);
                        }
                        args.ShowInfo(headerLine, "Перезагрузка контроллера - OK", string.Format("Перезагрузка контроллера - ОК, Line=({0}), Timeout={1}", _lineInfo, Settings.AppParams.UpdateShutdownTimeout));

                        args.ShowInfo(headerLine, string.Format("{0} - OK", headerLine), string.Format("{0} - OK, {1}", headerLine, commandInfoLine));
                        break;
                    }
                    catch (ThreadAbortException)
                    {
                        IsCancel(args);
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Each failure disconnects first, so a retry starts from a new connection
                        // and repeats the sequence from the beginning.
                        DisconnectSocket();

                        if (IsCancel(args))
                            return;

                        Common.LogException(string.Format("{0}, {1}", headerLine, commandInfoLine), ex);
                        string message = string.Format("Ошибка при выполнении операции: {0}  ({1})", headerLine, ex.Message);
                        args.ShowError(headerLine, message);

                        // In interactive mode the user chooses between retrying the whole update
                        // and stopping. Stopping returns with _result false and skips ShowResult.
                        if (!args._silent)
                        {
                            if (MessageBoxShow(message + "\r\nПовторить ?", "Ошибка", MessageBoxType.Retry))
                                continue;
                            return;
                        }

                        // In silent mode the first failure of the sequence is final; the per-step
                        // retries have already been used.
                        result = false;
                        break;
                    }
                }

                args._result = result;

                // Shows the final OK or Fail text, as a message box only when not silent.
                ShowResult(header, result, args._silent);

                // In interactive mode the form stays open until it reports cancel.
                if (!args._silent)
                {
                    while (!args.IsCancel)
                        Thread.Sleep(1);
                }
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region ReadRegistryKey

        /// <summary>
        /// Reads one registry value on the server. valueType and value come back as None and null
        /// on failure.
        /// </summary>
        public bool ReadRegistryKey(string header, RegistryRoot root, string subKey, string valueName, bool silent, out RegistryValueType valueType, out object value)
        {
            ArgumentsRegistryKey args = new ArgumentsRegistryKey(new ParameterizedThreadStart(ReadRegistryKeyThread));
            args._header = header;
            args._root = root;
            args._subKey = subKey;
            args._valueName = valueName;
            args._silent = silent;
            valueType = RegistryValueType.None;
            value = null;
            args._result = false;
            RunSplash(args);
            valueType = args._valueType;
            value = args._value;
            return args._result;
        }

        /// <summary>
        /// Connects and delegates to the private ReadRegistryKey, which writes the decoded type and
        /// value straight into the Arguments fields.
        /// </summary>
        private void ReadRegistryKeyThread(object parameter)
        {
            ArgumentsRegistryKey args = (ArgumentsRegistryKey)parameter;
            args._result = false;
            string commandInfo = string.Format("Root={0}, SubKey={1}, ValueName={2}", 
                (Int32)args._root, args._subKey, args._valueName);

            try
            {
                if (!ConnectSocket(args))
                    return;

                if (!ReadRegistryKey(args, string.Format("{0} ...", args._header), 
                    args._root, args._subKey, args._valueName, commandInfo, out args._valueType, out args._value))
                    return;

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region ReadRegistryKeys

        /// <summary>
        /// Reads several registry values in one request. The values come back in the same order as
        /// the names.
        /// </summary>
        public bool ReadRegistryKeys(string header, RegistryParamName[] paramsName, bool silent, out RegistryParamValue[] paramsValue)
        {
            ArgumentsRegistryKeys args = new ArgumentsRegistryKeys(new ParameterizedThreadStart(ReadRegistryKeysThread));
            args._header = header;
            args._paramsName = paramsName;
            args._silent = silent;
            args._paramsValue = null;
            args._result = false;
            RunSplash(args);
            paramsValue = args._paramsValue;
            return args._result;
        }

        /// <summary>
        /// A single request and answer. DecodeReadRegistryKeys fills _paramsValue directly.
        /// </summary>
        private void ReadRegistryKeysThread(object parameter)
        {
            ArgumentsRegistryKeys args = (ArgumentsRegistryKeys)parameter;
            args._result = false;
            string commandInfo = string.Format("{0}", ParamsNameToStr(args._paramsName));

            try
            {
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, string.Format("{0} ...", args._header));
                Byte[] writeData = args._clientCommand.CommandReadRegistryKeys(args._paramsName);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;

                if (IsCancel(args))
                    return;

                ResultCommand resultCommand = ResultCommand.OK;
                bool decodeResult = args._clientCommand.DecodeReadRegistryKeys(readData, out resultCommand, out args._paramsValue);
                if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                    return;

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region WriteRegistryKey

        /// <summary>
        /// Writes one registry value on the server with the given type.
        /// </summary>
        public bool WriteRegistryKey(string header, RegistryRoot root, string subKey, string valueName, RegistryValueType valueType, object value, bool silent)
        {
            ArgumentsRegistryKey args = new ArgumentsRegistryKey(new ParameterizedThreadStart(WriteRegistryKeyThread));
            args._header = header;
            args._root = root;
            args._subKey = subKey;
            args._valueName = valueName;
            args._valueType = valueType;
            args._value = value;
            args._silent = silent;
            args._result = false;
            RunSplash(args);
            return args._result;
        }

        private void WriteRegistryKeyThread(object parameter)
        {
            ArgumentsRegistryKey args = (ArgumentsRegistryKey)parameter;
            args._result = false;
            // The logged command text includes the written value, so values written here appear in
            // the log.
            string commandInfo = string.Format("Root={0}, SubKey={1}, ValueName={2}, ValueType={3}, Value={4}", 
                (Int32)args._root, args._subKey, args._valueName, (Int32)args._valueType, args._value);

            try
            {
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, "Запись в реестр ...");
                Byte[] writeData = args._clientCommand.CommandWriteRegistryKey(args._root, args._subKey, args._valueName, args._valueType, args._value);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;
                
                if (IsCancel(args))
                    return;

                ResultCommand resultCommand = ResultCommand.OK;
                bool decodeResult = args._clientCommand.DecodeWriteRegistryKey(readData, out resultCommand);
                if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                    return;

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region ReadEventRegistryKeys

        /// <summary>
        /// Waits for a set of server registry values to change or become empty. waitChange is a
        /// limit in milliseconds.
        /// </summary>
        public bool ReadEventRegistryKeys(string header, string eventName, RegistryParamName[] paramsName, int waitChange, bool silent, out RegistryParamValue[] paramsValue)
        {
            ArgumentsEventRegistryKeys args = new ArgumentsEventRegistryKeys(new ParameterizedThreadStart(ReadEventRegistryKeysThread));
            args._header = header;
            args._eventName = eventName;
            args._paramsName = paramsName;
            args._waitChange = waitChange;
            args._silent = silent;
            args._paramsValue = null;
            args._result = false;
            RunSplash(args);
            paramsValue = args._paramsValue;
            return args._result;
        }

        /// <summary>
        /// Polls the values once a second. All-empty values succeed at once. The first non-empty
        /// read signals the named event on the server, and later reads succeed as soon as the
        /// values differ from the previous poll. If waitChange elapses first, the wait fails with a
        /// timeout error.
        /// </summary>
        private void ReadEventRegistryKeysThread(object parameter)
        {
            ArgumentsEventRegistryKeys args = (ArgumentsEventRegistryKeys)parameter;
            args._result = false;
            string commandInfo = string.Format("EventName={0}, ParamsName=({1})", args._eventName, ParamsNameToStr(args._paramsName));

            try
            {
                bool createdEvent = false;
                RegistryParamValue[] paramsValuePrev = null;
                Stopwatch timer = new Stopwatch();
                // Starts at the first poll, so waitChange covers the whole wait, including the
                // time spent on requests.
                timer.Restart();

                while (true)
                {
                    // Runs on every pass because the nested CreateEvent call below ends by
                    // disconnecting the shared socket.
                    if (!ConnectSocket(args))
                        return;

                    args.ShowInfo(args._header, string.Format("{0} ...", args._header));
                    Byte[] writeData = args._clientCommand.CommandReadRegistryKeys(args._paramsName);
                    Byte[] readData = null;
                    if (!SendCommand(args, writeData, out readData))
                        return;

                    if (IsCancel(args))
                        return;

                    ResultCommand resultCommand = ResultCommand.OK;
                    bool decodeResult = args._clientCommand.DecodeReadRegistryKeys(readData, out resultCommand, out args._paramsValue);
                    if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                        return;

                    // Null values, or values that all have type None, count as already cleared and
                    // end the wait with success.
                    if (IsEmpty(args._paramsValue))
                        break;

                    if (!createdEvent)
                    {
                        createdEvent = true;
                        bool created = false;
                        bool signaled = false;
                        // Opens the existing event and sets it, with hold time 0. This runs on the
                        // first non-empty read only.
                        if (!CreateEvent(args._eventName, EventMode.Open | EventMode.SetOn, 0, out created, out signaled, args._silent))
                        {
                            args.ShowError(args._header, "Ошибка установки события");
                            return;
                        }
                    }
                    else if (!IsEqual(paramsValuePrev, args._paramsValue))
                        break;

                    // For example, a waitChange of 5000 gives up after about five polls spaced one
                    // second apart.
                    if (timer.ElapsedMilliseconds >= args._waitChange)
                    {
                        args.ShowError(args._header, "Таймаут ожидания изменения параметров");
                        return;
                    }

                    paramsValuePrev = args._paramsValue;
                    // One second between polls.
                    Thread.Sleep(1000);
                }
                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region CreateEvent

        /// <summary>
        /// Creates, opens or sets a named event on the server, depending on eventMode, and returns
        /// whether the server created it and whether it is signaled.
        /// </summary>
        public bool CreateEvent(string eventName, EventMode eventMode, int holdTime, out bool created, out bool signaled, bool silent)
        {
            ArgumentsCreateEvent args = new ArgumentsCreateEvent(new ParameterizedThreadStart(CreateEventThread));
            args._header = "Создание event-а";
            args._eventName = eventName;
            args._eventMode = eventMode;
            args._holdTime = holdTime;
            args._silent = silent;
            args._result = false;
            RunSplash(args);
            created = args._created;
            signaled = args._signaled;
            return args._result;
        }

        /// <summary>
        /// A single request and answer. The created and signaled flags are decoded straight into
        /// the Arguments fields.
        /// </summary>
        private void CreateEventThread(object parameter)
        {
            ArgumentsCreateEvent args = (ArgumentsCreateEvent)parameter;
            args._result = false;
            string commandInfo = string.Format("EventName={0}, EventMode={1}, HoldTime={2}", args._eventName, (Int32)args._eventMode, args._holdTime);

            try
            {
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, "Создание event-а ...");
                Byte[] writeData = args._clientCommand.CommandCreateEvent(args._eventName, args._eventMode, args._holdTime);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;

                if (IsCancel(args))
                    return;

                ResultCommand resultCommand = ResultCommand.OK;
                bool decodeResult = args._clientCommand.DecodeCreateEvent(readData, out resultCommand, out args._created, out args._signaled);
                if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                    return;

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region UpdateSettings

        /// <summary>
        /// Replaces one settings file on the server. It then either reboots the controller or
        /// signals a reload, and reports in the program-info form.
        /// </summary>
        public bool UpdateSettings(string settingsFile, SettingsType settingsType, bool shutdownAfterUpdate, bool silent)
        {
            ArgumentsUpdateSettings args = new ArgumentsUpdateSettings(new ParameterizedThreadStart(UpdateSettingsThread));
            args._header = "Обновление настроек";
            args._settingsFile = settingsFile;
            args._settingsType = settingsType;
            args._shutdownAfterUpdate = shutdownAfterUpdate;
            args._silent = silent;
            args._result = false;
            RunInfo(args);
            return args._result;
        }

        /// <summary>
        /// Runs nested calls retried up to SettingsCountTry times. The steps are: resolve the
        /// server settings folder, upload the file there, then reboot or raise the reload event.
        /// Failures go to the same interactive-retry or silent-fail handler as the software update.
        /// </summary>
        private void UpdateSettingsThread(object parameter)
        {
            ArgumentsUpdateSettings args = (ArgumentsUpdateSettings)parameter;
            args._result = false;
            string header = "Обновление настроек";
            string commandInfo = string.Format("SettingsFile={0}, SettingsType={1}, ShutdownAfterUpdate={2}",
                args._settingsFile, (Int32)args._settingsType, args._shutdownAfterUpdate);
            string commandInfoLine = string.Format("Line=({0}), {1}", _lineInfo, commandInfo);
            // Clamps the shared application setting itself, so the change stays in force for later
            // callers too.
            if (Settings.AppParams.SettingsCountTry < 1)
                Settings.AppParams.SettingsCountTry = 1;

            try
            {
                bool result = true;
                string headerLine = string.Format("Обновление настроек {0}", _lineInfo);
                int countTry = 0;

                while (true)
                {
                    try
                    {
                        args.ShowInfo(headerLine, "...", string.Format("------------ {0} ------------", _lineInfo));

                        args.ShowInfo(headerLine, "Подключение ...");
                        if (!ConnectSocket(args))
                        {
                            if (IsCancel(args))
                            {
                                args.ShowInfo(headerLine, "Отмена операции", "Отмена операции");
                                return;
                            }
                            throw new Exception(Common.LastErrorMessage);
                        }
                        args.ShowInfo(headerLine, "Подключение - OK", string.Format("Подключение - ОК, Line=({0})", _lineInfo));

                        args.ShowInfo(headerLine, "Чтение местоположения файла настроки ...");
                        string pathSettings = string.Empty;
                        countTry = 0;
                        // Resolves the folder with errors shown (silent false), whatever this
                        // operation's own silent flag is.
                        while (!ReadSettingsPath(args._settingsType, out pathSettings, false))
                        {
                            if (IsCancel(args))
                            {
                                args.ShowInfo(headerLine, "Отмена операции", "Отмена операции");
                                return;
                            }
                            countTry++;
                            if (countTry >= Settings.AppParams.SettingsCountTry)
                                throw new Exception(Common.LastErrorMessage);
                        }
                        args.ShowInfo(headerLine, "Чтение местоположения файла настроки - OK", string.Format("Чтение местоположения файла настроки - ОК, Line=({0}), PathSettings={1}", _lineInfo, pathSettings));

                        args.ShowInfo(headerLine, string.Format("Закачивание файла настройки {0} ...", Path.GetFileName(args._settingsFile)));
                        countTry = 0;
                        // Uploads with compression on and silent off, so a failed upload shows its
                        // own retry prompt inside each try.
                        while (!UploadFile(args._settingsFile, pathSettings, Settings.AppParams.SettingsSizePortion, true, 1, true, false))
                        {
                            if (IsCancel(args))
                            {
                                args.ShowInfo(headerLine, "Отмена операции", "Отмена операции");
                                return;
                            }
                            countTry++;
                            if (countTry >= Settings.AppParams.SettingsCountTry)
                                throw new Exception(Common.LastErrorMessage);
                        }
                        args.ShowInfo(headerLine, string.Format("Закачивание файла настройки {0} - OK", Path.GetFileName(args._settingsFile)),
                            string.Format("Закачивание файла настройки {0} - ОК, Line=({1}), FileName={2}, PathTarget={3}",
                            Path.GetFileName(args._settingsFile), _lineInfo, args._settingsFile, pathSettings));

                        if (args._shutdownAfterUpdate)
                        {
                            args.ShowInfo(headerLine, "Перезагрузка контроллера ...");
                            countTry = 0;
                            // Reboots with SettingsTimeoutShutdown when a restart was requested.
                            while (!Shutdown(Settings.AppParams.SettingsTimeoutShutdown, args._silent))
                            {
                                if (IsCancel(args))
                                {
                                    args.ShowInfo(headerLine, "Отмена операции", "Отмена операции");
                                    return;
                                }
                                countTry++;
                                if (countTry >= Settings.AppParams.SettingsCountTry)
                                    throw new Exception(Common.LastErrorMessage);
                            }
                            args.ShowInfo(headerLine, "Перезагрузка контроллера - OK", string.Format("Перезагрузка контроллера - ОК, Line=({0}), Timeout={1}", _lineInfo, Settings.AppParams.SettingsTimeoutShutdown));
                        }
                        else
                        {
                            args.ShowInfo(headerLine, "Обновление настроек ...");
                            bool created = false;
                            bool signaled = false;
                            // Fixed name of the event that asks the server software to reload its
                            // settings.
                            string eventRefreshName = "TK16L_RELOAD_SETTINGS";
                            // Creates the event, or opens it if it already exists, unsignaled,
                            // held for SettingsRefreshEventHoldTime. The count continues from the
                            // upload step's value because it is not reset before this loop.
                            while (!CreateEvent(eventRefreshName, EventMode.Create | EventMode.Open | EventMode.SetOff,
                                Settings.AppParams.SettingsRefreshEventHoldTime, out created, out signaled, false))
                            {
                                if (IsCancel(args))
                                {
                                    args.ShowInfo(headerLine, "Отмена операции", "Отмена операции");
                                    return;
                                }
                                countTry++;
                                if (countTry >= Settings.AppParams.SettingsCountTry)
                                    throw new Exception(Common.LastErrorMessage);
                            }
                            // If the event already existed, the server's earlier reload is treated
                            // as still in progress, and the step fails into the retry handler.
                            if (!created)
                                throw new Exception(string.Format("Предыдущее обновление настроек не завершилось, Line=({0}), EventName={1}, EventHoldTime={2}",
                                    _lineInfo, eventRefreshName, Settings.AppParams.SettingsRefreshEventHoldTime));
                            args.ShowInfo(headerLine, "Обновление настроек - OK", string.Format("Обновление настроек - ОК, Line=({0}), EventName={1}, EventHoldTime={2}",
                                _lineInfo, eventRefreshName, Settings.AppParams.SettingsRefreshEventHoldTime));
                        }
                        
                        args.ShowInfo(headerLine, string.Format("{0} - OK", headerLine), string.Format("{0} - OK, {1}", headerLine, commandInfoLine));
                        break;
                    }
                    catch (ThreadAbortException)
                    {
                        IsCancel(args);
                        return;
                    }
                    catch (Exception ex)
                    {
                        DisconnectSocket();

                        if (IsCancel(args))
                            return;

                        Common.LogException(string.Format("{0}, {1}", headerLine, commandInfoLine), ex);
                        string message = string.Format("Ошибка при выполнении операции: {0}  ({1})", headerLine, ex.Message);
                        args.ShowError(headerLine, message);

                        // Interactive mode lets the user retry the whole sequence or stop.
                        // Stopping returns with _result false and no result message.
                        if (!args._silent)
                        {
                            if (MessageBoxShow(message + "\r\nПовторить ?", "Ошибка", MessageBoxType.Retry))
                                continue;
                            return;
                        }

                        result = false;
                        break;
                    }
                }

                args._result = result;

                // Shows OK or Fail, as a message box only when not silent.
                ShowResult(header, result, args._silent);

                if (!args._silent)
                {
                    while (!args.IsCancel)
                        Thread.Sleep(1);
                }
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", header, commandInfoLine), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region ReadSettingsPath

        /// <summary>
        /// Returns the server folder that holds the given kind of settings file. It is empty on
        /// failure.
        /// </summary>
        public bool ReadSettingsPath(SettingsType settingsType, out string pathSettings, bool silent)
        {
            pathSettings = string.Empty;
            ArgumentsReadSettingsPath args = new ArgumentsReadSettingsPath(new ParameterizedThreadStart(ReadSettingsPathThread));
            args._header = "Чтение пути к файлу настройки";
            args._settingsType = settingsType;
            args._silent = silent;
            args._result = false;
            RunSplash(args);
            pathSettings = args._pathSettings;
            return args._result;
        }

        /// <summary>
        /// Picks the folder in three steps. The RemoteAdmin kind has a fixed path. Other kinds
        /// start from four registry values read in one request. The version and settings-folder
        /// values choose among them, and four specific kinds are overridden with a per-site
        /// subfolder of the init folder.
        /// </summary>
        private void ReadSettingsPathThread(object parameter)
        {
            ArgumentsReadSettingsPath args = (ArgumentsReadSettingsPath)parameter;
            args._result = false;
            string commandInfo = string.Format("Line=({0}), SettingsType={1}", _lineInfo, (Int32)args._settingsType);
            args._pathSettings = string.Empty;

            try
            {
                if (!ConnectSocket(args))
                    return;

                // This kind needs no registry lookup and succeeds as soon as the connection is up;
                // the finally block still disconnects.
                if (args._settingsType == SettingsType.RemoteAdmin)
                {
                    args._pathSettings = @"\NANDFlash2\RemoteAdmin\";
                    args._result = true;
                    return;
                }

                // The order of these four names fixes the indices used below: 0 startup folder, 1
                // init folder, 2 version, 3 settings folder.
                RegistryParamName[] paramsNameRead = new RegistryParamName[4];
                paramsNameRead[0].Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramsNameRead[0].SubKey = Settings.AppParams.SettingsRegistrySubKey;
                paramsNameRead[0].ParamName = Settings.AppParams.SettingsRegistryStartUpFolder;
                paramsNameRead[1].Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramsNameRead[1].SubKey = Settings.AppParams.SettingsRegistrySubKey;
                paramsNameRead[1].ParamName = Settings.AppParams.SettingsRegistryInitFolder;
                paramsNameRead[2].Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramsNameRead[2].SubKey = Settings.AppParams.SettingsRegistrySubKey;
                paramsNameRead[2].ParamName = Settings.AppParams.SettingsRegistryVersion;
                paramsNameRead[3].Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramsNameRead[3].SubKey = Settings.AppParams.SettingsRegistrySubKey;
                paramsNameRead[3].ParamName = Settings.AppParams.SettingsRegistrySettingsFolder;
                RegistryParamValue[] paramsValue = null;
                // The nested read runs its own worker and disconnects when it ends, which does not
                // matter here because no further requests follow.
                if (!ReadRegistryKeys("Чтения местоположения файла настроки", paramsNameRead, false, out paramsValue))
                {
                    Common.LogError(string.Format("Ошибка чтения местоположения файла настроки, Line=({0})", _lineInfo));
                    return;
                }

                string startUpFolder = string.Empty;
                // The length checks tolerate a shorter answer. A value that is not a string makes
                // the cast throw, and the outer handler reports it.
                if (paramsValue != null && paramsValue.Length >= 1)
                    startUpFolder = (string)paramsValue[0].ParamValue;
                string initFolder = string.Empty;
                if (paramsValue != null && paramsValue.Length >= 2)
                    initFolder = (string)paramsValue[1].ParamValue;
                string version = string.Empty;
                if (paramsValue != null && paramsValue.Length >= 3)
                    version = (string)paramsValue[2].ParamValue;
                string settingsFolder = string.Empty;
                if (paramsValue != null && paramsValue.Length >= 4)
                    settingsFolder = (string)paramsValue[3].ParamValue;


                // For example: with an empty version the startup folder is used. With a version
                // and an empty settings folder, the fixed default is used. With a version and a
                // settings folder, the settings folder is used.
                args._pathSettings = startUpFolder;
                if (version != null && version.Length > 0)
                {
                    if (settingsFolder != null && settingsFolder != string.Empty)
                        args._pathSettings = settingsFolder;
                    else
                        args._pathSettings = @"\NANDFLASH\TK16L";
                }

                // These kinds ignore the choice above and use the init folder plus the decimal
                // number of their SiteID as a subfolder.
                if (args._settingsType == SettingsType.Energy)
                    args._pathSettings = Path.Combine(initFolder, ((UInt16)SiteID.TerminalTK16LEnergy).ToString());
                else if (args._settingsType == SettingsType.ModbusUniversal)
                    args._pathSettings = Path.Combine(initFolder, ((UInt16)SiteID.TerminalTK16LModbusUniversal).ToString());
                else if (args._settingsType == SettingsType.UK)
                    args._pathSettings = Path.Combine(initFolder, ((UInt16)SiteID.UK).ToString());
                else if (args._settingsType == SettingsType.TMDA)
                    args._pathSettings = Path.Combine(initFolder, ((UInt16)SiteID.ModuleTMDA).ToString());

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region ReadXmlValue

        /// <summary>
        /// Same as the overload below with silent false.
        /// </summary>
        public bool ReadXmlValue(string header, string fileName, string[] xpaths, out string[] values)
        {
            return ReadXmlValue(header, fileName, xpaths, false, out values);
        }

        public bool ReadXmlValue(string header, string fileName, string[] xpaths, bool silent, out string[] values)
        {
            ArgumentsReadXmlValue args = new ArgumentsReadXmlValue(new ParameterizedThreadStart(ReadXmlValueThread));
            args._header = header;
            args._fileName = fileName;
            args._xpaths = xpaths;
            args._result = false;
            args._silent = silent;
            RunSplash(args);
            values = args._values;
            return args._result;
        }

        /// <summary>
        /// A single request and answer. The decoded values are written straight into _values, which
        /// stays null on failure.
        /// </summary>
        private void ReadXmlValueThread(object parameter)
        {
            ArgumentsReadXmlValue args = (ArgumentsReadXmlValue)parameter;
            args._result = false;
            string commandInfo = string.Format("FileName={0}, XPaths=({1})", 
                args._fileName, StringsToStr(args._xpaths));

            try
            {
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, string.Format("{0} ...", args._header));
                Byte[] writeData = args._clientCommand.CommandReadXmlValue(args._fileName, args._xpaths);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;

                if (IsCancel(args))
                    return;

                ResultCommand resultCommand = ResultCommand.OK;
                bool decodeResult = args._clientCommand.DecodeReadXmlValue(readData, out resultCommand, out args._values);
                if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                    return;

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region WriteXmlValue

        /// <summary>
        /// Writes XPath values into an XML file on the server. There is no silent parameter, so
        /// _silent stays false and errors are always shown.
        /// </summary>
        public bool WriteXmlValue(string fileName, XPathValue[] xpathValues, bool removeEmptyValue)
        {
            ArgumentsWriteXmlValue args = new ArgumentsWriteXmlValue(new ParameterizedThreadStart(WriteXmlValueThread));
            args._header = "Запись значений в XML файл";
            args._fileName = fileName;
            args._xpathValues = xpathValues;
            args._removeEmptyValue = removeEmptyValue;
            args._result = false;
            RunSplash(args);
            return args._result;
        }

        private void WriteXmlValueThread(object parameter)
        {
            ArgumentsWriteXmlValue args = (ArgumentsWriteXmlValue)parameter;
            args._result = false;
            // XPathValuesToStr masks each value, so written values such as passwords do not reach
            // the log.
            string commandInfo = string.Format("FileName={0}, XPathValues=({1})",
                args._fileName, XPathValuesToStr(args._xpathValues));

            try
            {
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, "Запись значений в XML файл ...");
                Byte[] writeData = args._clientCommand.CommandWriteXmlValue(args._fileName, args._xpathValues, args._removeEmptyValue);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;

                if (IsCancel(args))
                    return;

                ResultCommand resultCommand = ResultCommand.OK;
                bool decodeResult = args._clientCommand.DecodeWriteXmlValue(readData, out resultCommand);
                if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                    return;

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region SetPassword

        /// <summary>
        /// Stores a new password for a user type in the server's registry-init XML file, then
        /// optionally reboots so the password takes effect.
        /// </summary>
        public bool SetPassword(UserType userType, string password, bool shutdownAfterSet, bool silent)
        {
            ArgumentsSetPassword args = new ArgumentsSetPassword(new ParameterizedThreadStart(SetPasswordThread));
            args._header = "Установка пароля";
            args._userType = userType;
            args._password = password;
            args._shutdownAfterSet = shutdownAfterSet;
            args._silent = silent;
            args._result = false;
            RunSplash(args);
            return args._result;
        }

        /// <summary>
        /// Reads the registry value that lists the init files, picks the XML one, writes the
        /// password at the XPath formed from the user name, then reboots or tells the user that a
        /// reboot is needed. Each step is a nested public call with its own worker and connection.
        /// </summary>
        private void SetPasswordThread(object parameter)
        {
            ArgumentsSetPassword args = (ArgumentsSetPassword)parameter;
            args._result = false;
            string commandInfo = string.Format("Line=({0}), ShutdownAfterSet={1}", _lineInfo,
                args._shutdownAfterSet);

            try
            {
                if (!ConnectSocket(args))
                    return;

                RegistryValueType valueTypeMain;
                Object valueMain;
                if (!ReadRegistryKey("Чтения местоположения файла инициализации реестра", 
                    RegistryRoot.HKEY_LOCAL_MACHINE, Settings.AppParams.InitRegRegistrySubKey, Settings.AppParams.InitRegRegistryParams, false, out valueTypeMain, out valueMain))
                {
                    Common.LogError(string.Format("Ошибка чтения местоположения файла инициализации реестра, Line=({0})", _lineInfo));
                    return;
                }
                // Falls back to the configured default file when no entry ends in .xml.
                string pathSettings = GetInitRegistryFile(valueMain);

                string userName = Password.GetUserName(args._userType);
                // XPathPasswordInitRegistry is a format string whose placeholder receives the user
                // name.
                string xpath = string.Format(Settings.AppParams.XPathPasswordInitRegistry, userName);
                XPathValue[] xpathValues = new XPathValue[1];
                xpathValues[0].XPath = xpath;
                xpathValues[0].Value = args._password;

                // removeEmptyValue false keeps the node even when the new password is empty.
                if (!WriteXmlValue(pathSettings, xpathValues, false))
                {
                    Common.LogError(string.Format("Ошибка установки пароля, Line=({0}), UserType={1}",
                        _lineInfo, (Int32)args._userType));
                    return;
                }

                // With no reboot requested, an interactive caller is told that the password takes
                // effect after the next reboot.
                if (args._shutdownAfterSet)
                {
                    // Reboots with SetPasswordShutdownTimeout and keeps this operation's silent
                    // flag.
                    if (!Shutdown(Settings.AppParams.SetPasswordShutdownTimeout, args._silent))
                    {
                        Common.LogError(string.Format("Ошибка перезагрузки контроллера, Line=({0}), Timeout={1}",
                            _lineInfo, Settings.AppParams.SetPasswordShutdownTimeout));
                        return;
                    }
                }
                else if (!args._silent)
                    MessageBoxShow("Новый пароль вступит в силу после перезагрузки контроллера", "Установка пароля", MessageBoxType.Info);

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region GetDateTime

        /// <summary>
        /// Reads the server's current time. On failure, dateTime is the local time at which the
        /// request was built.
        /// </summary>
        public bool GetDateTime(out DateTime dateTime, bool silent)
        {
            ArgumentsGetDateTime args = new ArgumentsGetDateTime(new ParameterizedThreadStart(GetDateTimeThread));
            args._header = "Чтение текущего времени";
            args._silent = silent;
            args._result = false;
            RunSplash(args);
            dateTime = args._dateTime;
            return args._result;
        }

        /// <summary>
        /// A single request and answer. A null time in the answer leaves the local default in place
        /// while still counting as success.
        /// </summary>
        private void GetDateTimeThread(object parameter)
        {
            ArgumentsGetDateTime args = (ArgumentsGetDateTime)parameter;
            args._result = false;
            string commandInfo = string.Format("Line=({0})", _lineInfo);

            try
            {
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, "Чтение текущего времени ...");
                Byte[] writeData = args._clientCommand.CommandGetDateTime();
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;

                if (IsCancel(args))
                    return;

                ResultCommand resultCommand = ResultCommand.OK;
                DateTime? dateTime = DateTime.Now;
                bool decodeResult = args._clientCommand.DecodeGetDateTime(readData, out resultCommand, out dateTime);
                if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                    return;

                if (dateTime != null)
                    args._dateTime = (DateTime)dateTime;

                commandInfo = string.Format("{0}, DateTime={1}", commandInfo, dateTime);
                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region SetDateTime

        /// <summary>
        /// Sets the server's current time. The server's reply time is stored back in the arguments
        /// and logged.
        /// </summary>
        public bool SetDateTime(DateTime dateTime, bool silent)
        {
            ArgumentsSetDateTime args = new ArgumentsSetDateTime(new ParameterizedThreadStart(SetDateTimeThread));
            args._header = "Установка текущего времени";
            args._dateTime = dateTime;
            args._silent = silent;
            args._result = false;
            RunSplash(args);
            return args._result;
        }

        /// <summary>
        /// A single request and answer. The time decoded from the answer replaces _dateTime when
        /// present and is added to the log text.
        /// </summary>
        private void SetDateTimeThread(object parameter)
        {
            ArgumentsSetDateTime args = (ArgumentsSetDateTime)parameter;
            args._result = false;
            string commandInfo = string.Format("Line=({0}), DateTime={1}", _lineInfo, args._dateTime);

            try
            {
                if (!ConnectSocket(args))
                    return;

                args.ShowInfo(args._header, "Установка текущего времени ...");
                Byte[] writeData = args._clientCommand.CommandSetDateTime(args._dateTime);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;

                if (IsCancel(args))
                    return;

                ResultCommand resultCommand = ResultCommand.OK;
                DateTime? dateTime = DateTime.Now;
                bool decodeResult = args._clientCommand.DecodeSetDateTime(readData, out resultCommand, out dateTime);
                if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                    return;

                if (dateTime != null)
                    args._dateTime = (DateTime)dateTime;

                commandInfo = string.Format("{0}, GetDateTime={1}", commandInfo, dateTime);
                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region ReadNetworkSettings

        /// <summary>
        /// Reads the controller name and the settings of each known network interface from the
        /// server registry in one batch.
        /// </summary>
        public bool ReadNetworkSettings(bool silent, out string controllerName, out NetworkSettings[] networkSettings)
        {
            ArgumentsReadNetworkSettings args = new ArgumentsReadNetworkSettings(new ParameterizedThreadStart(ReadNetworkSettingsThread));
            args._header = "Чтение сетевых настроек";
            args._silent = silent;
            args._result = false;
            RunSplash(args);
            controllerName = args._controllerName;
            networkSettings = args._networkSettings;
            return args._result;
        }

        /// <summary>
        /// Builds one list of registry names, reads them all in one nested request, then picks
        /// values back out by name with GetParamValue. The value array matches the name array index
        /// for index.
        /// </summary>
        private void ReadNetworkSettingsThread(object parameter)
        {
            ArgumentsReadNetworkSettings args = (ArgumentsReadNetworkSettings)parameter;
            args._result = false;
            string commandInfo = string.Format("Line=({0}), Silent={1}", _lineInfo, args._silent);

            try
            {
                if (!ConnectSocket(args))
                    return;

                // The controller name comes first. Each AddNetworkParams call then appends 7
                // entries for an ordinary interface or 9 for the two iMX28 interfaces.
                List<RegistryParamName> paramsName = new List<RegistryParamName>();
                RegistryParamName paramName;

                paramName = new RegistryParamName();
                paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramName.SubKey = Settings.AppParams.NetworkIdentSubKey;
                paramName.ParamName = Settings.AppParams.NetworkControllerName;
                paramsName.Add(paramName);

                AddNetworkParams(Settings.AppParams.NetworkE422U, ref paramsName);
                AddNetworkParams(Settings.AppParams.NetworkTK16L31, ref paramsName);
                AddNetworkParams(Settings.AppParams.NetworkReservTK16L31, ref paramsName);
                AddNetworkParams(Settings.AppParams.NetworkiMX28, ref paramsName);
                AddNetworkParams(Settings.AppParams.NetworkiMX28_2, ref paramsName);

                RegistryParamName[] paramsNameRead = paramsName.ToArray();

                RegistryParamValue[] paramsValue = null;
                // One round trip for every interface. A failure is logged only, and the operation
                // ends with _result false.
                if (!ReadRegistryKeys("Чтения списка сетевых интерфейсов", paramsNameRead, false, out paramsValue))
                {
                    Common.LogError(string.Format("Ошибка чтения списка сетевых интерфейсов, {0}", commandInfo));
                    return;
                }
                args._controllerName = null;
                paramName = new RegistryParamName();
                paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramName.SubKey = Settings.AppParams.NetworkIdentSubKey;
                paramName.ParamName = Settings.AppParams.NetworkControllerName;
                object value = null;
                // The controller name stays null when its value is missing or cannot be converted
                // to a string.
                if (GetParamValue(paramName, paramsNameRead, paramsValue, typeof(String), out value))
                    args._controllerName = Convert.ToString(value);

                List<NetworkSettings> networkSettingss = new List<NetworkSettings>();
                NetworkSettings networkSetting;
                // GetNetworkSettings returns false when an interface's driver value is missing, so
                // only interfaces present on the controller are listed.
                if (GetNetworkSettings(Settings.AppParams.NetworkE422U, "Основной канал", paramsNameRead, paramsValue, out networkSetting))
                    networkSettingss.Add(networkSetting);
                if (GetNetworkSettings(Settings.AppParams.NetworkTK16L31, "Основной канал", paramsNameRead, paramsValue, out networkSetting))
                    networkSettingss.Add(networkSetting);
                if (GetNetworkSettings(Settings.AppParams.NetworkReservTK16L31, "Резервный канал", paramsNameRead, paramsValue, out networkSetting))
                    networkSettingss.Add(networkSetting);
                if (GetNetworkSettings(Settings.AppParams.NetworkiMX28, "Основной канал", paramsNameRead, paramsValue, out networkSetting))
                    networkSettingss.Add(networkSetting);
                if (GetNetworkSettings(Settings.AppParams.NetworkiMX28_2, "Резервный канал", paramsNameRead, paramsValue, out networkSetting))
                    networkSettingss.Add(networkSetting);
                args._networkSettings = networkSettingss.ToArray();

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region WriteNetworkSettings

        /// <summary>
        /// Writes the controller name and interface settings into the server's registry-init XML
        /// file, optionally rebooting afterwards.
        /// </summary>
        public bool WriteNetworkSettings(string controllerName, NetworkSettings[] networkSettings, bool shutdownAfterSet, bool silent)
        {
            ArgumentsWriteNetworkSettings args = new ArgumentsWriteNetworkSettings(new ParameterizedThreadStart(WriteNetworkSettingsThread));
            args._header = "Установка сетевых настроек";
            args._controllerName = controllerName;
            args._networkSettings = networkSettings;
            args._shutdownAfterSet = shutdownAfterSet;
            args._silent = silent;
            args._result = false;
            RunSplash(args);
            return args._result;
        }

        /// <summary>
        /// Finds the init XML file the same way SetPasswordThread does, turns the name and every
        /// interface into XPath values, writes them in one nested call, then reboots or tells the
        /// user.
        /// </summary>
        private void WriteNetworkSettingsThread(object parameter)
        {
            ArgumentsWriteNetworkSettings args = (ArgumentsWriteNetworkSettings)parameter;
            args._result = false;
            string commandInfo = string.Format("Line=({0}), ControllerName={1}, NetworkSettings=({2}), Silent={3}",
                _lineInfo, args._controllerName, NetworkSettingsToStr(args._networkSettings), args._silent);

            try
            {
                if (!ConnectSocket(args))
                    return;

                RegistryValueType valueTypeMain;
                Object valueMain;
                if (!ReadRegistryKey("Чтения местоположения файла инициализации реестра",
                    RegistryRoot.HKEY_LOCAL_MACHINE, Settings.AppParams.InitRegRegistrySubKey, Settings.AppParams.InitRegRegistryParams, false, out valueTypeMain, out valueMain))
                {
                    Common.LogError(string.Format("Ошибка чтения местоположения файла инициализации реестра, Line=({0})", _lineInfo));
                    return;
                }
                string pathSettings = GetInitRegistryFile(valueMain);

                List<XPathValue> xpathValues = new List<XPathValue>();
                XPathValue xpathValue;

                // The controller name is written to two different XPaths.
                xpathValue = new XPathValue();
                xpathValue.XPath = Settings.AppParams.XPathControllerNameInitRegistry;
                xpathValue.Value = args._controllerName;
                xpathValues.Add(xpathValue);
                xpathValue = new XPathValue();
                xpathValue.XPath = Settings.AppParams.XPathControllerOrigNameInitRegistry;
                xpathValue.Value = args._controllerName;
                xpathValues.Add(xpathValue);

                if (args._networkSettings != null)
                {
                    // Each interface adds 6 values, or 9 for the two iMX28 interfaces, through
                    // AddWriteNetworkValues.
                    for (int i = 0; i < args._networkSettings.Length; i++)
                        AddWriteNetworkValues(args._networkSettings[i], ref xpathValues);
                }
                XPathValue[] xpathValuess = xpathValues.ToArray();

                // removeEmptyValue true is passed, for example for the DNS value when neither DNS
                // address is given.
                if (!WriteXmlValue(pathSettings, xpathValuess, true))
                {
                    Common.LogError(string.Format("Ошибка установки сетевых настроек, {0}", commandInfo));
                    return;
                }

                if (args._shutdownAfterSet)
                {
                    // The reboot reuses SetPasswordShutdownTimeout.
                    if (!Shutdown(Settings.AppParams.SetPasswordShutdownTimeout, args._silent))
                    {
                        Common.LogError(string.Format("Ошибка перезагрузки контроллера, Line=({0}), Timeout={1}",
                            _lineInfo, Settings.AppParams.SetPasswordShutdownTimeout));
                        return;
                    }
                }
                else if (!args._silent)
                    MessageBoxShow("Новые сетевые настройки вступят в силу после перезагрузки контроллера", "Установка сетевых настроек", MessageBoxType.Info);

                Common.Log(string.Format("{0} - OK, {1}", args._header, commandInfo));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region IsEqualFile

        /// <summary>
        /// Compares a local file with a server file by size and then by CRC. isEqual is false
        /// whenever the comparison could not be made.
        /// </summary>
        public bool IsEqualFile(string fileSource, string fileTarget, out bool isEqual, bool silent)
        {
            ArgumentsIsEqualFile args = new ArgumentsIsEqualFile(new ParameterizedThreadStart(IsEqualFileThread));
            args._header = string.Format("Проверка идентичности файла {0}", Path.GetFileName(fileSource));
            args._fileSource = fileSource;
            args._fileTarget = fileTarget;
            args._silent = silent;
            args._isEqual = false;
            args._result = false;
            RunSplash(args);
            isEqual = args._isEqual;
            return args._result;
        }

        /// <summary>
        /// Asks the server for the target's size and CRC. If the local size matches, it computes
        /// the CRC of the local file and compares the two.
        /// </summary>
        private void IsEqualFileThread(object parameter)
        {
            ArgumentsIsEqualFile args = (ArgumentsIsEqualFile)parameter;
            args._result = false;
            string commandInfo = string.Format("FileSource={0}, FileTarget={1}, Silent={2}",
                args._fileSource, args._fileTarget, args._silent);

            try
            {
                if (!ConnectSocket(args))
                    return;

                Byte[] writeData = args._clientCommand.CommandFileInfo(args._fileTarget, 0);
                Byte[] readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return;

                ResultCommand resultCommand = ResultCommand.OK;
                string errorMessage = string.Empty;
                uint size = 0;
                uint crc = 0;
                bool decodeResult = args._clientCommand.DecodeFileInfo(readData, out resultCommand, out errorMessage, out size, out crc);
                // A non-OK result, for example for a missing server file, returns before
                // CheckAnswer, so no error is shown and _result stays false.
                if (resultCommand != ResultCommand.OK)
                    return;
                if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                    return;

                // Different sizes end the check with success and _isEqual false; the CRC step is
                // skipped.
                uint sizeFile = GetFileSize(args._fileSource);
                if (sizeFile == size)
                {
                    args.ShowInfo(args._header, "Проверка CRC ...");
                    uint crcFile = 0;
                    // The local CRC covers exactly size bytes, the length the server reported.
                    if (FileCrc(args._fileSource, size, out crcFile) && crcFile == crc)
                        args._isEqual = true;
                }
                Common.Log(string.Format("{0} - OK, {1}, IsEqual={2}", args._header, commandInfo, args._isEqual));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("{0}, {1}", args._header, commandInfo), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region Pause

        /// <summary>
        /// Pauses with the default header; timeout is in seconds.
        /// </summary>
        public bool Pause(int timeout, bool silent)
        {
            return Pause("Пауза", timeout, silent);
        }

        /// <summary>
        /// Shows a countdown in the splash form and returns true once the full time has passed, or
        /// false if the form reports cancel.
        /// </summary>
        public bool Pause(string header, int timeout, bool silent)
        {
            ArgumentsPause arguments = new ArgumentsPause(new ParameterizedThreadStart(PauseThread));
            arguments._header = header;
            arguments._timeout = timeout; 
            arguments._result = false;
            RunSplash(arguments);
            return arguments._result;
        }

        /// <summary>
        /// Counts down in 100 ms steps against a stopwatch. The remaining time is shown in whole
        /// seconds, so the wait stays accurate even when a step takes longer than 100 ms.
        /// </summary>
        private void PauseThread(object parameter)
        {
            ArgumentsPause args = (ArgumentsPause)parameter;
            args._result = false;

            try
            {
                args.ShowInfo(args._header, string.Format("Пауза {0} ...", TimeoutInfo(args._timeout)));

                Stopwatch sw = Stopwatch.StartNew();

                while (true)
                {
                    System.Threading.Thread.Sleep(100);
                    // Remaining milliseconds. With timeout 10, after 3.2 s it is 6800, which is
                    // shown as 7 s after rounding.
                    int waitTimeout = args._timeout * 1000 - (int)sw.ElapsedMilliseconds;
                    if (waitTimeout <= 0)
                        break;
                    args.ShowInfo(args._header, string.Format("Пауза {0} ...", TimeoutInfo(Convert.ToInt32(Math.Round(waitTimeout / 1000.0)))));
                    // A cancel ends the pause with _result false.
                    if (IsCancel(args))
                        return;
                }

                Common.Log(string.Format("Пауза - OK, Timeout={0}", args._timeout));
                args._result = true;
            }
            catch (ThreadAbortException)
            {
                IsCancel(args);
            }
            catch (Exception ex)
            {
                if (IsCancel(args))
                    return;

                args.ShowException(args._header, string.Format("Пауза, Timeout={0}", args._timeout), ex);
            }
            finally
            {
                CompleteTask(args);
            }
        }

        #endregion

        #region Utils

        /// <summary>
        /// Wrappers around Directory; they throw if the directory does not exist.
        /// </summary>
        private string[] GetDirectories(string sourceDirectory)
        {
            return Directory.GetDirectories(sourceDirectory);
        }

        private string[] GetFiles(string sourceDirectory)
        {
            return Directory.GetFiles(sourceDirectory);
        }

        /// <summary>
        /// Shows a service-notification message box. Info returns true on OK. Retry shows OK and
        /// Cancel and returns true only on OK. Any other type returns true without showing
        /// anything.
        /// </summary>
        private bool MessageBoxShow(string message, string header, MessageBoxType messageBoxType)
        {
            if (messageBoxType == MessageBoxType.Info)
                return MessageBox.Show(message, header, MessageBoxButtons.OK,
                    MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification) == DialogResult.OK;
            else if (messageBoxType == MessageBoxType.Retry)
                return MessageBox.Show(message, header, MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification) == DialogResult.OK;
            return true;
        }

        /// <summary>
        /// Compares two value arrays element by element, by type and then by Equals on the value;
        /// two null values are equal.
        /// </summary>
        private bool IsEqual(RegistryParamValue[] paramsValue1, RegistryParamValue[] paramsValue2)
        {
            if (DataUtils.Length(paramsValue1) != DataUtils.Length(paramsValue2))
                return false;
            for (int i = 0; i < DataUtils.Length(paramsValue1); i++)
            {
                if (paramsValue1[i].ParamType != paramsValue2[i].ParamType)
                    return false;
                if (paramsValue1[i].ParamValue == null)
                {
                    if (paramsValue2[i].ParamValue != null)
                        return false;
                }
                else if (!paramsValue1[i].ParamValue.Equals(paramsValue2[i].ParamValue))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Signals completion first, then drops the connection. Every worker calls this from its
        /// finally block, so no connection survives an operation.
        /// </summary>
        private void CompleteTask(Arguments arguments)
        {
            arguments.Completed();
            DisconnectSocket();
        }

        /// <summary>
        /// Turns one interface's settings into XPath values for the init XML file. Each XPath
        /// format takes the interface name as its placeholder.
        /// </summary>
        private void AddWriteNetworkValues(NetworkSettings networkSettings, ref List<XPathValue> xpathValues)
        {
            XPathValue xpathValue;

            xpathValue = new XPathValue();
            xpathValue.XPath = string.Format(Settings.AppParams.XPathEnableDHCPInitRegistry, networkSettings.InterfaceName);
            // DHCP is written as the text 1 or 0.
            xpathValue.Value = networkSettings.EnableDHCP ? "1" : "0";
            xpathValues.Add(xpathValue);
            xpathValue = new XPathValue();
            xpathValue.XPath = string.Format(Settings.AppParams.XPathIpAddressInitRegistry, networkSettings.InterfaceName);
            // The addresses are passed through Common.AddQuote before writing.
            xpathValue.Value = Common.AddQuote(networkSettings.IpAddress, false);
            xpathValues.Add(xpathValue);
            xpathValue = new XPathValue();
            xpathValue.XPath = string.Format(Settings.AppParams.XPathSubnetMaskInitRegistry, networkSettings.InterfaceName);
            xpathValue.Value = Common.AddQuote(networkSettings.SubnetMask, false);
            xpathValues.Add(xpathValue);
            xpathValue = new XPathValue();
            xpathValue.XPath = string.Format(Settings.AppParams.XPathDefaultGatewayInitRegistry, networkSettings.InterfaceName);
            xpathValue.Value = Common.AddQuote(networkSettings.DefaultGateway, false);
            xpathValues.Add(xpathValue);
            xpathValue = new XPathValue();
            xpathValue.XPath = string.Format(Settings.AppParams.XPathMACAddressInitRegistry, networkSettings.InterfaceName);
            xpathValue.Value = networkSettings.MACAddress;
            xpathValues.Add(xpathValue);
            // The two iMX28 interfaces also store the MAC address as three 4-character parts. For
            // example, 00123456789A is split into 0012, 3456 and 789A. A MAC shorter than 12
            // characters makes Substring throw.
            if (networkSettings.InterfaceName == Settings.AppParams.NetworkiMX28 || networkSettings.InterfaceName == Settings.AppParams.NetworkiMX28_2)
            {
                xpathValue = new XPathValue();
                xpathValue.XPath = string.Format(Settings.AppParams.XPathMACAddressInitRegistryiMX28_1, networkSettings.InterfaceName);
                xpathValue.Value = networkSettings.MACAddress.Substring(0, 4);
                xpathValues.Add(xpathValue);
                xpathValue = new XPathValue();
                xpathValue.XPath = string.Format(Settings.AppParams.XPathMACAddressInitRegistryiMX28_2, networkSettings.InterfaceName);
                xpathValue.Value = networkSettings.MACAddress.Substring(4, 4);
                xpathValues.Add(xpathValue);
                xpathValue = new XPathValue();
                xpathValue.XPath = string.Format(Settings.AppParams.XPathMACAddressInitRegistryiMX28_3, networkSettings.InterfaceName);
                xpathValue.Value = networkSettings.MACAddress.Substring(8, 4);
                xpathValues.Add(xpathValue);
            }
            // DNS is one value: the quoted default address, followed by the divider and the quoted
            // reserve address when both are present. With neither, the value is empty.
            xpathValue = new XPathValue();
            xpathValue.XPath = string.Format(Settings.AppParams.XPathDNSInitRegistry, networkSettings.InterfaceName);
            xpathValue.Value = string.Empty;
            if (networkSettings.DefaultDNS != null && networkSettings.DefaultDNS.Length > 0)
                xpathValue.Value = Common.AddQuote(networkSettings.DefaultDNS, false);
            if (networkSettings.ReserveDNS != null && networkSettings.ReserveDNS.Length > 0)
            {
                if (xpathValue.Value != null && xpathValue.Value.Length > 0)
                    xpathValue.Value += Settings.AppParams.DividerMultiStringInitRegistry;
                xpathValue.Value += Common.AddQuote(networkSettings.ReserveDNS, false);
            }
            xpathValues.Add(xpathValue);
        }

        /// <summary>
        /// Formats the settings for log lines as a count in brackets, followed by one entry per
        /// interface separated by semicolons.
        /// </summary>
        private string NetworkSettingsToStr(NetworkSettings[] networkSettings)
        {
            int count = 0;
            if (networkSettings != null)
                count = networkSettings.Length;
            string info = string.Format("[{0}] ", count);
            if (networkSettings != null)
            {
                for (int i = 0; i < networkSettings.Length; i++)
                {
                    if (i > 0)
                        info += "; ";
                    info += string.Format("InterfaceName={0}, Description={1}, EnableDHCP={2}, IpAddress={3}, SubnetMask={4}, DefaultGateway={5}, MACAddress={6}, DefaultDNS={7}, ReserveDNS={8}",
                        networkSettings[i].InterfaceName,
                        networkSettings[i].Description, 
                        networkSettings[i].EnableDHCP,
                        networkSettings[i].IpAddress,
                        networkSettings[i].SubnetMask,
                        networkSettings[i].DefaultGateway,
                        networkSettings[i].MACAddress, 
                        networkSettings[i].DefaultDNS,
                        networkSettings[i].ReserveDNS);
                }
            }
            return info;
        }

        /// <summary>
        /// Finds the value whose name matches on root, subkey and parameter name, relying on the
        /// two arrays sharing indices. A None type means missing. A multi-string read as a scalar
        /// gives its first element, and a string read as an array becomes a one-element array.
        /// Anything else goes through Convert.ChangeType.
        /// </summary>
        private bool GetParamValue(RegistryParamName param, RegistryParamName[] paramsName, RegistryParamValue[] paramsValue, Type type, out Object value)
        {
            value = null;
            if (paramsName != null && paramsValue != null)
            {
                for (int i = 0; i < paramsName.Length; i++)
                {
                    // The index check keeps a shorter value array from being read out of range.
                    if (paramsName[i].Root == param.Root && paramsName[i].SubKey == param.SubKey &&
                        paramsName[i].ParamName == param.ParamName && i < paramsValue.Length)
                    {
                        try
                        {
                            // A None type means the server has no such value, so the lookup fails
                            // and the caller keeps its default.
                            if (paramsValue[i].ParamType == RegistryValueType.None)
                                return false;
                            value = paramsValue[i].ParamValue;
                            if (!type.IsArray && paramsValue[i].ParamType == RegistryValueType.MultiString && value is string[] && ((string[])value).Length > 0)
                                value = Convert.ChangeType(((string[])value)[0], type, null);
                            else if (type.IsArray && paramsValue[i].ParamType == RegistryValueType.String && value is string)
                                value = new string[] { (string)value };
                            else
                                value = Convert.ChangeType(value, type, null);
                            return true;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds one interface's settings from the batch read. Missing optional values fall back
        /// to false or an empty string, but a missing driver value makes the whole interface
        /// absent.
        /// </summary>
        private bool GetNetworkSettings(string interfaceName, string description, RegistryParamName[] paramsName, RegistryParamValue[] paramsValue, out NetworkSettings networkSettings)
        {
            networkSettings = new NetworkSettings();
            networkSettings.InterfaceName = interfaceName;
            networkSettings.Description = description;

            RegistryParamName paramName;
            paramName = new RegistryParamName();
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkDriver;
            object value = null;
            // The driver value only decides whether the interface exists; its content is not used.
            if (!GetParamValue(paramName, paramsName, paramsValue, typeof(String), out value))
                return false;
            //Никаких действий не нужно
            
            networkSettings.EnableDHCP = false;
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsTcpIpRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkEnableDHCP;
            if (GetParamValue(paramName, paramsName, paramsValue, typeof(bool), out value))
                networkSettings.EnableDHCP = Convert.ToBoolean(value);

            networkSettings.IpAddress = string.Empty;
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsTcpIpRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkIpAddress;
            if (GetParamValue(paramName, paramsName, paramsValue, typeof(String), out value))
                networkSettings.IpAddress = Convert.ToString(value);

            networkSettings.SubnetMask = string.Empty;
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsTcpIpRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkSubnetMask;
            if (GetParamValue(paramName, paramsName, paramsValue, typeof(String), out value))
                networkSettings.SubnetMask = Convert.ToString(value);

            networkSettings.DefaultGateway = string.Empty;
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsTcpIpRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkDefaultGateway;
            if (GetParamValue(paramName, paramsName, paramsValue, typeof(String), out value))
                networkSettings.DefaultGateway = Convert.ToString(value);

            if (networkSettings.InterfaceName != Settings.AppParams.NetworkiMX28 && networkSettings.InterfaceName != Settings.AppParams.NetworkiMX28_2)
            {
                networkSettings.MACAddress = string.Empty;
                paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsRegistrySubKey, interfaceName);
                paramName.ParamName = Settings.AppParams.NetworkMACAddress;
                if (GetParamValue(paramName, paramsName, paramsValue, typeof(String), out value))
                    networkSettings.MACAddress = Convert.ToString(value);
            }
            else
            {
                networkSettings.MACAddress = string.Empty;
                networkSettings.MACAddress = string.Empty;
                paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsRegistrySubKey, interfaceName);
                paramName.ParamName = Settings.AppParams.NetworkMACAddressiMX28_1;
                if (GetParamValue(paramName, paramsName, paramsValue, typeof(String), out value))
                    networkSettings.MACAddress += Convert.ToUInt16(value).ToString("X4");
                paramName.ParamName = Settings.AppParams.NetworkMACAddressiMX28_2;
                if (GetParamValue(paramName, paramsName, paramsValue, typeof(String), out value))
                    networkSettings.MACAddress += Convert.ToUInt16(value).ToString("X4");
                paramName.ParamName = Settings.AppParams.NetworkMACAddressiMX28_3;
                if (GetParamValue(paramName, paramsName, paramsValue, typeof(String), out value))
                    networkSettings.MACAddress += Convert.ToUInt16(value).ToString("X4");
            }

            networkSettings.DefaultDNS = string.Empty;
            networkSettings.ReserveDNS = string.Empty;
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsTcpIpRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkDNS;
            // Read as a string array, so a single string value arrives as one element. Element 0
            // is the default DNS and element 1 the reserve DNS.
            if (GetParamValue(paramName, paramsName, paramsValue, typeof(String[]), out value))
            {
                string[] dnss = (string[])value;
                if (dnss != null && dnss.Length >= 1)
                    networkSettings.DefaultDNS = dnss[0];
                if (dnss != null && dnss.Length >= 2)
                    networkSettings.ReserveDNS = dnss[1];
            }
            return true;
        }

        /// <summary>
        /// Appends the registry names GetNetworkSettings looks up, in the order driver, DHCP, IP
        /// address, subnet mask, gateway, MAC (one name, or three for iMX28), DNS. Both methods
        /// must use the same subkeys and parameter names for the lookups to match.
        /// </summary>
        private void AddNetworkParams(string interfaceName, ref List<RegistryParamName> paramsName)
        {
            RegistryParamName paramName;
            paramName = new RegistryParamName();
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkDriver;
            paramsName.Add(paramName);
            paramName = new RegistryParamName();
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsTcpIpRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkEnableDHCP;
            paramsName.Add(paramName);
            paramName = new RegistryParamName();
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsTcpIpRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkIpAddress;
            paramsName.Add(paramName);
            paramName = new RegistryParamName();
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsTcpIpRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkSubnetMask;
            paramsName.Add(paramName);
            paramName = new RegistryParamName();
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsTcpIpRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkDefaultGateway;
            paramsName.Add(paramName);
            if (interfaceName != Settings.AppParams.NetworkiMX28 && interfaceName != Settings.AppParams.NetworkiMX28_2)
            {
                paramName = new RegistryParamName();
                paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsRegistrySubKey, interfaceName);
                paramName.ParamName = Settings.AppParams.NetworkMACAddress;
                paramsName.Add(paramName);
            }
            else
            {
                paramName = new RegistryParamName();
                paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsRegistrySubKey, interfaceName);
                paramName.ParamName = Settings.AppParams.NetworkMACAddressiMX28_1;
                paramsName.Add(paramName);
                paramName = new RegistryParamName();
                paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsRegistrySubKey, interfaceName);
                paramName.ParamName = Settings.AppParams.NetworkMACAddressiMX28_2;
                paramsName.Add(paramName);
                paramName = new RegistryParamName();
                paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
                paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsRegistrySubKey, interfaceName);
                paramName.ParamName = Settings.AppParams.NetworkMACAddressiMX28_3;
                paramsName.Add(paramName);
            }
            paramName = new RegistryParamName();
            paramName.Root = RegistryRoot.HKEY_LOCAL_MACHINE;
            paramName.SubKey = string.Format(Settings.AppParams.NetworkParamsTcpIpRegistrySubKey, interfaceName);
            paramName.ParamName = Settings.AppParams.NetworkDNS;
            paramsName.Add(paramName);
        }

        /// <summary>
        /// Returns the first entry ending in .xml, compared case-insensitively, from the
        /// semicolon-separated list in the value. For example, a.reg;b.xml gives b.xml. A null
        /// value becomes an empty string and falls back to the configured InitRegistryFile.
        /// </summary>
        private string GetInitRegistryFile(Object value)
        {
            string files = Convert.ToString(value);
            if (files != null)
            {
                string[] file = files.Split(';');
                if (file != null)
                {
                    for (int i = 0; i < file.Length; i++)
                    {
                        if (string.Compare(Path.GetExtension(file[i]), ".xml", StringComparison.CurrentCultureIgnoreCase) == 0)
                            return file[i];
                    }
                }
            }
            return Settings.AppParams.InitRegistryFile;
        }

        /// <summary>
        /// Formats full registry entries for logging as a count in brackets followed by one entry
        /// per element separated by semicolons.
        /// </summary>
        private string ParamsValueToStr(RegistryParam[] paramsValue)
        {
            int count = 0;
            if (paramsValue != null)
                count = paramsValue.Length;
            string info = string.Format("[{0}]", count);
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                    info += ";";
                info += string.Format(" Root={0}, SubKey={1}, ParamName={2}, ParamType={3}, ParamValue={4}", paramsValue[i].Root, paramsValue[i].SubKey, paramsValue[i].ParamName, (Int32)paramsValue[i].ParamType, paramsValue[i].ParamValue);
            }
            return info;
        }

        /// <summary>
        /// Log form of a name list. For example, two names give [2] followed by Root, SubKey and
        /// ParamName for each, separated by a semicolon.
        /// </summary>
        private string ParamsNameToStr(RegistryParamName[] paramsName)
        {
            int count = 0;
            if (paramsName != null)
                count = paramsName.Length;
            string info = string.Format("[{0}] ", count);
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                    info += "; ";
                info += string.Format("Root={0}, SubKey={1}, ParamName={2}", SettingsAttribute.EnumToStr(paramsName[i].Root), paramsName[i].SubKey, paramsName[i].ParamName);
            }
            return info;
        }

        /// <summary>
        /// Log form of a value list, showing the numeric type and the value of each entry.
        /// </summary>
        private string ParamsValueToStr(RegistryParamValue[] paramsValue)
        {
            int count = 0;
            if (paramsValue != null)
                count = paramsValue.Length;
            string info = string.Format("[{0}]", count);
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                    info += ";";
                info += string.Format(" ParamType={0}, ParamValue={1}", (Int32)paramsValue[i].ParamType, paramsValue[i].ParamValue);
            }
            return info;
        }

        /// <summary>
        /// Logs only the XPaths; every value is replaced by asterisks.
        /// </summary>
        private string XPathValuesToStr(XPathValue[] xpathValues)
        {
            int count = 0;
            if (xpathValues != null)
                count = xpathValues.Length;
            string info = string.Format("[{0}]", count);
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                    info += ";";
                info += string.Format(" XPath={0}, Value=***", xpathValues[i].XPath);
            }
            return info;
        }

        /// <summary>
        /// Log form of a string list. For example, a and b give [2] a; b.
        /// </summary>
        private string StringsToStr(string[] strings)
        {
            int count = 0;
            if (strings != null)
                count = strings.Length;
            string info = string.Format("[{0}]", count);
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                    info += ";";
                info += string.Format(" {0}", strings[i]);
            }
            return info;
        }

        /// <summary>
        /// Turns a decode failure or a non-OK server result into an error shown through args,
        /// unless silent. UnknownCommand gets its own message, which tells the user to update the
        /// server.
        /// </summary>
        private bool CheckAnswer(Arguments args, bool decodeResult, ResultCommand resultCommand, string commandInfo)
        {
            if (!decodeResult)
            {
                args.ShowError(args._header, "Ошибка декодирования ответа сервера");
                return false;
            }

            if (resultCommand != ResultCommand.OK)
            {
                if (resultCommand == ResultCommand.UnknownCommand)
                    args.ShowError(args._header, "Неизвестная команда. \r\nНеобходимо обновить сервер RemoteAdmin.");
                else
                    args.ShowError(args._header, string.Format("Ошибка при выполнении команды. {0} \r\n {1}", Common.GetErrorString(resultCommand), commandInfo));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the splash form while the worker runs, then waits for the completion event. Nested
        /// calls made from a worker thread block here in the same way.
        /// </summary>
        private void RunSplash(Arguments arguments)
        {
            RunWorkSplash(arguments);
            arguments.WaitFor();
        }

        /// <summary>
        /// Same as RunSplash but with the program-info form.
        /// </summary>
        private void RunInfo(Arguments arguments)
        {
            RunWorkInfo(arguments);
            arguments.WaitFor();
        }

        /// <summary>
        /// From a thread other than the main form's, it re-runs itself on the UI thread through
        /// Invoke, which blocks the calling thread until the dialog closes. With no main form it
        /// runs on the current thread.
        /// </summary>
        private void RunWorkSplash(Arguments arguments)
        {
            Form mainForm = Common.GetMainForm();
            if (mainForm != null && mainForm.InvokeRequired)
            {
                RunWorkHandler runWorkHandler = new RunWorkHandler(RunWorkSplash);
                mainForm.Invoke(runWorkHandler, new object[] { arguments });
                return;
            }
            // The form is attached before the worker starts, so the first progress call already
            // reaches it.
            FrmProcessSplash frmSplash = new FrmProcessSplash(arguments._header);
            try
            {
                arguments.SetProcessShow(frmSplash);
                arguments.RunAsync();
                // Modal loop on the UI thread while the worker reports through args. The form is
                // always disposed once the dialog returns.
                frmSplash.ShowDialog();
            }
            finally
            {
                frmSplash.Dispose();
            }
        }

        /// <summary>
        /// Same flow as RunWorkSplash with FrmProgramInfo, used by the test, update and settings
        /// operations.
        /// </summary>
        private void RunWorkInfo(Arguments arguments)
        {
            Form mainForm = Common.GetMainForm();
            if (mainForm != null && mainForm.InvokeRequired)
            {
                RunWorkHandler runWorkHandler = new RunWorkHandler(RunWorkInfo);
                mainForm.Invoke(runWorkHandler, new object[] { arguments });
                return;
            }
            FrmProgramInfo frmProgramInfo = new FrmProgramInfo(arguments._header);
            try
            {
                arguments.SetProcessShow(frmProgramInfo);
                arguments.RunAsync();
                frmProgramInfo.ShowDialog();
            }
            finally
            {
                frmProgramInfo.Dispose();
            }
        }

        /// <summary>
        /// Uploads a directory tree depth-first. Subdirectories are uploaded before the files of
        /// the current directory, each into the matching subdirectory of destinDirectory. Each file
        /// gets up to countTry single-attempt uploads. Running out of tries throws, and a cancel
        /// returns false.
        /// </summary>
        private bool UploadFiles(IQuarerioProcessShow processShow, string header, string sourceDirectory, string destinDirectory, uint sizePortion, byte countTry, bool compress, bool silent)
        {
            string[] directorys = GetDirectories(sourceDirectory);
            if (directorys != null)
            {
                for (int i = 0; i < directorys.Length; i++)
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(directorys[i]);
                    if (!UploadFiles(processShow, header, directorys[i], Path.Combine(destinDirectory, directoryInfo.Name), sizePortion, countTry, compress, silent))
                        return false;
                }
            }

            string[] files = GetFiles(sourceDirectory);
            // Sorting puts the launcher files after every other file in the same directory. The
            // order among the other files is not fixed by the comparison.
            Array.Sort<string>(files, CompareUploadFiles);
            processShow.ShowInfo(header, string.Format("Закачивание файлов, {0}", DataUtils.ArrayToStr(files)));

            if (files != null)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    processShow.ShowInfo(header, string.Format("Закачивание файла {0} ...", Path.GetFileName(files[i])));
                    int countTryc = 0;
                    // Each try is a full nested upload with its own worker and connection, which
                    // resumes where the server file's CRC allows.
                    while (!UploadFile(files[i], destinDirectory, sizePortion, true, 1, compress, silent))
                    {
                        if (IsCancel(processShow))
                        {
                            processShow.ShowInfo(header, "Отмена операции", "Отмена операции");
                            return false;
                        }
                        countTryc++;
                        if (countTryc >= countTry)
                            throw new Exception(Common.LastErrorMessage);
                    }
                    processShow.ShowInfo(header, "Закачивание файла - OK", string.Format("Закачивание файла - ОК, Line=({0}), FileName={1}, ProgramDirectory={2}, SizePortion={3}",
                        _lineInfo, files[i], destinDirectory, sizePortion));
                }
            }
            return true;
        }

        /// <summary>
        /// Orders a launcher file after any other file; two launcher files, or two other files,
        /// compare as equal.
        /// </summary>
        private int CompareUploadFiles(string fileName1, string fileName2)
        {
            bool launcherFile1 = false;
            bool launcherFile2 = false;
            for (int i = 0; i < _launcherFiles.Length; i++)
            {
                if (string.Equals(Path.GetFileName(fileName1), _launcherFiles[i], StringComparison.OrdinalIgnoreCase))
                    launcherFile1 = true;
                if (string.Equals(Path.GetFileName(fileName2), _launcherFiles[i], StringComparison.OrdinalIgnoreCase))
                    launcherFile2 = true;
            }
            if (launcherFile1 && !launcherFile2)
                return 1;
            else if (!launcherFile1 && launcherFile2)
                return -1;
            return 0;
        }

        /// <summary>
        /// Logs the header with OK or Fail and shows the same text in an info box when not silent.
        /// </summary>
        private void ShowResult(string header, bool result, bool silent)
        {
            string info = string.Empty;
            if (result)
            {
                info = string.Format("{0} - OK", header);
                Common.Log(info);
                if (!silent)
                    MessageBoxShow(info, "Выполнение", MessageBoxType.Info);
            }
            else
            {
                info = string.Format("{0} - Fail", header);
                Common.Log(info);
                if (!silent)
                    MessageBoxShow(info, "Выполнение", MessageBoxType.Info);
            }
        }

        /// <summary>
        /// Writes one portion at an absolute offset. When the offset lies past the current end, the
        /// gap is filled with zero bytes first. For example, with a 1000-byte file and position
        /// 1500, 500 zero bytes are appended and the data is written at 1500.
        /// </summary>
        private void WriteToFile(string fileName, uint position, byte[] fileData)
        {
            BelrilixFileStream fileStream = new BelrilixFileStream(fileName, FileAccessEx.Write);
            try
            {
                if (position > fileStream.Length)
                {
                    byte[] fileZero = new byte[position - fileStream.Length];
                    for (int i = 0; i < fileZero.Length; i++)
                        fileZero[i] = 0;

                    fileStream.Seek(0, SeekOrigin.End);
                    fileStream.Write(fileZero, 0, fileZero.Length);
                }

                fileStream.Seek(position, SeekOrigin.Begin);
                fileStream.Write(fileData, 0, fileData.Length);
            }
            finally
            {
                fileStream.Dispose();
            }
        }

        /// <summary>
        /// Chooses where a download resumes. It asks the server for the source's size and CRC,
        /// sending the local file length held in crcFile (0 when there is no local file). A local
        /// file whose whole-file CRC matches the server's CRC is kept, and the download resumes at
        /// its length. Otherwise the local file is deleted and the download starts at 0.
        /// </summary>
        private bool GetDownloadFilePosition(ArgumentsDownload args, string fileTarget, string commandInfo, out uint position, out uint sizeSource)
        {
            position = 0;
            sizeSource = 0;
            string commandInfoDetail = string.Format("FileSource={0}, FileTarget={1}", args._fileSource, fileTarget);
            uint crcFile = 0;
            if (FileExists(fileTarget))
                crcFile = GetFileSize(fileTarget);

            args.ShowInfo(args._header, "Получение информации о файле ...");
            Byte[] writeData = args._clientCommand.CommandFileInfo(args._fileSource, crcFile);
            Byte[] readData = null;
            if (!SendCommand(args, writeData, out readData))
                return false;

            ResultCommand resultCommand = ResultCommand.OK;
            string errorMessage = string.Empty;
            uint crc = 0;
            bool decodeResult = args._clientCommand.DecodeFileInfo(readData, out resultCommand, out errorMessage, out sizeSource, out crc);
            if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                return false;

            // Without a local file, the download starts at 0 with the size just read.
            if (!FileExists(fileTarget))
                return true;

            args.ShowInfo(args._header, "Проверка CRC ...");
            uint getCrc = 0;
            // A size of 0 makes FileCrc cover the whole local file.
            if (FileCrc(fileTarget, 0, out getCrc) && getCrc == crc)
            {
                position = GetFileSize(fileTarget);
                Common.Log(string.Format("CRC совпадает, {0}", commandInfoDetail));
            }
            else
            {
                Common.LogWarning(string.Format("CRC не совпадает, {0}", commandInfoDetail));
                args.ShowInfo(args._header, "Удаление файла ...");
                // A mismatched local file is deleted, so the download starts over at position 0.
                FileDelete(fileTarget);
            }
            return true;
        }

        private bool FileExists(string path)
        {
            return File.Exists(path);
        }

        private void FileDelete(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// Length of a local file, truncated to 32 bits.
        /// </summary>
        private uint GetFileSize(string fileName)
        {
            BelrilixFileStream fileStream = new BelrilixFileStream(fileName, FileAccessEx.Read);
            try
            {
                return (uint)fileStream.Length;
            }
            finally
            {
                fileStream.Dispose();
            }
        }

        /// <summary>
        /// Chooses where an upload resumes. If the server reports the target file, the CRC of that
        /// many leading bytes of the local data is compared with the server's CRC. A match resumes
        /// after them, and a mismatch deletes the server file so the upload starts at 0.
        /// </summary>
        private bool GetUploadFilePosition(ArgumentsUpload args, string fileTarget, string commandInfo, out uint position)
        {
            position = 0;
            string commandInfoDetail = string.Format("FileSource={0}, FileStream={1}, FileTarget={2}",
                args._fileSource, args._fileStream != null, fileTarget);

            args.ShowInfo(args._header, "Получение информации о файле ...");
            Byte[] writeData = args._clientCommand.CommandFileInfo(fileTarget, 0);
            Byte[] readData = null;
            if (!SendCommand(args, writeData, out readData))
                return false;

            ResultCommand resultCommand = ResultCommand.OK;
            string errorMessage = string.Empty;
            uint sizeSource = 0;
            uint crcSource = 0;
            bool decodeResult = args._clientCommand.DecodeFileInfo(readData, out resultCommand, out errorMessage, out sizeSource, out crcSource);
            // A non-OK file-info result is taken to mean there is nothing to resume; the upload
            // starts at 0 and no error is shown.
            if (resultCommand != ResultCommand.OK)
                return true;
            if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                return false;

            args.ShowInfo(args._header, "Проверка CRC ...");
            uint crc = 0;
            bool resultCrc = false;
            // When the local data is shorter than the server file, FileCrc returns false, and the
            // server file is treated as a mismatch.
            if (args._fileStream != null)
                resultCrc = FileCrc(args._fileStream, sizeSource, out crc);
            else
                resultCrc = FileCrc(args._fileSource, sizeSource, out crc);
            if (resultCrc && crc == crcSource)
            {
                // The server already holds the matching prefix, so sending continues after it.
                position = sizeSource;
                Common.Log(string.Format("CRC совпадает, {0}", commandInfoDetail));
            }
            else
            {
                Common.LogWarning(string.Format("CRC не совпадает, {0}", commandInfoDetail));
                args.ShowInfo(args._header, "Удаление файла ...");
                // The delete request goes over the same connection, with its answer checked like
                // any other.
                writeData = args._clientCommand.CommandDeleteFile(fileTarget);
                readData = null;
                if (!SendCommand(args, writeData, out readData))
                    return false;

                resultCommand = ResultCommand.OK;
                errorMessage = string.Empty;
                decodeResult = args._clientCommand.DecodeDeleteFile(readData, out resultCommand, out errorMessage);
                if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the local file, computes the CRC with the stream overload and always closes the
        /// file.
        /// </summary>
        private bool FileCrc(string fileName, uint size, out uint crc)
        {
            BelrilixFileStream fileStream = new BelrilixFileStream(fileName, FileAccessEx.Read);
            try
            {
                return FileCrc(fileStream, size, out crc);
            }
            finally
            {
                fileStream.Dispose();
            }
        }

        /// <summary>
        /// Computes the CRC of the first size bytes from the start of the stream; a size of 0 means
        /// the whole stream. It returns false when the stream is shorter than size or a single Read
        /// returns fewer bytes than asked.
        /// </summary>
        private bool FileCrc(Stream fileStream, uint size, out uint crc)
        {
            crc = 0;
            fileStream.Seek(0, SeekOrigin.Begin);

            if (size == 0)
                size = (uint)fileStream.Length;

            if (fileStream.Length < size)
                return false;

            byte[] data = new byte[size];
            int readCount = fileStream.Read(data, 0, (int)size);
            if (readCount != size)
                return false;

            crc = RemoteAdmin.Public.CRC.GenerateChecksum(data);
            return true;
        }

        /// <summary>
        /// Holds the socket lock from the write until the answer arrives, so another thread cannot
        /// interleave its own request and take this answer. It waits AnswerTimeout milliseconds,
        /// and a null or empty answer is shown as no answer from the server.
        /// </summary>
        private bool SendCommand(Arguments args, byte[] cmnd, out byte[] answer)
        {
            lock (_clientSocket)
            {
                SendCommand(cmnd);

                Common.Log(string.Format("OUT: {0}", Common.DataToStr(cmnd)));

                CommandAnswer commandAnswer = CommandAnswer.Unknown;
                answer = ReadCommand(Settings.AppParams.AnswerTimeout, out commandAnswer);
                if (answer == null || answer.Length == 0)
                {
                    args.ShowError(args._header, "Нет ответа от сервера");
                    return false;
                }

                Common.Log(string.Format("IN: {0}", Common.DataToStr(answer)));
            }
            return true;
        }

        /// <summary>
        /// Writes the raw command bytes under the socket lock.
        /// </summary>
        private void SendCommand(byte[] cmnd)
        {
            lock (_clientSocket)
            {
                _clientSocket.Write(cmnd);
            }
        }

        /// <summary>
        /// Polls the socket about every 10 ms until it returns data or timeout milliseconds have
        /// passed, then returns null. With the 1 ms timeout used by the run loops, this amounts to
        /// a single short poll.
        /// </summary>
        private byte[] ReadCommand(int timeout, out CommandAnswer command)
        {
            lock (_clientSocket)
            {
                Byte[] readData = null;
                // The shared stopwatch is safe here only because the whole loop runs under the
                // socket lock.
                _readTimeout.Restart();
                while (true)
                {
                    readData = _clientSocket.Read(1, out command);
                    if (DataUtils.Length(readData) > 0)
                        return readData;
                    if (_readTimeout.ElapsedMilliseconds >= timeout)
                        break;
                    Thread.Sleep(10);
                }
                return null;
            }
        }

        /// <summary>
        /// Reads a local file completely through ReadFile's stream overload and always closes the
        /// file.
        /// </summary>
        private bool ReadFile(Arguments args, string fileName, out byte[] fileData)
        {
            BelrilixFileStream fileStream = new BelrilixFileStream(fileName, FileAccessEx.Read);
            try
            {
                return ReadFile(args, fileName, fileStream, out fileData);
            }
            finally
            {
                fileStream.Dispose();
            }
        }

        /// <summary>
        /// Reads the whole stream from its start into one array. A short read is reported through
        /// args and returns false.
        /// </summary>
        private bool ReadFile(Arguments args, string fileName, Stream fileStream, out byte[] fileData)
        {
            fileStream.Seek(0, SeekOrigin.Begin);
            int readCount = 0;
            fileData = new byte[fileStream.Length];
            readCount = fileStream.Read(fileData, 0, (int)fileStream.Length);
            if (readCount != fileData.Length)
            {
                args.ShowError(args._header, string.Format("Ошибка при чтении файла, File={0}", fileName));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ensures there is a connection before a worker sends requests. It first picks up changed
        /// credentials from the handler, dropping the socket when they differ. An existing
        /// connection is reused. Otherwise it reconnects and, once per set of credentials, compares
        /// the stored password with the one held in the server registry.
        /// </summary>
        private bool ConnectSocket(Arguments args)
        {
            UserType userType = UserType.None;
            string password = string.Empty;
            if (_getPasswordHandler != null)
            {
                _getPasswordHandler(out userType, out password);
                if (userType != _userType || password != _password)
                {
                    _userType = userType;
                    _password = password;
                    _isCheckPassword = false;
                    DisconnectSocket();
                }
            }
            // An open connection is reused as it is, and the password check is skipped.
            if (ConnectedSocket)
                return true;

            // Clears any half-open state before a new connect.
            DisconnectSocket();

            args.ShowInfo(args._header, string.Format("Подключение к серверу {0} ...", _lineInfo));
            // A connect failure throws from here and reaches the worker's exception handler.
            ConnectSocket();

            if (IsCancel(args))
                return false;

            Common.Log(string.Format("Подключение к серверу - OK, Line=({0})", _lineInfo));

            if (_userType != UserType.None && !_isCheckPassword)
            {
                string keyName = string.Empty;
                string keyValue = string.Empty;
                Password.GetPasswordLocation(_userType, out keyName, out keyValue);
                RegistryValueType valueType = RegistryValueType.None;
                Object value = null;
                // A read error or a null value falls back to the default password for that user
                // type. A read error is also shown through args unless silent.
                if (!ReadRegistryKey(args, "Проверка пароля ...", RegistryRoot.HKEY_LOCAL_MACHINE, keyName, keyValue, string.Empty, out valueType, out value) || value == null)
                    password = Password.GetPasswordDefault(_userType);
                else
                    password = Convert.ToString(value);
                // A mismatch fails the connect but leaves the socket open; the worker's
                // CompleteTask closes it.
                if (password != _password)
                {
                    args.ShowError(args._header, "Некорректный пароль");
                    return false;
                }
                // Later reconnects skip the registry check until the credentials change.
                _isCheckPassword = true;
            }
            return true;
        }

        /// <summary>
        /// Opens the socket under its lock.
        /// </summary>
        private void ConnectSocket()
        {
            lock (_clientSocket)
            {
                _clientSocket.Connect();
            }
        }

        /// <summary>
        /// Connection state read under the socket lock.
        /// </summary>
        private bool ConnectedSocket
        {
            get
            {
                lock (_clientSocket)
                {
                    return _clientSocket.Connected;
                }
            }
        }

        /// <summary>
        /// Closes the socket under its lock. The workers call this both after failures and from
        /// CompleteTask, including when the socket is already closed.
        /// </summary>
        private void DisconnectSocket()
        {
            lock (_clientSocket)
            {
                _clientSocket.Disconnect();
            }
        }

        /// <summary>
        /// Reads one registry value over the current connection. It fills valueType and value only
        /// after a decodable, OK answer, and otherwise returns None and null.
        /// </summary>
        private bool ReadRegistryKey(Arguments args, string info, RegistryRoot root, string subKey, string paramName, string commandInfo, out RegistryValueType valueType, out object value)
        {
            valueType = RegistryValueType.None;
            value = null;
            args.ShowInfo(args._header, info);
            Byte[] writeData = args._clientCommand.CommandReadRegistryKey(root, subKey, paramName);
            Byte[] readData = null;
            if (!SendCommand(args, writeData, out readData))
                return false;
            
            if (IsCancel(args))
                return false;

            ResultCommand resultCommand = ResultCommand.OK;
            bool decodeResult = args._clientCommand.DecodeReadRegistryKey(readData, out resultCommand, out valueType, out value);
            if (!CheckAnswer(args, decodeResult, resultCommand, commandInfo))
                return false;
            return true;
        }

        /// <summary>
        /// Besides reporting cancellation, it drops the connection when the form reports cancel, so
        /// callers return at once without closing anything themselves.
        /// </summary>
        private bool IsCancel(IQuarerioProcessShow processShow)
        {
            if (processShow.IsCancel)
            {
                DisconnectSocket();
                Common.Log("Отмена операции");
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for null, for an empty array, or when every entry has type None.
        /// </summary>
        private bool IsEmpty(RegistryParamValue[] paramsValue)
        {
            if (paramsValue == null)
                return true;
            for (int i = 0; i < paramsValue.Length; i++)
            {
                if (paramsValue[i].ParamType != RegistryValueType.None)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Formats seconds for display. For example, 125 becomes 2 min 5 s and 45 becomes 45 s.
        /// </summary>
        private string TimeoutInfo(int timeout)
        {
            int minutes = timeout / 60;
            if (minutes > 0)
                return string.Format("{0} мин {1} с", minutes, timeout % 60);
            else
                return string.Format("{0} с", timeout);
        }

        #endregion
    }

    #endregion
}
