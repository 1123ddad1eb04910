/*
 * Acts as an updater: when the form loads, it copies every file beside this executable, except
 * SmartTransfer.exe, into the folder of the program named by the first command-line argument, then
 * starts that program and exits. Any failure shows the exception and exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace SmartTransfer
{
	public partial class SmartTransfer
	{
		[DebuggerNonUserCode()]
		public SmartTransfer()
		{
			Load += SmartTransfer_Load;
			InitializeComponent();
		}

		private void SmartTransfer_Load(object sender, EventArgs e)
		{
			string strProgramPath;
			string strCurDir;
			DirectoryInfo diACTCMSRC;
			FileInfo[] fiLoop;
			try
			{
				// With no argument this index throws, and the catch reports it as an update error.
				strProgramPath = global::SmartTransfer.My.MyProject.Application.CommandLineArgs[0];
				strCurDir = Path.GetDirectoryName(strProgramPath);
				// A bare file name such as "App.exe" gives no directory, so there is no target
				// folder.
				if (Operators.CompareString(strCurDir, string.Empty, false) == 0)
				{
					MessageBox.Show("Error updating SmartUpdater." + "\r\n" + "Please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Application.Exit();
					return;
				}
				diACTCMSRC = new DirectoryInfo(Path.GetDirectoryName(Application.ExecutablePath));
				fiLoop = diACTCMSRC.GetFiles();
				foreach (FileInfo fiLoop2 in fiLoop)
				{
					// Binary compare, so the name must match case exactly to be skipped.
					if (Operators.CompareString(fiLoop2.Name, "SmartTransfer.exe", false) != 0)
					{
						// Overwrites existing files; a locked file throws and leaves the copy half
						// done.
						File.Copy(fiLoop2.FullName, strCurDir + "\\" + fiLoop2.Name, true);
					}
				}
				Process.Start(strProgramPath);
				MessageBox.Show("Smart Updater update completed!", "Smart Updater", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				Application.Exit();
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				MessageBox.Show("Error updating SmartUpdater." + "\r\n" + "Please try again." + "\r\n" + "\r\n" + ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Application.Exit();
				ProjectData.ClearProjectError();
			}
		}
	}
}
