/*
 * Registers or unregisters a managed assembly for COM interop, driven by command-line switches.
 * Run takes a two-item argument array and RegisterAssembly takes one semicolon-separated string.
 * Both resolve the assembly to an absolute path, check that the file exists, and pass the path and
 * privilege level to a new AddinDomainAdapter. The adapter loads the assembly into the current
 * application domain and runs the Utilities registration for the 32-bit hive. When WOW64 support
 * is reported it runs it again for the 64-bit hive, logging each step to an optional file.
 */
namespace ObroVik.Deployment {
using System;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Security.Cryptography;

#region ADXRegistrator
	public class ADXRegistrator : Component {
		private ADXRegistrationMode mode;

		public ADXRegistrator() {
		}

		/// <summary>
		/// Needs exactly two arguments: the install or uninstall switch with the path, then the
		/// privileges switch. Any other count does nothing. Example: {"/uninstall=addin.dll",
		/// "/privileges=user"} selects Uninstall, resolves addin.dll against the current directory
		/// and unregisters with user privileges. Because the log path passed on is empty, nothing
		/// is logged.
		/// </summary>
		public void Run(string[] args, ref ADXRegistrationMode m) {
			mode = m;
			try {
				if (args.Length == 2) {
					string dllArg = args[0].ToLower();
					// Only the uninstall prefix is tested, so any other first argument, even one
					// lacking /install=, is treated as an install.
					if (ObroVik.Projects.Common.Utilities.IndexOfADXString(dllArg, "/uninstall=") == 0) {
						mode = ADXRegistrationMode.Uninstall;
					}
					else {
						mode = ADXRegistrationMode.Install;
					}
					dllArg = dllArg.Replace("/install=", string.Empty);
					dllArg = dllArg.Replace("/uninstall=", string.Empty);
					dllArg = Path.GetFullPath(dllArg);
					string privArg = args[1].ToLower();
					privArg = privArg.Replace("/privileges=", string.Empty);
					if (!File.Exists(dllArg)) {
						throw new ApplicationException("The '" + dllArg + "' file doesn't exist in the application directory.");
					}

					if (mode == ADXRegistrationMode.Install) {
						AddinDomainAdapter adapter = new AddinDomainAdapter(privArg);
						adapter.RegisterForComInterop(true, "assembly", dllArg, true, string.Empty);
					}
					else {
						AddinDomainAdapter adapter = new AddinDomainAdapter(privArg);
						adapter.RegisterForComInterop(false, "assembly", dllArg, false, string.Empty);
					}
				}
			}
			finally {
				// Runs even when parsing or registration throws, so the caller still gets the mode
				// detected before the failure.
				m = mode;
			}
		}

