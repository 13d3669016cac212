// Stand-in for the host application's message box, from CsLib, the outside helper library, which is
// not to be had here. It writes the message to standard error.
namespace CsLib
{
    using System;

    public static class GvMessageBox
    {
        public static void NotifyUserOfError(string summary, string details, string caption, Exception exception, object owner, int seconds)
        {
            Console.Error.WriteLine(caption + ": " + summary + " " + details);
        }
    }
}
