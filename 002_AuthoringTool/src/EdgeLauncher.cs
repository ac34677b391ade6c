using System.Diagnostics;

namespace AuthoringTool
{
    /// <summary>
    /// Opens Edge on Windows 10 through its "microsoft-edge:" protocol, which the shell hands to
    /// the installed Edge.
    /// </summary>
    public static class EdgeLauncher
    {
        public static void Launch(params string[] args)
        {
            Process.Start(new ProcessStartInfo("microsoft-edge:" + string.Join(" ", args)) { UseShellExecute = true });
        }
    }
}
