/*
 * Asks for and checks add-in registration keys during setup, and stores the keys it accepts in the
 * local-machine registry. ShowDlg turns the setup prefix argument into one add-in index, a pack
 * bitmask or both. It opens the registry keys under the 64-bit view and looks up the user name in
 * several places. For each selected add-in it then reads the stored key and prefix and checks them
 * through LogState, showing this form modally only when they fail. The OK handler checks typed
 * input through the same LogState, and fields carry the name, keys and prefixes between these
 * calls while an optional log records every step.
 */
using System;
using System.Collections.Generic;
using System.IO; // for StreamWriter
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;
using addUtil;

namespace addSetup
{
  public class DlgKey : Form
  {
    private Button cmdOK;
    private Button cmdCancel;
    private TextBox textStatus;
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Set by Cancel, or by OK after too many failed tries; ShowDlg reads it after ShowDialog
    /// returns and then stops with false.
    /// </summary>
    private bool m_fCancel;
    /// <summary>
    /// Holds the unscrambled key for the add-in being processed; it is cleared whenever its prefix
    /// is missing or verification fails.
    /// </summary>
    private string m_strKeyFromReg;
    private string m_strSetupPrefixArg; // what is passed as a command line argument
    private string m_strSetupPrefixFromReg;

    /// <summary>
    /// Filled by LogState from the typed key when there is one, otherwise from the registry pair;
    /// these are the values ShowDlg writes back.
    /// </summary>
    private string m_strKeyVerified;
    private string m_strSetupPrefixVerified;

    /// <summary>
    /// Pack bits are ORed into s_rgAddinPack; an add-in is selected when its entry shares a bit
    /// with the pack chosen by the prefix argument.
    /// </summary>
    private const int PART_OF_PACK_Works = 0x01;
    private const int PART_OF_PACK_CPack1 = 0x02;
    private const int PART_OF_PACK_CPack2 = 0x04;
    private const int PART_OF_PACK_PMix = 0x08;

    /// <summary>
    /// Status codes passed to UpdateStatus to pick which message the status box shows.
    /// </summary>
    private const int MSGSTATUS_Clear = 0;
    private const int MSGSTATUS_KeyMismatch = 1;
    private const int MSGSTATUS_OldVersionKey = 2;

    // keep in sync with ckm_UsrAcc.h m_rgAccState
    private static string[] s_rgAddinPrefix =
    {
      "copyme", // ckm_acc_CopyMe
      "exer1", // ckm_acc_Exer1
      "maudio", // ckm_acc_MAud
      "maudio2", // ckm_acc_MAud2
      "msetup", // ckm_acc_MSetup
      "mview", // ckm_acc_MView
      "pmix", // ckm_acc_PMix
      "sheet", // ckm_acc_Sheet
      "tools1" // ckm_acc_Tools1
    };

    /// <summary>
    /// Used as the loop bound for the three parallel tables, so it must match their length.
    /// </summary>
    private const int CADDINS = 9; // size of prefix array

    /// <summary>
    /// These names are shown to the user and are also the subkey names under addins and addins2.
    /// </summary>
    private static string[] s_rgAddinName =
    {
      "Copy-Me", // ckm_acc_CopyMe
      "Exercises", // ckm_acc_Exer1
      "Multi-Audio", // ckm_acc_MAud
      "Multi-Audio 8/16", // ckm_acc_MAud2
      "MIDI Setup", // ckm_acc_MSetup
      "Multi-View", // ckm_acc_MView
      "Pro-Mix", // ckm_acc_PMix
      "Print-Sheet", // ckm_acc_Sheet
      "Performance Toolpack 1" // ckm_acc_Tools1
    };
    // the addins that are in each of the packs
    // keep in synch with ckm_UsrAcc.h m_rgaccinPackContents
    private static byte[] s_rgAddinPack =
    {
      (PART_OF_PACK_Works | PART_OF_PACK_CPack1), // ckm_acc_CopyMe
      (PART_OF_PACK_Works | PART_OF_PACK_CPack1), // ckm_acc_Exer1
      (PART_OF_PACK_Works | PART_OF_PACK_CPack1), // ckm_acc_MAud
      (PART_OF_PACK_Works | PART_OF_PACK_CPack2), // ckm_acc_MAud2
      (PART_OF_PACK_Works | PART_OF_PACK_CPack1 | PART_OF_PACK_CPack2 | PART_OF_PACK_PMix), // ckm_acc_MSetup
      (PART_OF_PACK_Works | PART_OF_PACK_CPack1 | PART_OF_PACK_CPack2), // ckm_acc_MView
      (PART_OF_PACK_Works | PART_OF_PACK_CPack1 | PART_OF_PACK_CPack2 | PART_OF_PACK_PMix), // ckm_acc_PMix
      (PART_OF_PACK_Works), // ckm_acc_Sheet
      (PART_OF_PACK_Works | PART_OF_PACK_CPack1 | PART_OF_PACK_CPack2) // ckm_acc_Tools1
    };

