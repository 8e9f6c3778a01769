/*
 * Callers queue timestamped text on a static list, and a worker thread started in the constructor
 * writes it oldest first to a log file opened for appending, flushing after each line. Each write
 * adds to a running size. Once that size passes 10,000,000, the writer is closed and the file is
 * moved to a name with a time stamp. Matching files last written more than 360 days ago are then
 * deleted. Shutdown sets a flag, waits for the worker to drain the queue and exit, then closes the
 * writer.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace Pos_dk.Services.CashGuard
{
	internal class LogWriter
	{
		private static string _logfileName = "WindowsCAPI_CS.log";
		private static bool _shutdown;
		/// <summary>
		/// All instances share this list, and the worker always removes entries from the front.
		/// </summary>
		public static ArrayList Messages = new ArrayList();
		private readonly Thread _workerThread;
		private static StreamWriter _streamWriter;
		/// <summary>
		/// Starts at the file's length in bytes when the writer opens, then grows by each message's
		/// character count, with line breaks not counted.
		/// </summary>
		private static long _logfileSize;
		private bool _verboseLogging;

		public LogWriter()
        {
			_workerThread = new Thread(TreadStarter);
			_workerThread.Start();
		}

		/// <summary>
		/// Polls every 100 ms and returns as soon as the last message is removed, which can be
		/// before that line is written.
		/// </summary>
		public void Flush()
		{
			while (Messages.Count > 0)
			{
				Thread.Sleep(100);
			}
		}

		public void SetLogfile(string logfile)
		{
			_logfileName = logfile;
		}

		public void SetVerboseLogging(bool on)
        {
			_verboseLogging = on;
		}

		public void Shutdown()
		{
			_shutdown = true;
			_workerThread.Join();

			if (_streamWriter != null)
			{
				_streamWriter.Close();
			}
		}

		/// <summary>
		/// Uses only the caller's flag and ignores the instance's verbose setting.
		/// </summary>
		public void AddMessage(string message, bool verboseLogging)
		{
			if (verboseLogging)
			{
				AddLogMessage(message);
			}
		}

		/// <summary>
		/// The message is dropped unless SetVerboseLogging turned verbose mode on.
		/// </summary>
		public void AddMessage(string message)
		{
			if (_verboseLogging)
			{
				AddLogMessage(message);
			}
		}

		private static void AddLogMessage(string message)
		{
			var txt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + message;
			Messages.Add(txt);
		}

		private static void TreadStarter()
		{
			while (true)
			{
				// Loops without sleeping while messages remain, so shutdown exits only after the
				// backlog is written.
				if (Messages.Count > 0)
				{
					WriteMessage();					
					continue;
				}

				if (_shutdown && Messages.Count == 0)
				{
					break;
				}

				Thread.Sleep(500);
			}
		}

		private static void WriteMessage()
		{
			// Removed before writing, so a message whose write throws is lost.
			var str = (string)Messages[0];
			Messages.RemoveAt(0);

			if (string.IsNullOrEmpty(str))
			{
				return;
			}

			try
			{
				// With 9,999,990 counted, a 30-character line still goes to the current file, and
				// the next message triggers the rename.
				if (_logfileSize > 10000000)
				{
					RenameLogfile();
				}

				if (_streamWriter == null)
				{
					try
					{
						_logfileSize = 0;
						var fi = new FileInfo(_logfileName);
						if (fi.Exists){_logfileSize = fi.Length;}
					}
					catch (Exception)
					{
					}

					_streamWriter = new StreamWriter(_logfileName, true);
				}

				_logfileSize += str.Length;
				_streamWriter.WriteLine(str);
				_streamWriter.Flush();
			}
			catch (Exception)
			{
			}
		}

		private static void RenameLogfile()
		{
			_logfileSize = 0;
			if (_streamWriter == null)
			{
				return;
			}

			try
			{
				_streamWriter.Close();
				_streamWriter.Dispose();
				_streamWriter = null;

				var fi = new FileInfo(_logfileName);
				var filename = fi.Name;
				// For app.log the stem is app, and the file becomes app, a space, the time stamp,
				// then .log.
				filename = filename.Replace(fi.Extension, "");
				var foldername = fi.FullName;
				foldername = foldername.Replace(fi.Extension, "");
				foldername += DateTime.Now.ToString(" yyyy-MM-dd HH.mm.ss");
				foldername += fi.Extension;
				fi.MoveTo(foldername);

				var folder = new DirectoryInfo(fi.DirectoryName);
				var folderFiles = folder.GetFiles();
				foreach(var folderFile in folderFiles)
                {
					// Every file whose name contains the stem, ignoring case, is checked for age,
					// including the one just moved.
					if(folderFile.Name.ToLower().IndexOf(filename.ToLower()) != -1)
                    {  //Remove log file after one year
						if((DateTime.Now - folderFile.LastWriteTime).Days > 360)
                        {
							folderFile.Delete();
						}
                    }
                }
			}
			catch (Exception)
			{
			}
		}
	}
}
