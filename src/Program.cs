/*
 * Opens the device listener, then runs the Options window until it closes.
 */
using System;
using System.Windows.Forms;

namespace VxServer
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			ChatServer.Start();
			Application.Run(new frmOptions());
		}
	}
}