    // AnvilStudio registry key containing names of the values we set/get...
    private static string SZ_RegUserName = "u1";

    private static string SZ_AddinPassword = "u3"; // appl key
    private static string SZ_SetupPrefix = "SetupPrefix"; // appl key

    private string m_strUserName = "";
    /// <summary>
    /// Once the user has typed a key, LogState prefers it over registry values for every remaining
    /// add-in in the same ShowDlg call.
    /// </summary>
    private string m_strKeyTyped = "";
    private Label labelPrompt;
    private TextBox textKey;
    private Label label1;
    private Label label2;
    private TextBox textName;
    // characters used in formatting registration key is Base32, not using characters
    //  that look like numbers or vowels...
    private static string s_strBase32 = "123456789ABCDEFGHJKLMNPRSTUVWXYZ";
    private static char[] s_rgcBase32 = s_strBase32.ToCharArray();
    /// <summary>
    /// Kept so ReportCantOpenAnvilStudioKey can probe the same base key again.
    /// </summary>
    private RegistryKey m_regLocal64;
    private bool m_fRunningAsAdmin;
    /// <summary>
    /// Counts failed OK presses over the whole ShowDlg call, including presses made during prompts
    /// for other add-ins; reset at its start.
    /// </summary>
    private int m_cTries;
    /// <summary>
    /// Stays null when the log file cannot be opened, and LogEntry then writes nothing.
    /// </summary>
    private StreamWriter m_strmLog = null;

