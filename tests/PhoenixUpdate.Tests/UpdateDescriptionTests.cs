/*
 * Tests the update description in both directions: Fill parses a local XML file into Version,
 * VersionTitle, Url, Date, Text and the Executables array, and Save uploads one over FTP to a
 * pyftpdlib server started on loopback. The file the server writes is then read back from disk
 * with Fill and must match what was saved. The last test checks Save's error when no FTP options
 * are set and how the FtpUri setter adds its scheme.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PhoenixUpdate.Class;
using Xunit;

namespace PhoenixUpdate.Tests
{
	public class UpdateDescriptionTests
	{
		public UpdateDescriptionTests()
		{
			CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
		}

		[Fact]
		public void Fill_ReadsTheUpdateDescription()
		{
			String path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".XML");
			// Two Executable entries in document order, a declaration and indentation whitespace;
			// the array must keep that order, and a relative path with a slash must come through
			// unchanged.
			File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\n<Phoenix>\n" +
				"  <Version>42</Version>\n  <VersionTitle>Phoenix 4.2</VersionTitle>\n  <Url>http://updates.example/phoenixsuite/PhoenixSuite.zip</Url>\n" +
				"  <Date>25/12/2026</Date>\n  <KeepOptions>False</KeepOptions>\n  <Text>Corrections</Text>\n  <PostInstall>\n" +
				"    <Executable>\n      <Name>Base</Name>\n      <ExecutableRelativePath>Base.exe</ExecutableRelativePath>\n    </Executable>\n" +
				"    <Executable>\n      <Name>Index</Name>\n      <ExecutableRelativePath>tools/Index.exe</ExecutableRelativePath>\n    </Executable>\n" +
				"  </PostInstall>\n</Phoenix>\n");
			try
			{
				XmlUpdateManager xu = new XmlUpdateManager(path);
				xu.Fill();

				Assert.Equal(42, xu.Version);
				Assert.Equal("Phoenix 4.2", xu.VersionTitle);
				Assert.Equal("http://updates.example/phoenixsuite/PhoenixSuite.zip", xu.Url);
				Assert.Equal(new DateTime(2026, 12, 25), xu.Date);
				Assert.Equal("Corrections", xu.Text);
				Assert.Equal(2, xu.Executables.Length);
				Assert.Equal("Base", xu.Executables[0].ExecutableTitle);
				Assert.Equal("Base.exe", xu.Executables[0].ExecutablePath);
				Assert.Equal("Index", xu.Executables[1].ExecutableTitle);
				Assert.Equal("tools/Index.exe", xu.Executables[1].ExecutablePath);
			}
			finally { File.Delete(path); }
		}

		[Fact]
		public void Save_PublishesTheUpdateDescriptionToFtp()
		{
			String root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(Path.Combine(root, "phoenixsuite"));
			// Port 0 lets the system pick a free port, which is released at once so the FTP server
			// can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// -w allows uploads, -d sets the served root, and -u/-P give the account that the
			// NetworkCredential below uses.
			Process ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
				"-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d " + root + " -u phoenix -P secret") { UseShellExecute = false });
			try
			{
				// Retries a connection up to 100 times 100 ms until the server listens.
				for (int i = 0; i < 100; i++)
				{
					try { new TcpClient("127.0.0.1", port).Close(); break; }
					catch (SocketException) { Thread.Sleep(100); }
				}
				XmlUpdateManager saved = new XmlUpdateManager();
				saved.Version = 7;
				saved.VersionTitle = "Phoenix 0.7";
				saved.Url = "http://updates.example/phoenixsuite/PhoenixSuite.zip";
				saved.Date = new DateTime(2026, 12, 13);
				saved.Text = "Nouvelle version";
				saved.Executables = new Executable[] { new Executable { ExecutableTitle = "Base", ExecutablePath = "Base.exe" } };
				saved.FtpUri = "127.0.0.1:" + port + "/";
				// The upload lands under root/phoenixsuite, which is where the read-back path
				// looks for Update.XML.
				saved.FtpDirectory = "phoenixsuite";
				saved.NetworkCredential = new NetworkCredential("phoenix", "secret");
				saved.Save();

				XmlUpdateManager read = new XmlUpdateManager(Path.Combine(root, "phoenixsuite", "Update.XML"));
				read.Fill();
				Assert.Equal(7, read.Version);
				Assert.Equal("Phoenix 0.7", read.VersionTitle);
				Assert.Equal(saved.Url, read.Url);
				Assert.Equal(saved.Date, read.Date);
				Assert.Equal("Nouvelle version", read.Text);
				// xUnit compares the two arrays element by element.
				Assert.Equal(saved.Executables, read.Executables);
			}
			finally
			{
				// Killing the server in finally stops it even when an assert fails.
				ftp.Kill();
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void Save_NeedsTheFtpOptions_AndFtpUriGetsItsScheme()
		{
			XmlUpdateManager xu = new XmlUpdateManager();
			// Assert.Throws<Exception> passes only for exactly Exception, not a subclass.
			Exception e = Assert.Throws<Exception>(() => xu.Save());
			Assert.Equal("Options de connexion au serveur distant non trouvées", e.Message);

			xu.FtpUri = "updates.example";
			Assert.Equal("ftp://updates.example", xu.FtpUri);
			xu.FtpUri = "ftp://updates.example";
			Assert.Equal("ftp://updates.example", xu.FtpUri);
		}
	}
}
