/*
 * Integration tests run CAdlgKey.Install as the setup host does, with the registry redirected to a
 * temp folder. While Install waits on a dialog, a Windows Forms timer hands whatever form is
 * visible to a per-test callback. The Install helper counts the shown forms in m_cShown. It
 * rethrows any failure raised inside the callback after Install returns. Parallel runs are
 * disabled because every test shares that registry folder and the open forms.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using addUtil;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace addSetup.Tests
{
  /// <summary>
  /// Runs CAdlgKey as the setup host does, with a Windows Forms timer playing the user.
  /// </summary>
  public class JobTests
  {
    /// <summary>
    /// This path is exported as the registry location before any test runs, so registry keys become
    /// folders and files here.
    /// </summary>
    private static readonly string s_strRegistry = Path.Combine(Path.GetTempPath(), "addSetup.Tests.registry");
    // the README's stand-in for the host application's installed key
    private static readonly string s_strHostKeyFolder = Path.Combine(s_strRegistry, "LocalMachine", "software", "anvilstudio");
    private const string Refusal = "Requires a valid registration key.";
    /// <summary>
    /// xUnit builds a new instance per test, so the count starts at zero each time.
    /// </summary>
    private int m_cShown;

    static JobTests()
    {
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", s_strRegistry);
    }

    public JobTests()
    {
      // Passing false means a missing subtree raises no error; each test starts with no stored
      // name, key or prefix.
      Registry.LocalMachine.DeleteSubKeyTree(@"Software\AnvilStudio", false);
      // Recreated each time because HostApplicationMissingIsReported deletes it.
      Directory.CreateDirectory(s_strHostKeyFolder);
    }

    private static CAdlgKey Installer(string strPrefix)
    {
      CAdlgKey installer = new CAdlgKey();
      installer.Context = new InstallContext();
      installer.Context.Parameters["Args"] = strPrefix;
      return installer;
    }

    /// <summary>
    /// Calls Install; each time a form shows, user gets it and must close it. Returns what
    /// Install threw.
    /// </summary>
    private Exception Install(string strPrefix, Action<Form> user)
    {
      Exception failure = null;
      // Windows Forms timer ticks run on this thread's message loop, so they fire while a form
      // shown by Install is running.
      Timer timer = new Timer { Interval = 100 };
      timer.Tick += (sender, e) =>
      {
        // No visible form yet means the tick does nothing and waits for the next one.
        Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
        if (form == null)
          return;
        // Stopping keeps another tick from re-entering while the callback still holds the form.
        timer.Stop();
        m_cShown++;
        try
        {
          user(form);
        }
        catch (Exception ex)
        {
          // The failure is kept for after Install returns; cancelling and closing the form lets
          // Install finish.
          failure = ex;
          Click(form, "cmdCancel");
          form.Close();
        }
        timer.Start();
      };
      timer.Start();
      // Record.Exception gives what Install threw, or null when it completed.
      Exception thrown = Record.Exception(() => Installer(strPrefix).Install(new Hashtable()));
      timer.Dispose();
      if (failure != null)
        throw failure;
      return thrown;
    }

    private static void Click(Form form, string strButton)
    {
      Control button = form.Controls[strButton];
      // Missing buttons and hidden forms are skipped, so clicking after the form has closed does
      // nothing.
      if (button != null && form.Visible)
        ((Button)button).PerformClick();
    }

    private static void AssertRefused(Exception thrown)
    {
      // IsType is exact, so a subclass of InstallException fails here.
      Assert.IsType<InstallException>(thrown);
      Assert.Equal(Refusal, thrown.Message);
    }

    private static RegistryKey Key(string strSubkey)
    {
      // CreateSubKey also opens an existing key, so tests use it to seed and to read values.
      return Registry.LocalMachine.CreateSubKey(@"Software\AnvilStudio\" + strSubkey);
    }

    [Theory]
    [InlineData("sheet", "Print-Sheet")]
    [InlineData("cpack1", "Combo Accessory Pack")]
    [InlineData("works", "Anvil Studio Works")]
    public void CancelRefusesAddinOrWholePack(string strPrefix, string strTitle)
    {
      string strPrompt = null;
      AssertRefused(Install(strPrefix, form =>
      {
        strPrompt = form.Controls["labelPrompt"].Text;
        Click(form, "cmdCancel");
      }));
      Assert.Equal(1, m_cShown);
      Assert.Contains("download the " + strTitle + " accessory", strPrompt);
      // Every prefix, packs included, checks the same add-in key: a cancel must store neither key
      // nor prefix there.
      using (RegistryKey reg = Key(@"addins2\Print-Sheet"))
      {
        Assert.Null(reg.GetValue("u3"));
        Assert.Null(reg.GetValue("SetupPrefix"));
      }
    }

    [Fact]
    public void UnknownPrefixRefusedWithoutDialog()
    {
      AssertRefused(Install("nosuch", form => Click(form, "cmdCancel")));
      // Zero forms: an unknown prefix is refused before any dialog opens.
      Assert.Equal(0, m_cShown);
    }

    [Fact]
    public void HostApplicationMissingIsReported()
    {
      Directory.Delete(s_strHostKeyFolder);
      string strMessage = null;
      AssertRefused(Install("sheet", form =>
      {
        // Mono's message box is a form that keeps its text in this field.
        strMessage = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        form.Close();
      }));
      Assert.Equal(1, m_cShown);
      Assert.Contains("needs to be installed", strMessage);
    }

    [Theory]
    [InlineData("addins")]
    [InlineData("addins2")]
    [InlineData(null)]
    public void StoredUserNameFillsAndLocksNameBox(string strSubkey)
    {
      if (strSubkey != null)
        using (RegistryKey reg = Key(strSubkey))
          reg.SetValue("u1", "Test User");
      Install("sheet", form =>
      {
        TextBox textName = (TextBox)form.Controls["textName"];
        // With null no u1 value is seeded, so the name box stays empty and editable.
        Assert.Equal(strSubkey == null ? "" : "Test User", textName.Text);
        Assert.Equal(strSubkey != null, textName.ReadOnly);
        Click(form, "cmdCancel");
      });
      Assert.Equal(1, m_cShown);
    }

    [Fact]
    public void StoredKeyThatDoesNotVerifyStillPrompts()
    {
      using (RegistryKey reg = Key(@"addins2\Print-Sheet"))
      {
        reg.SetValue("u3", AccVerify.StrScramble("G123 4567 ABCD EFGH JKMN"));
        reg.SetValue("SetupPrefix", "sheet");
      }
      AssertRefused(Install("sheet", form => Click(form, "cmdCancel")));
      Assert.Equal(1, m_cShown);
    }

    [Fact]
    public void TypedKeyIsFormatted()
    {
      Install("sheet", form =>
      {
        Control textKey = form.Controls["textKey"];
        // Cleaning uppercases and drops the dash, giving 21 characters; the last is cut, and the
        // remaining 20 are grouped in fours.
        textKey.Text = "g123-4567abcdefghjkmnp";
        Assert.Equal("G123 4567 ABCD EFGH JKMN", textKey.Text);
        // A key with another first letter is cleared, not formatted.
        textKey.Text = "X123";
        Assert.Equal("", textKey.Text);
        Click(form, "cmdCancel");
      });
    }

    [Fact]
    public void WrongKeyShowsMessagesUntilFourthOK()
    {
      AssertRefused(Install("sheet", form =>
      {
        Control textStatus = form.Controls["textStatus"];
        form.Controls["textName"].Text = "Test User";
        form.Controls["textKey"].Text = "G123 4567 ABCD EFGH JKMN";
        Click(form, "cmdOK");
        Assert.True(form.Visible);
        Assert.Contains("do not match", textStatus.Text);
        form.Controls["textKey"].Text = "1234 5678";
        // Editing the key hides the previous status.
        Assert.False(textStatus.Visible);
        Click(form, "cmdOK");
        Assert.Contains("old version", textStatus.Text);
        // The third OK leaves the dialog open; the fourth closes it.
        Click(form, "cmdOK");
        Assert.True(form.Visible);
        Click(form, "cmdOK");
        Assert.False(form.Visible);
      }));
      Assert.Equal(1, m_cShown);
    }

    [Fact]
    public void PhasesAreLogged()
    {
      string strLogPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\AnvilStudioLog.txt";
      // The log is appended to, so only the lines written after cLines are compared.
      int cLines = File.Exists(strLogPath) ? File.ReadAllLines(strLogPath).Length : 0;
      Hashtable state = new Hashtable { { "key", "value" } };
      CAdlgKey installer = Installer("sheet");
      installer.Commit(state);
      installer.Rollback(state);
      installer.Uninstall(state);
      string[] rgstrPhase = { "Commit", "Rollback", "Uninstall" };
      // Each phase writes its name, the state's entry count and then each entry as key=value.
      Assert.Equal(rgstrPhase.SelectMany(s => new[] { s, "Dictionary count=1", "key=value" }), File.ReadAllLines(strLogPath).Skip(cLines));
    }
  }
}
