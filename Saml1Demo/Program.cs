/*
 * Runs the Saml1Demo window as the application's main form.
 */
using System;
using System.Windows.Forms;

namespace Saml1Demo
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.Run(new Saml1Demo());
		}
	}
}
