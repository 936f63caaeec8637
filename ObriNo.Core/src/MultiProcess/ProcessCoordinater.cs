/*
 * Keeps a child process running beside a named pipe it serves, and logs the lines the child writes
 * to that pipe. Start launches one long-lived loop. Each pass creates a fresh single-instance pipe
 * server, then reuses the previous pass's child if its id still names a live process, or launches
 * a new one. It waits up to 10 seconds for a connection, then reads lines until a read stalls for
 * 15 seconds, yields an empty line or throws. The pipe and process handle are then disposed and
 * the loop starts over until Dispose cancels the token.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObriNo.Core.Infrastructure.Logging;

namespace ObriNo.Core.MultiProcess
{
	public class ProcessCoordinater
	{
		public const int BufferSize = 1024;

		private CancellationTokenSource _cancellationTokenSource;
		private readonly ILogger _logger;

		public ProcessCoordinater(ILogger logger)
		{
			_logger = logger;
		}

		public void Start(string clientPath, string clientId, string workingDirectory, params string[] args)
		{
			_logger.InfoFormat("Starting process coordinater for {0}, pipe {1}", clientPath, clientId);

			// Outlives each pass, so a child still running after a disconnect or timeout is given
			// the new pipe instead of being relaunched.
			int? childProcessId = null;
			_cancellationTokenSource = new CancellationTokenSource();
			Task.Factory.StartNew(async () =>
			{
				while (!_cancellationTokenSource.IsCancellationRequested)
				{
					_logger.DebugFormat("Creating pipe {0}", clientId);

					// Only one server instance may use the name, which is why each pass disposes
					// its pipe before the next one is made.
					var pipe = new NamedPipeServerStream(clientId,
						PipeDirection.InOut,
						1,
						PipeTransmissionMode.Byte,
						PipeOptions.Asynchronous,
						BufferSize,
						BufferSize);

					_logger.DebugFormat("Waiting for connection", clientId);
					var connectTask = Task.Factory.FromAsync(pipe.BeginWaitForConnection, pipe.EndWaitForConnection, null);

					Process childProcess = null;

					if (childProcessId.HasValue)
					{
						try
						{
							// GetProcessById throws if no process has that id; the catch treats
							// that like an exited child.
							childProcess = Process.GetProcessById(childProcessId.Value);
							if (childProcess.HasExited)
							{
								childProcess = null;
							}
							else
							{
								_logger.InfoFormat("Using existing process process {0}", childProcess.Id);
							}
						}
						catch (Exception)
						{
							childProcess = null;
						}
					}

					if (childProcess == null)
					{
						try
						{
							_logger.InfoFormat("Starting process {0}", clientPath);
							childProcess = StartProcess(clientPath, clientId, workingDirectory, args);
						}
						catch (Exception ex)
						{
							_logger.ErrorFormat(ex, "Failed to start process {0}", clientPath);
							// A launch failure leaves the loop and ends the task.
							break;
						}
					}

					childProcessId = childProcess.Id;

					// wait for connection
					bool connected = false;
					try
					{
						// On timeout the child is left running; the next pass finds it by id and
						// offers it a new pipe.
						await Task.WhenAny(connectTask, Task.Delay(TimeSpan.FromMilliseconds(10000)));
						if (connectTask.IsCompleted)
						{
							connected = true;
						}
						else
						{
							_logger.Error("Timed out connecting pipe "+clientId+" ["+clientPath+"]", connectTask.Exception);
						}
					}
					catch (ObjectDisposedException ex)
					{
						_logger.ErrorFormat(ex, "Error listening on pipe {0}", clientId);
					}
					catch (IOException ex)
					{
						_logger.ErrorFormat(ex, "Error listening on pipe {0}", clientId);
					}
					catch (Exception ex)
					{
						_logger.ErrorFormat(ex, "Error listening on pipe {0}", clientId);
					}

					// read stream
					bool keepReading = true;
					if (connected)
					{
						using (StreamReader reader = new StreamReader(pipe))
						{
							while (keepReading)
							{
								// Checked only between reads, so it can lag by up to one 15-second
								// read timeout.
								if (_cancellationTokenSource.IsCancellationRequested)
								{
									_logger.InfoFormat("Task cancelled - ending process {0}", childProcess.Id);
									childProcess.Kill();
									return;
								}

								try
								{
									var readTask = reader.ReadLineAsync();
							

									await Task.WhenAny(readTask, Task.Delay(TimeSpan.FromSeconds(15)));

									if (!readTask.IsCompleted)
									{
										keepReading = false;
										_logger.InfoFormat("Timeout waiting for message from client {0}, ending connection", childProcess.Id);
										continue;
									}

									string line = readTask.Result;
									// ReadLineAsync yields null at end of stream, so a closed
									// client and an empty line both end the connection.
									if (string.IsNullOrEmpty(line))
									{
										keepReading = false;
										_logger.InfoFormat("No message received from client {0}, ending connection", childProcess.Id);
										continue;
									}

									_logger.DebugFormat("{0}: Received: {1}. (Thread {2})", clientId, line,
										Thread.CurrentThread.ManagedThreadId);
								}
								catch (Exception e)
								{
									_logger.Warn("AsyncReceive ERROR: {0}", e);
									keepReading = false;
								}

								if (keepReading)
								{
									// Pauses 30 ms after each received line before the next read.
									Thread.Sleep(30);
								}
							}
							_logger.InfoFormat("Client disconnected");
						}
					}

					// Disposing the Process object releases only the handle; the child keeps
					// running unless it was killed above.
					pipe.Dispose();
					childProcess.Dispose();
					childProcess = null;
				}
			}, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		/// <summary>
		/// Puts the pipe name and this process's id ahead of the caller's args. A null
		/// workingDirectory falls back to the folder holding clientPath, and both paths are made
		/// absolute against the current directory.
		/// </summary>
		private Process StartProcess(string clientPath, string pipeId, string workingDirectory, string[] args)
		{
			var processArgs = new[] {"--clientId=" + pipeId, "--parentProcessId=" + Process.GetCurrentProcess().Id}.Concat(args)
				.Select(x => x.Contains(" ") ? '"' + x + '"' : x);		// IBT path may contain spaces so make sure it is wrapped in quotes
			var argLine = string.Join(" ", processArgs);

			var fullPath = new FileInfo(clientPath).FullName;
			var fullWorkingDirectory = new DirectoryInfo(workingDirectory ?? Path.GetDirectoryName(clientPath)).FullName;

			var childProcessInfo = new ProcessStartInfo
			{
				FileName = fullPath,
				WorkingDirectory = fullWorkingDirectory,
				Arguments = argLine,
				UseShellExecute = true,
				CreateNoWindow = true,
				LoadUserProfile = true,
				ErrorDialog = false,
				WindowStyle = ProcessWindowStyle.Hidden
			};
			var childProcess = new Process
			{
				StartInfo = childProcessInfo
			};
			childProcess.Start();
			return childProcess;
		}

		/// <summary>
		/// Cancels the token, which the read loop checks on each pass; the child is killed only when
		/// a connection is open.
		/// </summary>
		public void Dispose()
		{
			// Throws NullReferenceException if Start was never called, since the source is created
			// there.
			_cancellationTokenSource.Cancel();
		}
	}
}
