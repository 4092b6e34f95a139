/*
 * Sets up the WPF application. The constructor hooks assembly resolution so referenced libraries
 * can be loaded from resources embedded in this assembly. Startup enables TLS 1.2 and 1.3,
 * registers a handler that reports unhandled dispatcher exceptions, makes sure the app-data folder
 * exists before restoring saved state, and applies a Telerik theme. Exit saves the state again.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

using Telerik.Windows.Controls;


namespace ViewProp
{
	public partial class App : Application
	{
		public App()
		{
			AppDomain.CurrentDomain.AssemblyResolve += delegate (object sender, ResolveEventArgs args)
			{
				Assembly execAssembly = Assembly.GetExecutingAssembly();
				// For a requested name such as "Foo, Version=..., Culture=..." this yields
				// "Foo.dll", which is matched against resource names by suffix, so any namespace
				// prefix on the resource is accepted.
				string resourceName = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
				var resources = execAssembly.GetManifestResourceNames().Where(s => s.EndsWith(resourceName));
				if (resources.Count() > 0)
				{
					string resourceFilename = resources.First();
					using (var stream = execAssembly.GetManifestResourceStream(resourceFilename))
					{
						if (stream == null) return null;
						var block = new byte[stream.Length];
						stream.Read(block, 0, block.Length);
						return Assembly.Load(block);
					}
				}
				// Returning null lets the runtime report the assembly as not found.
				return null;
			};
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

			Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

			// Load in application Settings
			string apppath = State.AppDataPath();
			if (!Directory.Exists(apppath))
			{
				Directory.CreateDirectory(apppath);
			}

			// Restore last run settings (positions, view states)
			State.Restore();

            StyleManager.ApplicationTheme = new Office_BlackTheme();
        }


		private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// The inner exception's message and stack trace are used when there is one.
			string msg = string.Format("An application error occurred:\n\n{0}\n\n{1}", e.Exception.Message + (e.Exception.InnerException != null ? "\n" + e.Exception.InnerException.Message : null),
											  e.Exception.InnerException == null ? e.Exception.StackTrace : e.Exception.InnerException.StackTrace);
			MessageBox.Show(msg, "Application Error", MessageBoxButton.OK, MessageBoxImage.Error);
			// Leaving Handled false means the exception still goes on to WPF's default handling
			// after the message is shown.
			e.Handled = false;
		}

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			State.Save();
		}
	}
}
