/*
 * Runs as a Windows service that watches a configured folder tree for image files and passes each
 * created file's path to a native Write call with the Disk destination and each deleted file's
 * path to a native Delete call. Watcher handlers run on watcher threads and append matching events
 * to a shared list under a ReaderWriterLock. A background worker started by OnStart drains that
 * list in arrival order, pausing one second between passes. Before each event, IsValidLicense runs
 * a native licence check from the keys, counters and path held in fields, stores the returned
 * values back and may rewrite the config file with them. OnStop disposes the watcher, sets a flag
 * the worker polls, and waits for the worker to report that it has finished.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.IO;
using System.Text;
using System.Threading;

namespace SquashCompressionStorageEditionInputService
{
	/// <summary>
	/// Service class whose fields hold the configuration read in OnStart and are shared by the
	/// watcher handlers, the worker thread and the licence check.
	/// </summary>
	public class Main : ServiceBase
	{
		#region Fields

		/// <summary>
		/// Pending watcher events. Handlers append at the end and DoWork takes from index 0, so
		/// events are handled in arrival order; all access goes through _ReaderWriterLock.
		/// </summary>
		private List<FileSystemEventArgs> _FileSystemEventArgs;

		private FileSystemWatcher _FileSystemWatcher;

		/// <summary>
		/// Read from config in OnStart, then replaced after every licence check by the key the
		/// native licence object returns.
		/// </summary>
		private string _InstanceKey;

		/// <summary>
		/// Set by OnStop and polled by the DoWork loop at the start of each pass.
		/// </summary>
		private bool _IsStopping;

		/// <summary>
		/// Set by DoWork after its loop exits; OnStop waits for it.
		/// </summary>
		private bool _IsWorkCompleted;

		/// <summary>
		/// Round-trips through the native licence object: passed to Create and read back after each
		/// check, like the check time below.
		/// </summary>
		private uint _LicenseCheckFailures;

		private ulong _LicenseCheckTime;

		/// <summary>
		/// Root folder being watched; also passed to both native Create calls.
		/// </summary>
		private string _Path;

		private string _ProductKey;

		/// <summary>
		/// Passed unchanged to the native operations Create; OnStart sets it and nothing else
		/// changes it.
		/// </summary>
		private int _Quality;

		private ReaderWriterLock _ReaderWriterLock;

		private Thread _Thread;

		#endregion

		#region Nested Types

		/// <summary>
		/// P/Invoke bindings in which each function has a 32-bit and a 64-bit variant bound to
		/// different exported entry points; callers pick one by IntPtr.Size. Create returns a
		/// handle that the getters take and that Destroy releases.
		/// </summary>
		private class LicenseWrapper
		{
			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?CheckLicense@CLicense@@SAIPAX@Z")]
			public static extern uint CheckLicense32(IntPtr pInstance);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?CheckLicense@CLicense@@SAIPEAX@Z")]
			public static extern uint CheckLicense64(IntPtr pInstance);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?Create@CLicense@@SAPAXPAEI0I_KI0I@Z")]
			public static extern IntPtr Create32(byte[] pProductKey, uint productKeyLength, byte[] pInstanceKey, uint instanceKeyLength, ulong licenseCheckTime, uint licenseCheckFailures, byte[] pPath, uint pathLength);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?Create@CLicense@@SAPEAXPEAEI0I_KI0I@Z")]
			public static extern IntPtr Create64(byte[] pProductKey, uint productKeyLength, byte[] pInstanceKey, uint instanceKeyLength, ulong licenseCheckTime, uint licenseCheckFailures, byte[] pPath, uint pathLength);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?Destroy@CLicense@@SAXPAX@Z")]
			public static extern void Destroy32(IntPtr pInstance);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?Destroy@CLicense@@SAXPEAX@Z")]
			public static extern void Destroy64(IntPtr pInstance);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?GetInstanceKey@CLicense@@SAXPAXPAE@Z")]
			public static extern void GetInstanceKey32(IntPtr pInstance, IntPtr pInstanceKey);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?GetInstanceKey@CLicense@@SAXPEAXPEAE@Z")]
			public static extern void GetInstanceKey64(IntPtr pInstance, IntPtr pInstanceKey);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?GetInstanceKeyLength@CLicense@@SA_KPAX@Z")]
			public static extern ulong GetInstanceKeyLength32(IntPtr pInstance);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?GetInstanceKeyLength@CLicense@@SA_KPEAX@Z")]
			public static extern ulong GetInstanceKeyLength64(IntPtr pInstance);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?GetLicenseCheckFailures@CLicense@@SAIPAX@Z")]
			public static extern uint GetLicenseCheckFailures32(IntPtr pInstance);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?GetLicenseCheckFailures@CLicense@@SAIPEAX@Z")]
			public static extern uint GetLicenseCheckFailures64(IntPtr pInstance);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?GetLicenseCheckTime@CLicense@@SA_KPAX@Z")]
			public static extern ulong GetLicenseCheckTime32(IntPtr pInstance);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?GetLicenseCheckTime@CLicense@@SA_KPEAX@Z")]
			public static extern ulong GetLicenseCheckTime64(IntPtr pInstance);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?GetWriteConfig@CLicense@@SAIPAX@Z")]
			public static extern uint GetWriteConfig32(IntPtr pInstance);

			[DllImport("SquashCompressionUtilities.dll", EntryPoint="?GetWriteConfig@CLicense@@SAIPEAX@Z")]
			public static extern uint GetWriteConfig64(IntPtr pInstance);
		}

		/// <summary>
		/// Same pattern for the storage library. String arguments are byte arrays built by
		/// GetBytesForString, so they arrive as null-terminated UTF-16.
		/// </summary>
		private class OperationsWrapper
		{
			/// <summary>
			/// Byte-sized so it matches the native parameter; only Disk is used in this class.
			/// </summary>
			public enum enmWriteDestination : byte
			{
				Disk = 0x01,
				Stream = 0x02
			}

			[DllImport("SquashCompressionStorageEdition.dll", EntryPoint="?Create@COperations@@SAPAXPA_WJ@Z")]
			public static extern IntPtr Create32(byte[] pDirectory, int quality);

			[DllImport("SquashCompressionStorageEdition.dll", EntryPoint="?Create@COperations@@SAPEAXPEA_WJ@Z")]
			public static extern IntPtr Create64(byte[] pDirectory, int quality);

			[DllImport("SquashCompressionStorageEdition.dll", EntryPoint="?Delete@COperations@@SAXPAXPA_W@Z")]
			public static extern void Delete32(IntPtr pInstance, byte[] pFileName);

			[DllImport("SquashCompressionStorageEdition.dll", EntryPoint="?Delete@COperations@@SAXPEAXPEA_W@Z")]
			public static extern void Delete64(IntPtr pInstance, byte[] pFileName);

			[DllImport("SquashCompressionStorageEdition.dll", EntryPoint="?Destroy@COperations@@SAXPAX@Z")]
			public static extern void Destroy32(IntPtr pInstance);

			[DllImport("SquashCompressionStorageEdition.dll", EntryPoint="?Destroy@COperations@@SAXPEAX@Z")]
			public static extern void Destroy64(IntPtr pInstance);

			[DllImport("SquashCompressionStorageEdition.dll", EntryPoint="?Write@COperations@@SAXPAXPA_WW4enmWriteDestination@1@@Z")]
			public static extern void Write32(IntPtr pInstance, byte[] pFileName, enmWriteDestination writeDestination);

			[DllImport("SquashCompressionStorageEdition.dll", EntryPoint="?Write@COperations@@SAXPEAXPEA_WW4enmWriteDestination@1@@Z")]
			public static extern void Write64(IntPtr pInstance, byte[] pFileName, enmWriteDestination writeDestination);
		}
		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Only sets the service name; all real setup waits for OnStart.
		/// </summary>
		public Main()
		{
			this.InitializeComponent();
		}

		#endregion

		#region Delegates and Events

		/// <summary>
		/// All four handlers apply the same filter: skip anything under the "sc" folder directly
		/// below Path and keep only image extensions. With Path C:\data, C:\data\sc\a.png is
		/// skipped and C:\data\x\a.png is queued.
		/// </summary>
		private void FileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			// The appended separator keeps a sibling such as C:\data\scans from matching the
			// C:\data\sc prefix.
			if (e.FullPath.StartsWith(System.IO.Path.Combine(_Path, "sc") + System.IO.Path.DirectorySeparatorChar) == false && CheckExtension(e.Name) == true)
			{
				// Writer lock because the worker thread reads and removes from the same list;
				// Infinite means the handler waits as long as needed.
				ReaderWriterLock.AcquireWriterLock(Timeout.Infinite);
				FileSystemEventArgs.Add(e);
				ReaderWriterLock.ReleaseWriterLock();
			}
		}

		private void FileSystemWatcher_Created(object sender, FileSystemEventArgs e)
		{
			if (e.FullPath.StartsWith(System.IO.Path.Combine(_Path, "sc") + System.IO.Path.DirectorySeparatorChar) == false && CheckExtension(e.Name) == true)
			{
				ReaderWriterLock.AcquireWriterLock(Timeout.Infinite);
				FileSystemEventArgs.Add(e);
				ReaderWriterLock.ReleaseWriterLock();
			}
		}

		private void FileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
		{
			if (e.FullPath.StartsWith(System.IO.Path.Combine(_Path, "sc") + System.IO.Path.DirectorySeparatorChar) == false && CheckExtension(e.Name) == true)
			{
				ReaderWriterLock.AcquireWriterLock(Timeout.Infinite);
				FileSystemEventArgs.Add(e);
				ReaderWriterLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// For a rename, e.Name is the new name, so the extension test uses the new extension.
		/// </summary>
		private void FileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
		{
			if (e.FullPath.StartsWith(System.IO.Path.Combine(_Path, "sc") + System.IO.Path.DirectorySeparatorChar) == false && CheckExtension(e.Name) == true)
			{
				ReaderWriterLock.AcquireWriterLock(Timeout.Infinite);
				FileSystemEventArgs.Add(e);
				ReaderWriterLock.ReleaseWriterLock();
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Lowercases the whole path before taking the extension, so ".JPG" matches ".jpg". A name
		/// with no extension yields an empty string and returns false.
		/// </summary>
		private bool CheckExtension(string path)
		{
			string extension = System.IO.Path.GetExtension(path.ToLower());

			return
				string.Compare(extension, ".bmp") == 0 ||
				string.Compare(extension, ".dcm") == 0 ||
				string.Compare(extension, ".gif") == 0 ||
				string.Compare(extension, ".jpe") == 0 ||
				string.Compare(extension, ".jpeg") == 0 ||
				string.Compare(extension, ".jpg") == 0 ||
				string.Compare(extension, ".png") == 0 ||
				string.Compare(extension, ".tif") == 0 ||
				string.Compare(extension, ".tiff") == 0;
		}

		/// <summary>
		/// Worker loop. Each pass snapshots the count and handles that many events from the head,
		/// so events added during a pass wait for the next one. An exception abandons the rest of
		/// the pass and is swallowed, and the loop goes on after the sleep.
		/// </summary>
		private void DoWork()
		{
			while (IsStopping == false)
			{
				try
				{
					ReaderWriterLock.AcquireReaderLock(Timeout.Infinite);
					// Handlers may append while this thread works, so only the count taken here is
					// processed this pass.
					int count = FileSystemEventArgs.Count;
					ReaderWriterLock.ReleaseReaderLock();

					for (int i = 0; i < count; ++i)
					{
						ReaderWriterLock.AcquireReaderLock(Timeout.Infinite);
						FileSystemEventArgs fileSystemEventArgs = FileSystemEventArgs[0];
						ReaderWriterLock.ReleaseReaderLock();

						// The event is removed before it is handled, whether or not the licence is
						// valid and whether or not a native call throws. Events seen while the
						// licence is invalid are dropped.
						ReaderWriterLock.AcquireWriterLock(Timeout.Infinite);
						FileSystemEventArgs.RemoveAt(0);
						ReaderWriterLock.ReleaseWriterLock();

						// The licence is checked once per event, not once per pass; each check
						// creates and destroys a native licence object and may rewrite the config
						// file.
						if (IsValidLicense() == true)
						{
							// A fresh native operations instance is created for every event and
							// destroyed after its single operation.
							IntPtr pInstance = IntPtr.Zero;
							if (IntPtr.Size == 4)
							{
								pInstance = OperationsWrapper.Create32(GetBytesForString(Path), Quality);
							}
							else if (IntPtr.Size == 8)
							{
								pInstance = OperationsWrapper.Create64(GetBytesForString(Path), Quality);
							}

							// Only Created and Deleted map to a native call. Changed and Renamed
							// events match no case, so for them the instance is only created and
							// destroyed.
							switch (fileSystemEventArgs.ChangeType)
							{
								case WatcherChangeTypes.Created:
									if (IntPtr.Size == 4)
									{
										OperationsWrapper.Write32(pInstance, GetBytesForString(fileSystemEventArgs.FullPath), OperationsWrapper.enmWriteDestination.Disk);
									}
									else if (IntPtr.Size == 8)
									{
										OperationsWrapper.Write64(pInstance, GetBytesForString(fileSystemEventArgs.FullPath), OperationsWrapper.enmWriteDestination.Disk);
									}
									break;
								case WatcherChangeTypes.Deleted:
									if (IntPtr.Size == 4)
									{
										OperationsWrapper.Delete32(pInstance, GetBytesForString(fileSystemEventArgs.FullPath));
									}
									else if (IntPtr.Size == 8)
									{
										OperationsWrapper.Delete64(pInstance, GetBytesForString(fileSystemEventArgs.FullPath));
									}
									break;
							}

							if (IntPtr.Size == 4)
							{
								OperationsWrapper.Destroy32(pInstance);
							}
							else if (IntPtr.Size == 8)
							{
								OperationsWrapper.Destroy64(pInstance);
							}
						}
					}
				}
				catch
				{
				}
				finally
				{
					// Runs after every pass, including one that threw, giving one second between
					// passes and setting how often IsStopping is seen.
					Thread.Sleep(1000);
				}
			}

			// Releases the wait loop in OnStop.
			IsWorkCompleted = true;
		}

		/// <summary>
		/// Encodes as little-endian UTF-16 and appends one zero wide character as terminator.
		/// Example: "C:" gives 43 00 3A 00 00 00, six bytes.
		/// </summary>
		private byte[] GetBytesForString(string value)
		{
			byte[] bytes = Encoding.Unicode.GetBytes(value);
			Array.Resize<byte>(ref bytes, bytes.Length + 2);
			bytes[bytes.Length - 2] = 0x00;
			bytes[bytes.Length - 1] = 0x00;

			return bytes;
		}

		/// <summary>
		/// Returns true only when CheckLicense returns 1. Any exception is swallowed and the method
		/// returns what isValidLicense held at that point, so a failure after CheckLicense, such as
		/// while writing the config file, still returns its result.
		/// </summary>
		private bool IsValidLicense()
		{
			bool isValidLicense = false;

			try
			{
				bool writeConfig = false;

				IntPtr pInstance = IntPtr.Zero;
				// The licence library gets ASCII bytes with explicit lengths and no terminator,
				// unlike the UTF-16 strings sent to the operations library; non-ASCII characters
				// become '?'.
				byte[] productKeyBytes = Encoding.ASCII.GetBytes(ProductKey);
				byte[] instanceKeyBytes = Encoding.ASCII.GetBytes(InstanceKey);
				byte[] pathBytes = Encoding.ASCII.GetBytes(Path);
				if (IntPtr.Size == 4)
				{
					pInstance = LicenseWrapper.Create32(productKeyBytes, (uint)productKeyBytes.Length, instanceKeyBytes, (uint)instanceKeyBytes.Length, LicenseCheckTime, LicenseCheckFailures, pathBytes, (uint)pathBytes.Length);
					// The getters are called after CheckLicense and before Destroy, and their
					// values replace the fields passed to Create on the next check.
					isValidLicense = LicenseWrapper.CheckLicense32(pInstance) == 1;

					ulong length = LicenseWrapper.GetInstanceKeyLength32(pInstance);
					// Unmanaged buffer sized from the native length, filled by GetInstanceKey and
					// freed once the key has been copied out.
					IntPtr pBuffer = Marshal.AllocHGlobal((int)length);
					LicenseWrapper.GetInstanceKey32(pInstance, pBuffer);
					InstanceKey = "";
					for (uint i = 0; i < length; ++i)
					{
						// Each byte becomes one char in the range 0 to 255, with no decoding.
						InstanceKey += (char)Marshal.ReadByte(pBuffer, (int)i);
					}
					Marshal.FreeHGlobal(pBuffer);

					LicenseCheckTime = LicenseWrapper.GetLicenseCheckTime32(pInstance);
					LicenseCheckFailures = LicenseWrapper.GetLicenseCheckFailures32(pInstance);
					writeConfig = LicenseWrapper.GetWriteConfig32(pInstance) == 1;

					LicenseWrapper.Destroy32(pInstance);
				}
				else if (IntPtr.Size == 8)
				{
					// Same sequence as the 32-bit branch, using the 64-bit entry points.
					pInstance = LicenseWrapper.Create64(productKeyBytes, (uint)productKeyBytes.Length, instanceKeyBytes, (uint)instanceKeyBytes.Length, LicenseCheckTime, LicenseCheckFailures, pathBytes, (uint)pathBytes.Length);
					isValidLicense = LicenseWrapper.CheckLicense64(pInstance) == 1;

					ulong length = LicenseWrapper.GetInstanceKeyLength64(pInstance);
					IntPtr pBuffer = Marshal.AllocHGlobal((int)length);
					LicenseWrapper.GetInstanceKey64(pInstance, pBuffer);
					InstanceKey = "";
					for (uint i = 0; i < length; ++i)
					{
						InstanceKey += (char)Marshal.ReadByte(pBuffer, (int)i);
					}
					Marshal.FreeHGlobal(pBuffer);

					LicenseCheckTime = LicenseWrapper.GetLicenseCheckTime64(pInstance);
					LicenseCheckFailures = LicenseWrapper.GetLicenseCheckFailures64(pInstance);
					writeConfig = LicenseWrapper.GetWriteConfig64(pInstance) == 1;

					LicenseWrapper.Destroy64(pInstance);
				}

				// When the licence object asks for it, rewrites scseis.exe.config in the
				// application base directory with the five appSettings keys OnStart reads, so the
				// updated instance key, check time and failure count are loaded on the next start.
				if (writeConfig == true)
				{
					string config = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scseis.exe.config");
					FileStream fileStream = null;

					try
					{
						// Opened for writing with no sharing. If that fails, the loop below
						// retries every 100 ms until an open succeeds, holding the worker thread
						// meanwhile.
						fileStream = new FileStream(config, FileMode.Open, FileAccess.Write, FileShare.None);
					}

					catch
					{
						while (fileStream == null)
						{
							Thread.Sleep(100);

							try
							{
								fileStream = new FileStream(config, FileMode.Open, FileAccess.Write, FileShare.None);
							}

							catch
							{
							}
						}
					}

					// FileMode.Open keeps the old content, so without truncation a shorter new
					// text would leave trailing bytes of the old file.
					fileStream.SetLength(0);

					StreamWriter streamWriter = new StreamWriter(fileStream);
					streamWriter.Write("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n");
					streamWriter.Write("<configuration>\r\n");
					streamWriter.Write("  <appSettings>\r\n");
					streamWriter.Write("    <add key=\"ProductKey\" value=\"" + ProductKey + "\"/>\r\n");
					streamWriter.Write("    <add key=\"InstanceKey\" value=\"" + InstanceKey + "\"/>\r\n");
					streamWriter.Write("    <add key=\"LCT\" value=\"" + LicenseCheckTime.ToString() + "\"/>\r\n");
					streamWriter.Write("    <add key=\"LCF\" value=\"" + LicenseCheckFailures.ToString() + "\"/>\r\n");
					streamWriter.Write("    <add key=\"Path\" value=\"" + Path + "\"/>\r\n");
					streamWriter.Write("  </appSettings>\r\n");
					streamWriter.Write("</configuration>\r\n");

					// Flushed before closing so the buffered text reaches the file; closing the
					// writer also closes the stream beneath it.
					streamWriter.Flush();
					streamWriter.Close();
					fileStream.Close();
				}
			}

			catch
			{
			}

			return isValidLicense;
		}

		/// <summary>
		/// Loads settings, creates the shared list and lock, starts the watcher, then starts the
		/// worker. A missing or non-numeric LCT or LCF makes Parse throw, and the field keeps its
		/// default of 0.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			this.ProductKey = ConfigurationManager.AppSettings["ProductKey"];
			this.InstanceKey = ConfigurationManager.AppSettings["InstanceKey"];
			try
			{
				this.LicenseCheckTime = UInt64.Parse(ConfigurationManager.AppSettings["LCT"]);
			}

			catch
			{
			}

			try
			{
				this.LicenseCheckFailures = UInt32.Parse(ConfigurationManager.AppSettings["LCF"]);
			}

			catch
			{
			}

			this.Path = ConfigurationManager.AppSettings["Path"];
			this.Quality = -1;

			// Created before EnableRaisingEvents is set, because the handlers use both the list
			// and the lock as soon as events arrive.
			this.FileSystemEventArgs = new List<FileSystemEventArgs>();
			this.ReaderWriterLock = new ReaderWriterLock();

			this.FileSystemWatcher = new FileSystemWatcher();
			// Read again from config, not from the Path field, though the key is the same. If the
			// directory does not exist, the setter throws and OnStart fails before the worker
			// starts.
			this.FileSystemWatcher.Path = ConfigurationManager.AppSettings["Path"];
			// Events come from the whole tree, which is why the handlers exclude the "sc"
			// subfolder.
			this.FileSystemWatcher.IncludeSubdirectories = true;
			// FileName and DirectoryName produce create, delete and rename events, and LastWrite
			// produces Changed events; directory events get past the handlers only if the name
			// ends in an image extension.
			FileSystemWatcher.NotifyFilter = 
				NotifyFilters.FileName |
				NotifyFilters.DirectoryName |
				NotifyFilters.LastWrite;
			this.FileSystemWatcher.Created +=
				new FileSystemEventHandler(this.FileSystemWatcher_Created);
			this.FileSystemWatcher.Changed +=
				new FileSystemEventHandler(this.FileSystemWatcher_Changed);
			this.FileSystemWatcher.Deleted +=
				new FileSystemEventHandler(this.FileSystemWatcher_Deleted);
			this.FileSystemWatcher.Renamed +=
				new RenamedEventHandler(this.FileSystemWatcher_Renamed);
			this.FileSystemWatcher.EnableRaisingEvents = true;

			ThreadStart threadStart = new ThreadStart(this.DoWork);
			this.Thread = new Thread(threadStart);
			// A background thread does not keep the process alive when the service exits.
			this.Thread.IsBackground = true;
			this.Thread.Start();
		}

		/// <summary>
		/// The watcher is disposed first so no new events are queued, then the flag is set. The
		/// worker finishes its current pass and one-second sleep before it sees the flag, so this
		/// wait can last that long plus up to one second more of polling.
		/// </summary>
		protected override void OnStop()
		{
			this.FileSystemWatcher.Dispose();
			this.IsStopping = true;

			while (this.IsWorkCompleted == false)
			{
				Thread.Sleep(1000);
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// These private properties wrap the fields with no extra logic; the rest of the class uses
		/// them rather than the fields.
		/// </summary>
		private List<FileSystemEventArgs> FileSystemEventArgs
		{
			get
			{
				return _FileSystemEventArgs;
			}
			set
			{
				_FileSystemEventArgs = value;
			}
		}

		private FileSystemWatcher FileSystemWatcher
		{
			get
			{
				return _FileSystemWatcher;
			}
			set
			{
				_FileSystemWatcher = value;
			}
		}

		private string InstanceKey
		{
			get
			{
				return _InstanceKey;
			}
			set
			{
				_InstanceKey = value;
			}
		}

		private bool IsStopping
		{
			get
			{
				return _IsStopping;
			}
			set
			{
				_IsStopping = value;
			}
		}

		private bool IsWorkCompleted
		{
			get
			{
				return _IsWorkCompleted;
			}
			set
			{
				_IsWorkCompleted = value;
			}
		}

		private uint LicenseCheckFailures
		{
			get
			{
				return _LicenseCheckFailures;
			}
			set
			{
				_LicenseCheckFailures = value;
			}
		}

		private ulong LicenseCheckTime
		{
			get
			{
				return _LicenseCheckTime;
			}
			set
			{
				_LicenseCheckTime = value;
			}
		}

		private string Path
		{
			get
			{
				return _Path;
			}
			set
			{
				_Path = value;
			}
		}

		private string ProductKey
		{
			get
			{
				return _ProductKey;
			}
			set
			{
				_ProductKey = value;
			}
		}

		private int Quality
		{
			get
			{
				return _Quality;
			}
			set
			{
				_Quality = value;
			}
		}

		private ReaderWriterLock ReaderWriterLock
		{
			get
			{
				return _ReaderWriterLock;
			}
			set
			{
				_ReaderWriterLock = value;
			}
		}

		private Thread Thread
		{
			get
			{
				return _Thread;
			}
			set
			{
				_Thread = value;
			}
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is disposed here; the watcher is disposed in OnStop.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ServiceName = "Service1";
		}

		#endregion
	}
}
