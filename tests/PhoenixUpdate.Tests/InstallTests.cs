/*
 * Tests that XmlUpdateManager reads a description with Fill, then Update downloads the zipped
 * package and installs it into the folder named by the per-user Software\Phoenix registry key.
 * RunUpdate gathers the UpdateChanged events until one carries IsUpated. WithPhoenixPath sets that
 * key for the length of one action and then puts back what was there before. Each test works in
 * its own GUID-named temporary folder and deletes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using PhoenixUpdate.Class;
using Utils.Misc;
using Xunit;

namespace PhoenixUpdate.Tests
{
	public class InstallTests
	{
		public InstallTests()
		{
			// xUnit builds a new instance for each test, so every test runs under fr-FR, under
			// which the day-first dates written in the descriptions are valid.
			CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
		}

		// lance Update() comme fr_Main et rend les messages jusqu'à l'évènement IsUpated
		static List<XmlUpdateEventArgs> RunUpdate(XmlUpdateManager xu)
		{
			List<XmlUpdateEventArgs> events = new List<XmlUpdateEventArgs>();
			ManualResetEvent done = new ManualResetEvent(false);
			// The handler may run on another thread than the test, so it copies the three fields
			// into a new object under a lock; the event flagged IsUpated releases the wait.
			xu.UpdateChanged += (s, e) =>
			{
				lock (events) events.Add(new XmlUpdateEventArgs { IsDownloading = e.IsDownloading, MessageToDisplay = e.MessageToDisplay, IsUpated = e.IsUpated });
				if (e.IsUpated) done.Set();
			};
			xu.Update();
			// An update that never raises IsUpated fails this assert after 30 seconds instead of
			// hanging the run.
			Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
			return events;
		}

		// remplace la clé Phoenix de la base de registre le temps d'une action, puis la remet
		static void WithPhoenixPath(String path, Action action)
		{
			RegistryKey old = Registry.CurrentUser.OpenSubKey(@"Software\Phoenix\");
			// The old Path value is kept only if the key existed, so a key that was missing before
			// the test is missing again afterwards.
			Object oldPath = old == null ? null : old.GetValue("Path");
			if (old != null) old.Close();
			// With false, DeleteSubKeyTree does not throw when the key is absent; a null path
			// leaves it absent, which the registry-error test needs.
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Phoenix", false);
			if (path != null) SetPhoenixPath(path);
			try { action(); }
			finally
			{
				// Being in finally, the restore also runs when the action throws or an assert
				// inside it fails.
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\Phoenix", false);
				if (old != null) SetPhoenixPath(oldPath);
			}
		}

		static void SetPhoenixPath(Object path)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Phoenix")) key.SetValue("Path", path);
		}

		/// <summary>
		/// Writes a minimal Update.XML whose Url is the package location and whose single
		/// post-install entry is PostInstall.sh, relative to the install folder; the bool is
		/// written as True or False.
		/// </summary>
		static String WriteDescription(String dir, String url, bool keepOptions = false)
		{
			String path = Path.Combine(dir, "Update.XML");
			File.WriteAllText(path, "<Phoenix><Version>2</Version><VersionTitle>Phoenix 2</VersionTitle><Url>" + url +
				"</Url><Date>13/12/2026</Date><KeepOptions>" + keepOptions + "</KeepOptions><Text></Text><PostInstall><Executable>" +
				"<Name>Fin</Name><ExecutableRelativePath>PostInstall.sh</ExecutableRelativePath></Executable></PostInstall></Phoenix>");
			return path;
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void Update_InstallsThePackageIntoThePhoenixFolder(bool keepOptions)
		{
			String root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			String package = Path.Combine(root, "package"), phoenix = Path.Combine(root, "phoenix");
			Directory.CreateDirectory(package);
			Directory.CreateDirectory(phoenix);
			File.WriteAllText(Path.Combine(package, "ReadMe.txt"), "nouveau");
			File.WriteAllText(Path.Combine(package, "Base.dat"), "base");
			String zip = Path.Combine(root, "PhoenixSuite.zip");
			// Recursion is off, so only the files at the top of the package folder go into the
			// zip.
			new FastZip().CreateZip(zip, package, false, "");
			// The install folder holds an older ReadMe that must be overwritten, an Options.srz
			// whose survival depends on keepOptions, and a script that creates a mark file beside
			// itself, which shows the post-install step ran from the install folder.
			File.WriteAllText(Path.Combine(phoenix, "ReadMe.txt"), "ancien");
			File.WriteAllText(Path.Combine(phoenix, "Options.srz"), "options");
			File.WriteAllText(Path.Combine(phoenix, "PostInstall.sh"), "#!/bin/sh\ntouch \"$(dirname \"$0\")/mark\"\n");
			// chmod is needed for the script to be run as an executable.
			Process.Start("chmod", "+x " + Path.Combine(phoenix, "PostInstall.sh")).WaitForExit();
			try
			{
				XmlUpdateManager xu = new XmlUpdateManager(WriteDescription(root, zip, keepOptions));
				List<XmlUpdateEventArgs> events = null;
				WithPhoenixPath(phoenix, () => { xu.Fill(); events = RunUpdate(xu); });

				Assert.Contains(events, e => e.IsDownloading);
				Assert.Contains(events, e => e.MessageToDisplay == "\r\nRépertoire d'installation: " + phoenix);
				Assert.StartsWith("\r\nMise à jour terminée.", events[events.Count - 1].MessageToDisplay);
				Assert.Equal("nouveau", File.ReadAllText(Path.Combine(phoenix, "ReadMe.txt")));
				Assert.Equal("base", File.ReadAllText(Path.Combine(phoenix, "Base.dat")));
				Assert.Equal(keepOptions, File.Exists(Path.Combine(phoenix, "Options.srz")));
				// The script may end after the last event, so this polls up to 100 times 100 ms,
				// about 10 seconds.
				for (int i = 0; i < 100 && !File.Exists(Path.Combine(phoenix, "mark")); i++) Thread.Sleep(100);
				Assert.True(File.Exists(Path.Combine(phoenix, "mark")));
			}
			finally { Directory.Delete(root, true); }
		}

		[Fact]
		public void Update_StopsWithoutThePhoenixKey_AndNeedsAnUrl()
		{
			String root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(root);
			// An empty file is enough, as the update must stop at the missing registry key.
			File.WriteAllText(Path.Combine(root, "PhoenixSuite.zip"), "");
			try
			{
				XmlUpdateManager xu = new XmlUpdateManager(WriteDescription(root, Path.Combine(root, "PhoenixSuite.zip")));
				List<XmlUpdateEventArgs> events = null;
				WithPhoenixPath(null, () => { xu.Fill(); events = RunUpdate(xu); });
				Assert.Equal("\r\nImpossible de trouver les fichiers de Phoenix Suite dans la base de registre!", events[events.Count - 1].MessageToDisplay);
			}
			finally { Directory.Delete(root, true); }

			// A manager built without a description path throws ArgumentException from Update.
			Assert.Throws<ArgumentException>(() => new XmlUpdateManager().Update());
		}

		[Fact]
		public void GetDirectoryFrom_GivesTheFolderWithoutQuotes()
		{
			String folder = Path.Combine(Path.GetTempPath(), "Phoenix");
			// Surrounding quotes are stripped before the folder is taken; a bare file name gives
			// ".".
			Assert.Equal(folder, ApplicationPath.GetDirectoryFrom("\"" + Path.Combine(folder, "PhoenixUpdate.exe") + "\""));
			Assert.Equal(".", ApplicationPath.GetDirectoryFrom("PhoenixUpdate.exe"));
		}
	}
}
