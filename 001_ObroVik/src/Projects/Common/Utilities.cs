// Written for this project in place of the missing Add-in Express common utilities (renamed ObroVik) that ADXRegistrator uses.
namespace ObroVik.Projects.Common {
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;

	/// <summary>The registry view a registration writes to.</summary>
	public enum ADXTargetRegistryHive {
		trh32Bits,
		trh64Bits
	}

	public class Utilities {
		public static readonly Utilities Instance = new Utilities();

		private bool admin;
		private RegistryView view = RegistryView.Default;

		public static int IndexOfADXString(string source, string value) {
			return source.IndexOf(value, StringComparison.OrdinalIgnoreCase);
		}

		public static bool CompareADXStrings(string a, string b) {
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>True on a 64-bit system, which has a second (64-bit) registry view.</summary>
		public static bool CheckSystemWow64Support(ref bool isWorking) {
			isWorking = true;
			return Environment.Is64BitOperatingSystem;
		}

		/// <summary>
		/// Calls the [ComRegisterFunction] methods of the assembly's public classes, which write
		/// under HKLM (admin) or HKCU Software\Classes in the given registry view.
		/// </summary>
		public void RegisterAssembly(Assembly assembly, bool codeBase, bool admin, ADXTargetRegistryHive hive, bool raiseErrors) {
			this.Run(assembly, typeof(ComRegisterFunctionAttribute), admin, hive, raiseErrors);
		}

		public void UnregisterAssembly(Assembly assembly, bool admin, ADXTargetRegistryHive hive, bool codeBase, bool raiseErrors) {
			this.Run(assembly, typeof(ComUnregisterFunctionAttribute), admin, hive, raiseErrors);
		}

		/// <summary>Software\Classes of the targeted hive and view; HKCU unless an admin registration runs.</summary>
		internal RegistryKey OpenClassesRoot() {
			using (RegistryKey baseKey = RegistryKey.OpenBaseKey(this.admin ? RegistryHive.LocalMachine : RegistryHive.CurrentUser, this.view)) {
				return baseKey.CreateSubKey(@"Software\Classes");
			}
		}

		private void Run(Assembly assembly, Type attribute, bool admin, ADXTargetRegistryHive hive, bool raiseErrors) {
			bool oldAdmin = this.admin;
			RegistryView oldView = this.view;
			this.admin = admin;
			this.view = hive == ADXTargetRegistryHive.trh64Bits ? RegistryView.Registry64 : RegistryView.Registry32;
			try {
				foreach (Type type in assembly.GetExportedTypes()) {
					if (!type.IsClass || type.IsAbstract) {
						continue;
					}
					foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (method.IsDefined(attribute, false)) {
							try {
								method.Invoke(null, new object[] { type });
							}
							catch (Exception) {
								if (raiseErrors) {
									throw;
								}
							}
						}
					}
				}
			}
			finally {
				this.admin = oldAdmin;
				this.view = oldView;
			}
		}
	}
}
