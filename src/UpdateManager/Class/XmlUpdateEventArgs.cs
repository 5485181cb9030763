using System;

namespace PhoenixUpdate.Class
{
	/// <summary>
	/// contient les valeurs de téléchargement et d'état d'installation de la mise à jour
	/// </summary>
	public class XmlUpdateEventArgs : System.EventArgs
	{
		public Boolean IsDownloading { get; set; }
		public Int32 DownloadPercentage { get; set; }
		public String MessageToDisplay { get; set; }
		/// <summary>
		/// True once the process has ended, whether it succeeded or failed.
		/// </summary>
		public Boolean IsUpated { get; set; }

		public XmlUpdateEventArgs() {}
	}
}