    public DlgKey()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Returns true only after every selected add-in has passed verification, either from the
    /// registry or through the prompt, and all needed registry writes succeeded. An unknown prefix,
    /// an unopenable key, Cancel or a failed write returns false. stateSaver is only logged.
    /// </summary>
    public bool ShowDlg(IWin32Window iwin32, string strSetupPrefixArg, System.Collections.IDictionary stateSaver)
    {
      bool fRetVal = false;

      RegistryKey regkeyAnvil = null;
      RegistryKey regAddins1 = null; // Anvil_Studio/addins
      RegistryKey regAddins2 = null; // Anvil_Studio/addins2
      RegistryKey regkeyAddins2Other6432 = null;

      m_cTries = 0;
      string LogFile = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\AnvilStudioLog.txt";
      // the log file is optional, so ignore the exception if it can't be opened...
      try
      {
        m_strmLog = File.AppendText(LogFile);
      }
      catch (Exception)
      {
      }

      // The result is only logged here.
      m_fRunningAsAdmin = IsRunningAsAdmin();

      bool fCreate = false;
      // fCreate is false, so fWritable is true and the keys below are opened for writing; !fCreate
      // passed later is likewise true.
      bool fWritable = !fCreate;

      LogEntry(DateTime.Now.ToString() + "," + strSetupPrefixArg + "," + m_fRunningAsAdmin);
      if (stateSaver != null)
      {
        LogEntry("Dictionary count=" + stateSaver.Count);
        foreach (System.Collections.DictionaryEntry de in stateSaver)
        {
          LogEntry(de.Key + "=" + de.Value);
        }
      }

      // Must run before any LogState call, since that call verifies through AccVerify.
      AccVerify.RsaInit();

      m_strSetupPrefixArg = strSetupPrefixArg.ToLower();
      // Example: "cpack2" gives bitmask 0x04, which selects Multi-Audio 8/16, MIDI Setup,
      // Multi-View, Pro-Mix and Performance Toolpack 1.
      int iPackBitmask = 0;
      if (m_strSetupPrefixArg == "works")
        iPackBitmask = PART_OF_PACK_Works;
      if (m_strSetupPrefixArg == "cpack1")
        iPackBitmask = PART_OF_PACK_CPack1;
      if (m_strSetupPrefixArg == "cpack2")
        iPackBitmask = PART_OF_PACK_CPack2;
      if (m_strSetupPrefixArg == "pmix")
        iPackBitmask = PART_OF_PACK_PMix;

      // iAddinCur stops at the matching prefix or ends at CADDINS; "pmix" matches index 6 and also
      // sets bitmask 0x08, selecting both MIDI Setup and Pro-Mix.
      int iAddinCur;
      for (iAddinCur = 0; iAddinCur < CADDINS; iAddinCur++)
        if (s_rgAddinPrefix[iAddinCur] == m_strSetupPrefixArg)
          break;

      if (iAddinCur >= CADDINS && iPackBitmask == 0)
      {
        LogEntry("ex9");
        goto Exit;
      }

      // Open Anvil_Studio key in the 64-bit registry view...
      m_regLocal64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
      LogRegKey("regLocal64", m_regLocal64);
      if (m_regLocal64 != null)
        regkeyAnvil = m_regLocal64.OpenSubKey(@"Software\AnvilStudio\", fWritable);

      // Registry.LocalMachine uses the process's default view, which can differ from the 64-bit
      // view above; the key opened here is only a read-only fallback for the user name.
      if (System.Environment.Is64BitOperatingSystem)
        regkeyAddins2Other6432 = RegOpen(Registry.LocalMachine, @"software\AnvilStudio\addins2", false/* fWritable */, false/* fCreate */);

      LogRegKey("regkeyAnvil", regkeyAnvil);
      LogRegKey("regkeyAddins2Other6432", regkeyAddins2Other6432);

      if (regkeyAnvil == null)
      {
        ReportCantOpenAnvilStudioKey();
      }
      else
      {
        // Open Addins key, which lives in the Anvil_Studio key...
        regAddins1 = RegOpen(regkeyAnvil, "addins", false/*fWritable*/, false/*fCreate*/);
        LogRegKey("regkeyAddins1", regAddins1);

        // The addins2 key is created if absent; every value this method writes goes under it.
        regAddins2 = RegOpen(regkeyAnvil, "addins2", fWritable, true/*fCreate*/);
        LogRegKey("regkeyAddins2", regAddins2);
        if (regAddins2 == null)
        {
          ReportCantOpenAnvilStudioKey();
        }
        else
        {
          m_strUserName = (string)regAddins2.GetValue(SZ_RegUserName);
          LogEntry("user from addins2:" + m_strUserName);

          // Captured before the fallbacks, so a name found only in older locations, or typed by
          // the user, still gets written to addins2 at the end.
          bool fStoreUserName = string.IsNullOrEmpty(m_strUserName);
          if (string.IsNullOrEmpty(m_strUserName) && regAddins1 != null)
          {
            m_strUserName = (string)regAddins1.GetValue(SZ_RegUserName);
            LogEntry("user from addins1:" + m_strUserName);
          }

          if (string.IsNullOrEmpty(m_strUserName) && regkeyAddins2Other6432 != null)
          {
            m_strUserName = (string)regkeyAddins2Other6432.GetValue(SZ_RegUserName);
            LogEntry("user from other 32/64:" + m_strUserName);
          }

          // A name found in the registry locks the name box and moves focus to the key box.
          bool fPredef = !string.IsNullOrEmpty(m_strUserName);
          if (fPredef)
            textKey.Focus();
          else
            m_strUserName = "";

          for (int iAddin = 0; iAddin < CADDINS; iAddin++)
          {
            // process individual add-in or a whole pack...
            if (iAddin == iAddinCur || (iPackBitmask & s_rgAddinPack[iAddin]) != 0x00)
            {
              string strAddinName = s_rgAddinName[iAddin];

              string strAddinTitleToDisplay = strAddinName;
              bool fClearStateFromRegistry = false;
              // Only "works" and "cpack1" replace the title; every other prefix shows the add-in's
              // own name.
              if (m_strSetupPrefixArg == "works")
                strAddinTitleToDisplay = "Anvil Studio Works";
              else if (m_strSetupPrefixArg == "cpack1")
                strAddinTitleToDisplay = "Combo Accessory Pack";

              LogEntry("Addin=" + m_strSetupPrefixArg + "," + strAddinName);
              // Open a key per addin, so can check for key value and new install...
              RegistryKey regkeyAddinCur = RegOpen(regAddins2, strAddinName, fWritable, !fCreate/*fCreate*/);

              LogRegKey("regkeyAddin2", regkeyAddinCur);
              if (regkeyAddinCur == null)
                goto Exit;

              // this looks funny, but it is for upgrades...
              RegistryKey regkeyAddin1 = null;
              if (regAddins1 != null)
              {
                regkeyAddin1 = RegOpen(regAddins1, strAddinName, false/* fWritable */, false/* fCreate */);
                LogRegKey("regkeyAddin1", regkeyAddin1);
              }

              // key
              m_strKeyFromReg = (string)regkeyAddinCur.GetValue(SZ_AddinPassword);
              // A missing key forces the verified values to be written back after checking.
              if (string.IsNullOrEmpty(m_strKeyFromReg))
                fClearStateFromRegistry = true;

              if (!string.IsNullOrEmpty(m_strKeyFromReg))
                m_strKeyFromReg = AccVerify.StrUnscramble(m_strKeyFromReg);

              // setup prefix
              m_strSetupPrefixFromReg = (string)regkeyAddinCur.GetValue(SZ_SetupPrefix);

              // First check, on the raw registry pair, or on a key typed earlier in this call. If
              // it fails, both values are cleared so the fallback below can still take the prefix
              // from the older key.
              if (!LogState())
              {
                m_strKeyFromReg = "";
                m_strSetupPrefixFromReg = "";
              }

              // if can't read the prefix, decide what to report...
              if (string.IsNullOrEmpty(m_strSetupPrefixFromReg))
              {
                fClearStateFromRegistry = true;
                if (regkeyAddin1 != null)
                  m_strSetupPrefixFromReg = (string)regkeyAddin1.GetValue(SZ_SetupPrefix);
              }

              if (!string.IsNullOrEmpty(m_strKeyFromReg) || !string.IsNullOrEmpty(m_strSetupPrefixFromReg))
              {
                LogEntry("KeyCur=" + (string.IsNullOrEmpty(m_strKeyFromReg) ? "" : "***") + "," + m_strSetupPrefixFromReg);
              }

              // if either string is missing from the registry, clean the setstates from this addin...
              if (string.IsNullOrEmpty(m_strKeyFromReg) || string.IsNullOrEmpty(m_strSetupPrefixFromReg))
              {
                m_strKeyFromReg = "";
                m_strSetupPrefixFromReg = "";
              }

              // Second check; only a failure here shows the form. A key typed for an earlier
              // add-in of a pack is checked against the prefix argument, so it can satisfy the
              // rest of the pack without another prompt.
              if (!LogState())
              {
                LogEntry("prompt");
                m_strKeyFromReg = "";
                m_strSetupPrefixFromReg = "";

                labelPrompt.Text = "Please enter your name and key exactly as they appear in the email you received that described how to download the " + strAddinTitleToDisplay + " accessory.";

                textName.Text = m_strUserName;
                textName.Enabled = !fPredef; // was causing shift-click to highlight it
                textName.ReadOnly = fPredef;

                m_fCancel = false;
                // Blocks until cmdOK_Click or cmdCancel_Click hides the form.
                ShowDialog(iwin32);
                if (m_fCancel)
                {
                  LogEntry("cancel");
                  goto Exit;
                }
              }

              LogEntry("keyNew=" + (string.IsNullOrEmpty(m_strKeyVerified) ? "" : "***") + "," + m_strSetupPrefixVerified);

              // update the registry entry to the new key...
              if (fClearStateFromRegistry)
              {
                try
                {
                  regkeyAddinCur.SetValue(SZ_SetupPrefix, m_strSetupPrefixVerified);
                  regkeyAddinCur.SetValue(SZ_AddinPassword, AccVerify.StrScramble(m_strKeyVerified));
                }
                catch (Exception)
                {
                  goto Exit;

                }
              }

              if (regkeyAddin1 != null)
                regkeyAddin1.Close();

              if (regkeyAddinCur != null)
                regkeyAddinCur.Close();
            }
          }

          // if Anvil Studio didn't know the name, store it now...
          if (fStoreUserName)
          {
            try
            {
              regAddins2.SetValue(SZ_RegUserName, m_strUserName);
            }
            catch (Exception)
            {
              goto Exit;
            }
          }

          // success if we get here
          if (m_strmLog != null)
          {
            m_strmLog.Close();
            File.Delete(LogFile);
          }

          fRetVal = true;
        }
      }

    // Both the success path and every failure jump reach here, so the shared keys are closed in
    // one place.
    Exit:
      if (regAddins1 != null)
        regAddins1.Close();
      if (regAddins2 != null)
        regAddins2.Close();
      if (regkeyAnvil != null)
        regkeyAnvil.Close();

      return fRetVal;
    }

    /// <summary>
    /// Picks the key source: a typed key is paired with the prefix argument, and a registry key
    /// with the registry prefix. It builds the license source from the user name, a fixed string
    /// and that prefix, then returns whether AccVerify accepts the key for it.
    /// </summary>
    private bool LogState()
    {
      // if the key was entered manually, ignore the info in the registry...
      if (!string.IsNullOrEmpty(m_strKeyTyped))
      {
        m_strKeyVerified = m_strKeyTyped;
        m_strSetupPrefixVerified = m_strSetupPrefixArg;
      }
      else
      {
        m_strKeyVerified = m_strKeyFromReg;
        m_strSetupPrefixVerified = m_strSetupPrefixFromReg;
      }

      // A prefix absent from the registry arrives as null and is turned into an empty string
      // before the license source is built.
      if (m_strSetupPrefixVerified == null)
        m_strSetupPrefixVerified = "";

      string strLicenseSrc = AccVerify.StrLicenseSrc(m_strUserName, "Addin Manager (c) 2010 by RalveVo", m_strSetupPrefixVerified);

      LogEntry("Ver=" + strLicenseSrc + "," + (string.IsNullOrEmpty(m_strKeyVerified) ? "" : "***"));
      return AccVerify.VerifyLicenseKey(strLicenseSrc, m_strKeyVerified, m_strmLog);
    }

    /// <summary>
    /// On success the form hides and ShowDlg continues. Failed presses 1 to 3 show a message and
    /// keep the form open. On the 4th failed press the handler sets m_fCancel and falls through to
    /// Hide, so ShowDlg returns false.
    /// </summary>
    private void cmdOK_Click(object sender, EventArgs e)
    {
      int iMsg = MSGSTATUS_Clear;

      m_strUserName = textName.Text;
      m_strKeyTyped = textKey.Text;

      if (!LogState())
      {
        if (++m_cTries > 3)
          m_fCancel = true;
        else
        {
          iMsg = MSGSTATUS_KeyMismatch;
          // Any nonempty typed key whose first character is not G gets the old-version message
          // instead of the mismatch message.
          if (!string.IsNullOrEmpty(m_strKeyTyped) && m_strKeyTyped.Substring(0, 1).ToUpper() != "G")
            iMsg = MSGSTATUS_OldVersionKey;
          UpdateStatus(iMsg);
          return;
        }
      }

      Hide();
    }

    /// <summary>
    /// Probes the key read-only. If even that fails, it reports the 64-bit application as missing;
    /// otherwise it assumes the failure came from needing write access.
    /// </summary>
    private void ReportCantOpenAnvilStudioKey()
    {
      RegistryKey reg;
      string strMsg = "This program needs to be run in administrator mode.";
      // NOTE: this check is not always accurate because opening the key may be failing
      // for some other reason (e.g. insufficient privileges to open the software key)

      reg = m_regLocal64.OpenSubKey(@"Software\AnvilStudio\", false/* fWritable */);
      LogRegKey("regkeyAnvilTest", reg);
      if (reg == null)
      {
        strMsg = "The 64-bit version of Anvil Studio needs to be installed before this accessory can be installed.";
        LogEntry("64-bit AS not installed");
      }
      System.Windows.Forms.MessageBox.Show(strMsg);
    }

    private void cmdCancel_Click(object sender, EventArgs e)
    {
      // The button's DialogResult is Cancel as well, but only this flag tells ShowDlg to stop.
      m_fCancel = true;
      Hide();
    }

    private void LogEntry(string strLine)
    {
      if (m_strmLog != null)
      {
        m_strmLog.WriteLine(strLine);
        // Flushing every line keeps the log complete even if setup ends abruptly.
        m_strmLog.Flush();
      }
    }
    /// <summary>
    /// Logs the key's path, or "null" when the open failed, to show which registry step broke.
    /// </summary>
    private void LogRegKey(string name, RegistryKey reg)
    {
      string str = name + ": ";

      if (reg == null)
        str += "null";
      else
        str += reg.ToString();

      LogEntry(str);
    }

    /// <summary>
    /// MSGSTATUS_Clear gives an empty string, which also hides the status box.
    /// </summary>
    private void UpdateStatus(int iMsg)
    {
      string str = "";
      if (iMsg == MSGSTATUS_OldVersionKey)
        str = "Your Registration Key is for an old version of Anvil Studio.\r\nPlease email us at support@vendor.example for a free new registration key.";
      else if (iMsg == MSGSTATUS_KeyMismatch)
        str = "Your Name or Registration Key do not match the instructions you received by email.\r\nPlease try again, or press Cancel to use Anvil Studio without the optional accessory.\r\nPlease email us at support@vendor.example if you need a copy of your registration key.";


      textStatus.Text = str;
      textStatus.Visible = !string.IsNullOrEmpty(str);
    }

    private void textKey_TextChanged(object sender, EventArgs e)
    {
      //reformat the key while the user is typing it in...
      int iSelectStart = textKey.SelectionStart;
      // The caret position goes in by ref so it can be moved past the spaces FormatKey inserts.
      textKey.Text = FormatKey(textKey.Text, ref iSelectStart);

      textKey.SelectionStart = iSelectStart;

      // clear the error message if they change the text...
      UpdateStatus(MSGSTATUS_Clear);
    }

    /// <summary>
    /// Returns the key in space-separated groups of four, dropping spaces, dashes and characters
    /// outside s_strBase32 after the first. Example: "g12345678" becomes "G123 4567 8". Output
    /// stops at 24 characters, which is 20 key characters plus 4 spaces. A first character outside
    /// 0 to 9 or A to G yields an empty string.
    /// </summary>
    private string FormatKey(string strKey, ref int iSelectIn)
    {
      int iSelect = iSelectIn;

      // break the incoming key into 4 character groups (for legibility and transcription),
      //  ignoring non-key characters
      //  and reporting the selection position in the new string
      string strKeyNew = "";

      if (!string.IsNullOrEmpty(strKey))
      {
        char[] rgch = strKey.ToUpper().ToCharArray();
        // reformatting the first character damages two-key entry because the count of
        //  characters that make up a key is exceeded after reformatting...
        if (((rgch[0] >= '0') && (rgch[0] <= '9')) || ((rgch[0] >= 'A') && (rgch[0] <= 'G')))
        {

          strKeyNew += rgch[0];
          int cchOut = 1;
          for (int icchIn = 1; icchIn < rgch.Length; icchIn++)
          {
            char ch = rgch[icchIn];
            switch (ch)
            {
              case ' ':
              case '-':
                continue;
            }

            if (s_strBase32.IndexOf(ch) >= 0)
            {

              // after 4 output characters, or at each 5 character group boundary, insert a space...
              if (cchOut == 4 || strKeyNew.Length % 5 == 4)
              {
                strKeyNew += ' ';
                cchOut++;
              }

              strKeyNew += ch;
              cchOut++;

              if (cchOut >= 20 + 4)
                break;

              // "-1" is backing up from cursor (i.e. selection) position,
              //  because you can't move the insertion point between the spaces which are about to be
              //  inserted...
              if (icchIn == (iSelectIn - 1))
                iSelect = cchOut;
            }
          }
        }
      }
      iSelectIn = iSelect;
      return (strKeyNew);
    } // FormatKey
    #region RegistryAccessors

    /// <summary>
    /// Returns null instead of throwing when access is denied. It creates the subkey only when
    /// fCreate is set and the open returned null.
    /// </summary>
    RegistryKey RegOpen(RegistryKey regkey, string strSubkey, bool fWritable, bool fCreate)
    {
      RegistryKey rkeyRoot = null;

      try
      {
        rkeyRoot = regkey.OpenSubKey(strSubkey, fWritable);
        // write to the registry here if we need to...
        if (rkeyRoot == null)
        {
          if (fCreate)
            rkeyRoot = regkey.CreateSubKey(strSubkey);
        }
      }
      catch (Exception)
      { // catch any security errors if we don't have permission to open these keys...
        rkeyRoot = null;
      }
      return rkeyRoot;
    }

    #endregion

    // some exceptions are ok because of Windows Registry permissions. also some keys
    //  might be missing...
    private bool IsRunningAsAdmin()
    {
      bool fRetVal = false;
      string sz = "software";

      RegistryKey regkeyRoot = RegOpen(Registry.LocalMachine, sz, true, true);
      if (regkeyRoot != null)
      {
        fRetVal = true;
        regkeyRoot.Close();
      }
      return fRetVal;
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Releases designer components before the base form disposes.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }


    /// <summary>
    /// Sets up the controls and wires the event handlers. AcceptButton lets Enter press OK, and
    /// ControlBox is false so the form can only close through its buttons. textStatus starts hidden
    /// until UpdateStatus shows a message.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgKey));
      this.labelPrompt = new System.Windows.Forms.Label();
      this.textKey = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.textName = new System.Windows.Forms.TextBox();
      this.cmdOK = new System.Windows.Forms.Button();
      this.cmdCancel = new System.Windows.Forms.Button();
      this.textStatus = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // labelPrompt
      // 
      this.labelPrompt.Location = new System.Drawing.Point(11, 15);
      this.labelPrompt.Name = "labelPrompt";
      this.labelPrompt.Size = new System.Drawing.Size(360, 46);
      this.labelPrompt.TabIndex = 8;
      // 
      // textKey
      // 
      this.textKey.Location = new System.Drawing.Point(41, 143);
      this.textKey.Name = "textKey";
      this.textKey.Size = new System.Drawing.Size(428, 20);
      this.textKey.TabIndex = 1;
      this.textKey.Tag = "0";
      this.textKey.TextChanged += new System.EventHandler(this.textKey_TextChanged);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(12, 120);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(87, 13);
      this.label1.TabIndex = 10;
      this.label1.Text = "Registration Key:";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(12, 61);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(63, 13);
      this.label2.TabIndex = 9;
      this.label2.Text = "Your Name:";
      // 
      // textName
      // 
      this.textName.Location = new System.Drawing.Point(39, 86);
      this.textName.Name = "textName";
      this.textName.Size = new System.Drawing.Size(430, 20);
      this.textName.TabIndex = 0;
      // 
      // cmdOK
      // 
      this.cmdOK.Location = new System.Drawing.Point(325, 256);
      this.cmdOK.Name = "cmdOK";
      this.cmdOK.Size = new System.Drawing.Size(69, 25);
      this.cmdOK.TabIndex = 6;
      this.cmdOK.Text = "OK";
      this.cmdOK.UseVisualStyleBackColor = true;
      this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
      // 
      // cmdCancel
      // 
      this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cmdCancel.Location = new System.Drawing.Point(400, 256);
      this.cmdCancel.Name = "cmdCancel";
      this.cmdCancel.Size = new System.Drawing.Size(69, 25);
      this.cmdCancel.TabIndex = 7;
      this.cmdCancel.Text = "Cancel";
      this.cmdCancel.UseVisualStyleBackColor = true;
      this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
      // 
      // textStatus
      // 
      this.textStatus.Location = new System.Drawing.Point(39, 183);
      this.textStatus.Multiline = true;
      this.textStatus.Name = "textStatus";
      this.textStatus.ReadOnly = true;
      this.textStatus.Size = new System.Drawing.Size(430, 67);
      this.textStatus.TabIndex = 5;
      this.textStatus.Visible = false;
      // 
      // DlgKey
      // 
      this.AcceptButton = this.cmdOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cmdCancel;
      this.ClientSize = new System.Drawing.Size(481, 293);
      this.ControlBox = false;
      this.Controls.Add(this.textStatus);
      this.Controls.Add(this.cmdCancel);
      this.Controls.Add(this.cmdOK);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.textName);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.textKey);
      this.Controls.Add(this.labelPrompt);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "DlgKey";
      this.Text = "Registration Key";
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
