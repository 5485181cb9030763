// Stand-in for PhoenixCommander.exe, Phoenix Suite's main program, which is not part of this project:
// a plain window whose title names the folder it runs from, nothing more.
using System;
using System.Windows.Forms;

static class PhoenixCommander
{
	[STAThread]
	static void Main()
	{
		Application.Run(new Form { Text = "PhoenixCommander - " + AppDomain.CurrentDomain.BaseDirectory, Width = 480, Height = 120 });
	}
}