		/// <summary>
		/// Parses a lowercased command line whose first ';'-separated item is a path and whose
		/// other items are switches; that path's directory anchors relative paths. Returns null on
		/// success, or a newline plus the exception text on any failure. Example:
		/// "c:\app\setup.exe;/install=addin.dll;/privileges=user" gives c:\app\addin.dll, Install
		/// mode and user privileges.
		/// </summary>
		public string RegisterAssembly(string commandLine) {

			#region Preparing
			string logFullPath = string.Empty;
			string privArg = string.Empty;
			string configName = string.Empty;
			
			string dllFullPath = string.Empty;
			string applicationDirectory = string.Empty;
			string command = string.Empty;
			ADXRegistrationMode mode;
			try {
			#endregion

			#region Parsing
			mode = ADXRegistrationMode.Install;
			string[] achunks = commandLine.ToLowerInvariant().Split(new char[]{';'});
			if (achunks.Length > 1) {
				applicationDirectory = Path.GetDirectoryName(achunks[0]);
				// Unknown switches are ignored and a repeated switch overwrites the earlier value.
				// Once any /uninstall= switch is seen, mode stays Uninstall.
				for (int i=1; i < achunks.Length; i++) {
					command = achunks[i].Trim();
					if (ObroVik.Projects.Common.Utilities.IndexOfADXString(command, "/install=") == 0) {
						dllFullPath = command.Replace("/install=", string.Empty);
						if(!Path.IsPathRooted(dllFullPath)) {
							dllFullPath = Path.Combine(applicationDirectory, dllFullPath);
						}
						dllFullPath = Path.GetFullPath(dllFullPath);
					}
					else if (ObroVik.Projects.Common.Utilities.IndexOfADXString(command, "/uninstall=") == 0) {
						mode = ADXRegistrationMode.Uninstall;
						dllFullPath = command.Replace("/uninstall=", string.Empty);
						if(!Path.IsPathRooted(dllFullPath)) {
							dllFullPath = Path.Combine(applicationDirectory, dllFullPath);
						}
						dllFullPath = Path.GetFullPath(dllFullPath);
					}
					else if (ObroVik.Projects.Common.Utilities.IndexOfADXString(command, "/privileges=") == 0) {
						privArg = command.Replace("/privileges=", string.Empty);
					}
					else if (ObroVik.Projects.Common.Utilities.IndexOfADXString(command, "/log=") == 0) {
						logFullPath = command.Replace("/log=", string.Empty);
						if(!Path.IsPathRooted(logFullPath)) {
							logFullPath = Path.Combine(applicationDirectory, logFullPath);
						}
						logFullPath = Path.GetFullPath(logFullPath);
					}
					else if (ObroVik.Projects.Common.Utilities.IndexOfADXString(command, "/configName=") == 0) {
						configName = command.Replace("/configName=", string.Empty);
					}
				}
			}
			else {
				throw new ArgumentException("Wrong command line.");
			}
			// Without a /log= switch the log path is a fixed file under the user's Personal
			// folder, and the adapter only appends to it if that file already exists.
			if (logFullPath == string.Empty) {
				logFullPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Add-in Express\\adxregistrator.log");
			}
			// Also rejects a command line with no install or uninstall switch, because the path is
			// then empty and File.Exists returns false.
			if (!File.Exists(dllFullPath)) {
				throw new ApplicationException("The '" + dllFullPath + "' file doesn't exist in the application directory.");
			}
			#endregion

			#region Executing
			if (mode == ADXRegistrationMode.Install) {
				AddinDomainAdapter adapter = new AddinDomainAdapter(privArg);
				adapter.RegisterForComInterop(true, "assembly", dllFullPath, false, logFullPath);
			}
			else {
				AddinDomainAdapter adapter = new AddinDomainAdapter(privArg);
				adapter.RegisterForComInterop(false, "assembly", dllFullPath, false, logFullPath);
			}
			#endregion
			}
			catch(Exception ex) {
				string currentSessionError = Environment.NewLine + ObroVik.RTD.ADXExceptionManager.ExceptionToString(ex);
				return currentSessionError;
			}
			return null;
		}
	}
	#endregion

	#region AddinDomainAdapter
	internal class AddinDomainAdapter : MarshalByRefObject {
		/// <summary>
		/// True unless CompareADXStrings matches the privileges text with "user". It is passed to
		/// the Utilities calls and picks the administrator or user wording in the log.
		/// </summary>
		private bool admin;
		private FileStream logFile;

		#region Constructor
		public AddinDomainAdapter(string privileges) {
			this.admin = true;
			if (ObroVik.Projects.Common.Utilities.CompareADXStrings(privileges, "user")) {
				this.admin = false;
			}
		}
		#endregion

