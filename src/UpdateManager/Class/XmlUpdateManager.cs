/*
 * Reads an XML update description from a URL, downloads the zip it names to a temp file, and
 * installs it into the directory stored under the current user's Phoenix registry key. Each step
 * is reported through UpdateChanged. Fill must run before Update, because Update needs the Url
 * that Fill sets. Completion comes back through WebClient events, and the completion handler
 * extracts the zip, copies its files, deletes the options file unless told to keep it, and starts
 * the listed executables. Save goes the other way, writing the current fields to Update.XML in the
 * temp folder and uploading it over FTP with the stored credentials.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace PhoenixUpdate.Class
{
	/// <summary>
	/// The title is only shown in the final message; the path is joined to the install directory
	/// and started after copying.
	/// </summary>
	public struct Executable
	{
		public String ExecutableTitle;
		public String ExecutablePath;
	}
    
	public delegate void OnUpdateChangedHandler(object sender, XmlUpdateEventArgs e);

	#region classe principale [XmlUpdateManager]
	public class XmlUpdateManager
	{
		#region INTERNE

		#region CONSTRUCTEURS
		public XmlUpdateManager() { }
		/// <summary>
		/// Replaces the default description address that Fill reads from.
		/// </summary>
		public XmlUpdateManager(String _XMLPath)
		{
			this.vXMLPath = _XMLPath;
		}
		#endregion

		#region METHODES
		/// <summary>
		/// charge les valeurs contenues dans un XML au format interne au proxy
		/// </summary>
		public void Fill()
		{
			try
			{
				WebClient wc = new WebClient();
				Stream str = wc.OpenRead(vXMLPath);

				XmlDocument xd = new XmlDocument();
				xd.XmlResolver = null;
				xd.Load(str);

				// Each element must exist under the root, or indexing returns null and the read
				// throws. Date is parsed with the current culture, while Save writes it as
				// unpadded day/month/year, so a round trip depends on the culture reading the day
				// first.
				this.vVersion = Int32.Parse(xd[vRootNode]["Version"].InnerText);
				this.vVersionTitle = xd[vRootNode]["VersionTitle"].InnerText;
				this.vUrl = xd[vRootNode]["Url"].InnerText;
				this.vDate = DateTime.Parse(xd[vRootNode]["Date"].InnerText);
				this.vKeepOptions = Boolean.Parse(xd[vRootNode]["KeepOptions"].InnerText.ToLower());
				this.vText = xd[vRootNode]["Text"].InnerText;

				// The path starts with //, so it matches every Executable element in the whole
				// document. Each one's first child is taken as the title and its second as the
				// path; this order matches what Save writes, and the element names are not
				// checked.
				XmlNodeList vNode = xd[vRootNode].SelectNodes("//Executable");
				
				vExecutables = new Executable[vNode.Count];
				for (int i = 0; i < vExecutables.Length; i++)
				{
					Executable e;
					e.ExecutableTitle = vNode[i].ChildNodes[0].InnerText;
					e.ExecutablePath = vNode[i].ChildNodes[1].InnerText;
					vExecutables[i] = e;
				}

				str.Close();
				this.WebClient.Dispose();
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// lance la mise à jour de phoenixsuite.
		/// </summary>
		public void Update()
		{
			try
			{
				// Url stays null until Fill or the Url setter assigns it, so calling Update first
				// throws here.
				if (vUrl == "" || vUrl == null)
					throw new ArgumentException("L'addresse de téléchargement n'existe pas");

				vWebClient.DownloadProgressChanged += Event_DownloadProgressChanged;
				vWebClient.DownloadFileCompleted += Event_DownloadFileCompleted;

				Uri uri = new Uri(vUrl);
				// This returns at once. Installation happens later in Event_DownloadFileCompleted.
				vWebClient.DownloadFileAsync(uri, XmlUpdateManager.vFileLocation);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Ecrit l'état courant de cette instance de XmlUpdateManager au format interne distant (Update.xml).
		/// </summary>
		public void Save()
		{
			try
			{
				// All of these must be set by the caller; Fill does not provide them.
				if (FtpDirectory == null || FtpDirectory == "" || NetworkCredential == null || FtpUri == null || FtpUri == "")
					throw new Exception("Options de connexion au serveur distant non trouvées");

				FileInfo fileTemp = new FileInfo(Path.GetTempPath() + "Update.XML");
				XmlTextWriter xtw = new XmlTextWriter(fileTemp.FullName, Encoding.UTF8);
				xtw.Formatting = Formatting.Indented;
				xtw.WriteStartDocument(true);
				xtw.WriteStartElement(vRootNode);
				xtw.WriteElementString("Version", vVersion.ToString());
				xtw.WriteElementString("VersionTitle", vVersionTitle);
				xtw.WriteElementString("Url", vUrl);
				// Written as day/month/year without padding, which Fill later parses with the
				// current culture.
				xtw.WriteElementString("Date", vDate.Day + "/" + vDate.Month + "/" + vDate.Year);
				xtw.WriteElementString("KeepOptions", vKeepOptions.ToString());
				xtw.WriteElementString("Text", this.Text);
				xtw.WriteStartElement("PostInstall");
				// Executables is only filled by Fill or its setter; if it is null, this foreach
				// throws.
				foreach (Executable exe in this.Executables)
				{
					xtw.WriteStartElement("Executable");
					xtw.WriteElementString("Name", exe.ExecutableTitle);
					xtw.WriteElementString("ExecutableRelativePath", exe.ExecutablePath);
					xtw.WriteEndElement();
				}
				xtw.WriteEndElement();
				xtw.WriteEndElement();
				xtw.WriteEndDocument();
				xtw.Flush();
				xtw.Close();

				this.vWebClient = new WebClient();
				this.vWebClient.Credentials = this.NetworkCredential;
				String destination = this.FtpUri + this.FtpDirectory + "/" + fileTemp.Name;
				this.vWebClient.UploadFile(destination, fileTemp.FullName);

				fileTemp.Delete();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion

		#region EVENEMENTS
		/// <summary>
		/// envoie une notification indiquant une mise à jour du téléchargement et/ou de l'installation de la mise à jour.
		/// </summary>
		public event OnUpdateChangedHandler UpdateChanged;
		
		protected virtual void OnUpdateChanged(XmlUpdateEventArgs args)
		{
			if (UpdateChanged != null)	UpdateChanged(this, args);
		}
		#endregion

		#region gestion d'évenements web
		private  void Event_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			XmlUpdateEventArgs Args = new XmlUpdateEventArgs();
			Args.DownloadPercentage = e.ProgressPercentage;
			Args.IsDownloading = true;
			Args.MessageToDisplay = "\r\nTéléchargement de la mise à jour " + vVersionTitle;
			this.OnUpdateChanged(Args);
		}

		private void Event_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// One args object is reused for every event below, so flags persist. After a copy
			// failure sets IsUpated, every later message also carries true.
			XmlUpdateEventArgs Args = new XmlUpdateEventArgs();
			String phoenixpath;

			 #region etape 1: récupération du chemin phoenix
			 try
			 {
				 // If the registry key is missing, OpenSubKey returns null and reading from it
				 // throws. That ends the install with IsUpated set.
				 phoenixpath = PhoenixPath;
				 Args.IsDownloading = false;
				 Args.IsUpated = false;
				 Args.MessageToDisplay = "\r\nRépertoire d'installation: " + phoenixpath;
				 this.OnUpdateChanged(Args);
			 }
			 catch (Exception)
			 {
				Args.MessageToDisplay = "\r\nImpossible de trouver les fichiers de Phoenix Suite dans la base de registre!";
				Args.IsUpated = true;
				this.OnUpdateChanged(Args);
				return;
			 }
			 #endregion

			 #region etape 2: décompression
			DirectoryInfo diAppLoc;
			FastZip fz;
			try
			{
				fz = new FastZip();
				// Strips ".zip" from the temp file name, so "…\12345.zip" extracts into the folder
				// "…\12345".
				String basename = XmlUpdateManager.vFileLocation.Remove(XmlUpdateManager.vFileLocation.Length - ".zip".Length);
				fz.ExtractZip(XmlUpdateManager.vFileLocation, basename, "");
				diAppLoc = new DirectoryInfo(basename);
				Args.MessageToDisplay = "\r\nFichiers décompressés.";
				this.OnUpdateChanged(Args);
			}
			catch (Exception)
			{
				Args.MessageToDisplay = "\r\nImpossible de décompresser les fichier!";
				Args.IsUpated = true;
				this.OnUpdateChanged(Args);
				return;
			}
			 #endregion

			 #region étape 3: copie dans phoenixpath
			 // GetFiles lists only the top level of the extracted folder, so files in subfolders
			 // are not copied; existing files are overwritten.
			 foreach (FileInfo fi in diAppLoc.GetFiles())
			 {
				 try
				 {
					 fi.CopyTo(Path.Combine(phoenixpath, fi.Name), true);
					 Args.MessageToDisplay = "\r\nCopie de " + fi.Name + ".";
					 this.OnUpdateChanged(Args);
				 }
				 catch (Exception)
				 {
					 // A failure on either of these two names is skipped with no message and
					 // without setting IsUpated.
					 if (fi.Name != "ICSharpCode.SharpZipLib.dll" && fi.Name != "PhoenixUpdate.exe")
					 {
						 Args.MessageToDisplay = "\r\nImpossible de copier " + fi.Name + "!";
						 Args.IsUpated = true;
						 this.OnUpdateChanged(Args);
					 }
				 }
			 }
			 #endregion

			 #region etape 4: suppression du fichier options
			 // The if covers the whole try/catch. File.Delete does not throw when the file is
			 // absent, so a missing options file still reports the deletion.
			 if (!vKeepOptions)
			 try
			 {
				 File.Delete(Path.Combine(phoenixpath, "Options.srz"));
				 Args.MessageToDisplay = "\r\nEffacement des options.";
				 this.OnUpdateChanged(Args);
			 }
			 catch (Exception)
			 {
				 Args.MessageToDisplay = "\r\nImpossible de traiter le fichier d'options!";
				 Args.IsUpated = true;
				 this.OnUpdateChanged(Args);
				 return;
			 }
			 #endregion

			 #region etape 5: exécution de taches complémentaires
			 try
			 {
				 Args.MessageToDisplay = "\r\nMise à jour terminée. Dernières opérations: \r\n";

				 String path;
				 // Titles are gathered into one message, which is raised once after the loop. If
				 // any Process.Start throws, the remaining executables and the temp cleanup are
				 // skipped for the outer catch.
				 foreach (Executable ex in this.Executables)
				 {
					 Args.MessageToDisplay += ex.ExecutableTitle + "\r\n";
					 path = Path.Combine(phoenixpath, ex.ExecutablePath);
					 
					 Process.Start(path);
				 }

				 try
				 {
					 // Cleanup failures are ignored, so the final event is still raised.
					 File.Delete(XmlUpdateManager.vFileLocation);
					 Directory.Delete(XmlUpdateManager.vFileLocation.Remove(XmlUpdateManager.vFileLocation.Length - ".zip".Length), true);
				 }
				 catch (Exception) {}

				 Args.IsUpated = true;
				 this.OnUpdateChanged(Args);
			 }
			 catch (Exception)
			 {
				 Args.MessageToDisplay = "\r\nImpossible d'exécuter les opérations complémentaires!\r\n";
				 Args.IsUpated = true;
				 this.OnUpdateChanged(Args);
			 }

			 #endregion
		}
		#endregion

		#region ELEMENTS

		#region structure interne
		//Structure de type XML:
		//<Phoenix>
		//	<Version>numéro de version</Version>
		//	<Url>adresse de téléchargement</Url>
		//	<Date>date de release</Date>
		//	<KeepOptions>mettre à jour ou non le fichier d'options durant l'installation</KeepOptions>
		//</Phoenix>
		private static readonly String vRootNode = "Phoenix";
		#endregion

		#region XML variables
		private int vVersion;
		private String vVersionTitle;
		private String vXMLPath = "http://updates.example/phoenixsuite/Update.XML";
		private String vUrl;
		private DateTime vDate;
		private bool vKeepOptions;
		#endregion

		#region autres variables
		private String vText = "";
		private Executable[] vExecutables;
		private String vFtpUri = "";
		private WebClient vWebClient = new WebClient();
		/// <summary>
		/// Static and computed once per process from the tick count, so every instance shares the
		/// same zip path and the same extraction folder.
		/// </summary>
		private static readonly String vFileLocation = Path.GetTempPath() + DateTime.Now.Ticks.ToString() + @".zip";
		#endregion
		#endregion

		#region PROPRIETES
		public int Version { get { return vVersion; } set { vVersion = value; } }
		public String VersionTitle { get { return vVersionTitle; } set { vVersionTitle = value; } }
		public String Url { get { return vUrl; } set { vUrl = value; } }
		public DateTime Date { get { return vDate; } set { vDate = value; } }
		public String Text { get { return vText; } set { vText = value; } }
		public WebClient WebClient { get { return vWebClient; } }
		public String FtpUri
		{
			get
			{
				return vFtpUri;
			}
			set 
			{
				if (value != null && !value.Contains("ftp://"))
					value = "ftp://" + value;
				vFtpUri = value;
			}
		}
		public String FtpDirectory { get; set; }
		public NetworkCredential NetworkCredential { get; set; }
		public Executable[] Executables { get { return vExecutables; } set { vExecutables = value; } }
		/// <summary>
		/// retourne le chemin depuis la base de registre
		/// </summary>
		public String PhoenixPath
		{
			get
			{
				// The registry is read again on every access, with no caching.
				RegistryKey rkPhoenix = Registry.CurrentUser.OpenSubKey(@"Software\Phoenix\");
				return (String)rkPhoenix.GetValue("Path");
			}
		}		
		#endregion

		#endregion
	}
	#endregion
}
