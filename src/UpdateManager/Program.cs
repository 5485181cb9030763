using System;
using System.Windows.Forms;
using PhoenixUpdate.GUI;

namespace PhoenixUpdate
{
	/// <summary>
	/// Classe Main du programme
	/// </summary>
	static class Program
	{
		/// <summary>
		/// Voici le principal point d'entrée pour l'application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			// Must run before the first window is created, so it comes before the form is
			// constructed.
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new fr_Main());
		}
	}
}
