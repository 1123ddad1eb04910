/*
 * Runs the Saml2Demo window as the application's main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace Saml2Demo
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new Saml2Demo());
        }
    }
}
