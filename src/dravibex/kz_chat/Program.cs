using System;
using System.Security.Principal;
using System.Windows.Forms;

namespace dravibex.kz_chat
{
    /// <summary>
    /// Only one copy runs per Windows user; a second launch only signals the first one.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form1 form = null;

            WindowsIdentity current = WindowsIdentity.GetCurrent();
            // The user SID is appended so each user on a shared machine gets their own event name
            // and their own instance.
            string SID = String.Empty;
            // Mono has no SID and throws NotImplementedException; the name then goes without it.
            try { SID = (current != null) && (current.User != null) ? current.User.ToString() : String.Empty; }
            catch (NotImplementedException) { }
            string singleAppComEventName = "{9B8299C1-C109-4A67-B1CB-033694F86B66}" + "{" + SID + "}";

            // True means another instance was signalled or an update copy was done, so this
            // process exits without any UI.
            if (SingleInstanceClass.CheckForOtherApp(singleAppComEventName, args)) return;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            form = new Form1();
            // The listener thread brings the form forward only once it is assigned here and its
            // handle is created; a signal before that is dropped.
            SingleInstanceClass.form = form;
            Application.Run(form);
        }
    }
}
