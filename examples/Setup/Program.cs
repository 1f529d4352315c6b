// Stand-in for the setup host: runs CAdlgKey as a custom action with the data /Args=<prefix>.
using System;
using System.Collections;
using System.Configuration.Install;
using addSetup;

/// <summary>
/// Exit codes: 0 for success, 1 when Install throws, 2 for a bad command line; a failed Install
/// runs Rollback and skips Commit.
/// </summary>
static class Program
{
  static int Main(string[] args)
  {
    CAdlgKey installer = new CAdlgKey();
    Hashtable state = new Hashtable();
    // Uninstall takes no prefix, so it runs with a fresh empty state and no Context set.
    if (args.Length == 1 && args[0] == "uninstall")
    {
      installer.Uninstall(state);
      return 0;
    }
    if (args.Length != 2 || args[0] != "install")
    {
      Console.WriteLine("usage: Setup.exe install <prefix> | Setup.exe uninstall");
      return 2;
    }
    installer.Context = new InstallContext();
    // Install reads the prefix from the Args parameter, the form a setup custom action receives it
    // in.
    installer.Context.Parameters["Args"] = args[1];
    try
    {
      installer.Install(state);
    }
    catch (Exception e)
    {
      installer.Rollback(state);
      Console.WriteLine(e.Message);
      return 1;
    }
    installer.Commit(state);
    return 0;
  }
}
