/*
 * Runs the update window. On load it kills every running PhoenixCommander process, subscribes to
 * the manager's UpdateChanged event, reads the update description and starts the download. Each
 * event then either moves the bar or adds to the log. The OK button is enabled when an event
 * reports IsUpated or when loading throws. Clicking OK tries to start PhoenixCommander from the
 * registry install path and closes the form even if that start fails.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using PhoenixUpdate.Class;

namespace PhoenixUpdate.GUI
{
	public partial class fr_Main: Form
	{
		#region INTERNE

		#region constructeur
		public fr_Main()
		{
			InitializeComponent();
		}
		#endregion

		#region apparence

		#region bouton [btn_Ok]
		/// <summary>
		/// permet de valider les choix faits par utilisateur
		/// </summary>
		void Click_OK(object sender, EventArgs e)
		{
			try
			{
				// Any failure here, such as a missing registry key or executable, is swallowed;
				// the finally block still closes the form.
				Process.Start(System.IO.Path.Combine(xu.PhoenixPath, "PhoenixCommander.exe"));
			}
			catch (Exception) { }
			finally
			{
				this.Close();
			}
		}
		#endregion

		#region evenement utilisateur
		private void Frame_Load(object sender, EventArgs e)
		{
			try
			{
				Process[] vProc = Process.GetProcessesByName("PhoenixCommander");
				foreach(Process p in vProc)
				{
					p.Kill();
				}

				tb_Log.Text = "Fermeture de Phoenix Suite.";
				// Subscribing must come before Update, because Update only starts an asynchronous
				// download whose events arrive through this handler.
				xu.UpdateChanged += Event_UpdateChanged;
				xu.Fill();
				xu.Update();
			}
			catch (Exception ex)
			{
				tb_Log.AppendText("\r\nUne erreur est survenue:\r\n" + ex.Message);
				btn_Ok.Enabled = true;
			}
		}
		#endregion

		#endregion

		#region elements
		private PhoenixUpdate.Class.XmlUpdateManager xu = new XmlUpdateManager();

		private UpdateGuiHandler UpdateGui;

		protected delegate void UpdateGuiHandler(XmlUpdateEventArgs _Value);
		#endregion

		#region méthodes
		#region methode
		/// <summary>
		/// met à jour les élements graphique de la form.
		/// </summary>
		/// <param name="_Data"></param>
		private void RefreshProgressBar(XmlUpdateEventArgs _Data)
		{
			if(_Data.IsDownloading == true)
			{
				// While downloading, the log is replaced rather than appended, so each progress
				// tick shows one line instead of piling up.
				pb_Progress.Value = _Data.DownloadPercentage;
				tb_Log.Text = _Data.MessageToDisplay;
			}
			else tb_Log.AppendText(_Data.MessageToDisplay);
		}
		#endregion

		#region evenement
		private void Event_UpdateChanged(object sender, XmlUpdateEventArgs e)
		{
			UpdateGui = new UpdateGuiHandler(this.RefreshProgressBar);
			UpdateGui(e);
			// The manager sets IsUpated when a step fails and at the end, so this is the only path
			// that enables OK after a load that did not throw.
			if (e.IsUpated == true) btn_Ok.Enabled = true;
		}
		#endregion
		#endregion
		#endregion
	}
}