		/// <summary>
		/// Appends one UTF-8 line: the time as HH:MM:SS, then the log file's handle value with at
		/// least four digits, then the text. The lock serializes writers on this instance, and any
		/// exception is swallowed so logging cannot abort registration. Example: at 9:05:03 the
		/// width-2 fields give " 9: 5: 3", and replacing spaces with zeros gives 09:05:03.
		/// </summary>
		private void WriteToLog(string text) {
			lock(this) {
				try {
					if (this.logFile != null) {
						string msg = string.Format("{0,2:d}:{1,2:d}:{2,2:d}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
						msg = msg.Replace(' ', '0');
						msg = msg + " " + this.logFile.SafeFileHandle.DangerousGetHandle().ToInt64().ToString("d4") + " ";
						byte[] info = System.Text.Encoding.UTF8.GetBytes(msg + text + Environment.NewLine);
						this.logFile.Write(info, 0, info.Length);
					}
				}
				catch {
				}
			}
		}

		/// <summary>
		/// Returns true whenever no exception escapes, and failures propagate to the caller. The
		/// log is opened for appending only when the file already exists, so an empty or missing
		/// path turns logging off.
		/// </summary>
		public bool RegisterForComInterop(bool register, string dllType, string dllPath, bool showExceptions, string logFullPath) {
			Assembly addinAssembly = null;
			AppDomain addinDomain = null;
			try {
				if (File.Exists(logFullPath)) {
					this.logFile = new FileStream(logFullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
					this.logFile.Seek(0, SeekOrigin.End);
				}
				if (ObroVik.Projects.Common.Utilities.CompareADXStrings(dllType, "assembly")) {
					bool isWow64 = false;
					bool wow64IsWorking = true;
					this.WriteToLog("Connecting to the application domain of the Add-in Express loader.");
					addinDomain = AppDomain.CurrentDomain;
					// Attached before LoadFile so that any assembly resolution failing during
					// loading or registration is answered by the handler below. The finally block
					// detaches it again.
					addinDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);
					this.WriteToLog("Success.");
					this.WriteToLog("Loading the '" + Path.GetFileName(dllPath) + "' assembly.");
					addinAssembly = Assembly.LoadFile(dllPath);
					this.WriteToLog("Success.");
					ObroVik.Projects.Common.ADXTargetRegistryHive currentHive = ObroVik.Projects.Common.ADXTargetRegistryHive.trh32Bits;
					// Makes at most two passes. The first uses the 32-bit hive and logs its steps.
					// If CheckSystemWow64Support then returns true, a second pass without log
					// lines uses the 64-bit hive; after it isWow64 is reset and the loop ends.
					do {
						if (register) {
							if (!isWow64) {
								if (this.admin) {
									this.WriteToLog("Registering the '" + Path.GetFileName(dllPath) + "' assembly (administrator).");
								}
								else {
									this.WriteToLog("Registering the '" + Path.GetFileName(dllPath) + "' assembly (user).");
								}
							}
							ObroVik.Projects.Common.Utilities.Instance.RegisterAssembly(addinAssembly, true, this.admin, currentHive, true); 
							if (!isWow64) {
								this.WriteToLog("The ' " + Path.GetFileName(dllPath) + "' assembly has been registered successfully.");
							}
						}
						else {
							// unregister
							if (!isWow64) {
								if (this.admin) {
									this.WriteToLog("Unregistering the '" + Path.GetFileName(dllPath) + "' assembly (administrator).");
								}
								else {
									this.WriteToLog("Unregistering the '" + Path.GetFileName(dllPath) + "' assembly (user).");
								}
							}
							ObroVik.Projects.Common.Utilities.Instance.UnregisterAssembly(addinAssembly, this.admin, currentHive, true, true); 
							if (!isWow64) {
								this.WriteToLog("The ' " + Path.GetFileName(dllPath) + "' assembly has been unregistered successfully.");
							}
						}
						if (!isWow64) {
							if (ObroVik.Projects.Common.Utilities.CheckSystemWow64Support(ref wow64IsWorking)) {
								isWow64 = true;
								currentHive = ObroVik.Projects.Common.ADXTargetRegistryHive.trh64Bits;
							}
						}
						else {
							isWow64 = false;
						}
					}
					while (isWow64);
				}
				else if (ObroVik.Projects.Common.Utilities.CompareADXStrings(dllType, "dll")) {
				}
			}
			finally {
				if (addinDomain != null) {
					addinDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
				}
				if (this.logFile != null) {
					this.logFile.Close();
				}
			}
			return true;
		}

		/// <summary>
		/// Answers every failed resolution with the assembly containing ADXRegistrator, whatever
		/// name was requested.
		/// </summary>
		public static Assembly AssemblyResolveEventHandler(Object sender, ResolveEventArgs args) {
			return typeof(ADXRegistrator).Assembly;
		}
	}
	#endregion
}
