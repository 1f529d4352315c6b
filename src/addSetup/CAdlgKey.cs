/*
 * Adds a registration key check to the install: Install runs the base installer first, logs the
 * saved state, then shows a key dialog owned by the current foreground window. If the dialog
 * returns false, Install throws and the installation fails. Commit, Rollback and Uninstall only
 * log the saved state before passing it to the base installer. Every log line is appended to a
 * text file on the desktop.
 */
using System;
using System.Configuration.Install;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;
using System.IO;

namespace addSetup
{
	[RunInstaller (true)]
	public class CAdlgKey : Installer
	{
		private void LogEntry(string strLine)
		{
			string strLogPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + "\\AnvilStudioLog.txt";
			// Any failure to open or write the log is swallowed, so logging can never abort an
			// install step.
			try
			{
				StreamWriter strmLog = File.AppendText(strLogPath);
				strmLog.WriteLine(strLine);
				strmLog.Close();
			}
			catch(Exception) {}
		}
		private void LogDictionary(IDictionary dict)
		{
			LogEntry("Dictionary count=" + dict.Count);
			IDictionaryEnumerator rEnum = dict.GetEnumerator();
			while(rEnum.MoveNext())
			{
				LogEntry(rEnum.Key + "=" + rEnum.Value);
			}
		}

  		[SecurityPermission (SecurityAction.Demand)]
  		public override void Install (IDictionary stateSaver)
  		{
			LogEntry("Install");
    		base.Install (stateSaver);
			LogEntry("base succeeded");
			LogDictionary(stateSaver);
			// The "Args" parameter is passed unchanged to the dialog, and can be null when the
			// setup did not supply it.
			string strSetupPrefixArg = Context.Parameters["Args"];
			IWin32Window win = ForegroundWindow.Instance;
			DlgKey dlg = new DlgKey();

			if(!dlg.ShowDlg(win,strSetupPrefixArg,stateSaver))
    			throw new InstallException("Requires a valid registration key.");
  		}

  		public override void Commit (IDictionary savedState)
  		{
			LogEntry("Commit");
			LogDictionary(savedState);
    		base.Commit (savedState);
  		}

  		public override void Rollback (IDictionary savedState)
  		{
			LogEntry("Rollback");
			LogDictionary(savedState);
    		base.Rollback (savedState);
  		}

  		public override void Uninstall (IDictionary savedState)
  		{
			LogEntry("Uninstall");
			LogDictionary(savedState);
    		base.Uninstall (savedState);
  		}
	}
}
