using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

using ctor.libs;

namespace dravibex.kz_chat
{
    public static class SingleInstanceClass
    {
        // The singleAppComEventName string is used to signal between instances to signal an attempt to start
        static string SingleAppComEventName = null;

        // This thread listens for other instances attempting to start
        static BackgroundWorker singleAppComThread = null;
        static EventWaitHandle threadComEvent = null;

        //Form1 object
        public static Form1 form;

        static private void Cleanup()
        {
            if (singleAppComThread != null)
            {
                singleAppComThread.CancelAsync();
            }

            if (threadComEvent != null)
            {
                threadComEvent.Close();
            }
        }

        /// <summary>
        /// Its finalizer cancels the listener and closes the event when the static reference is
        /// collected at process shutdown.
        /// </summary>
        private class CleanupCode
        {
            ~CleanupCode()
            {
                Cleanup();
            }
        }
        private static CleanupCode cleanupCode = null;

        public static bool CheckForOtherApp(string uniqueName, string[] args)
        {
            string action_for_app = "";
            if(args.GetLength(0) > 0)
            {
                action_for_app = args[0];
            }

            SingleAppComEventName = uniqueName;

            // Check if another instance is already running
            try
            {
                // Throws when no instance owns the event; the empty catch below treats that as
                // "none running" and continues startup.
                threadComEvent = EventWaitHandle.OpenExisting(SingleAppComEventName);

                // Update and restart launches keep reopening the event until the running instance
                // is gone; OpenExisting then throws and control falls through to the catch.
                if (action_for_app == "do-update" || action_for_app == "restart")
                {
                    // Wait until the running instance has released its event
                    while (true)
                    {
                        threadComEvent.Close();
                        threadComEvent = EventWaitHandle.OpenExisting(SingleAppComEventName);
                    }
                }

                // Signal existing instance of an attempt to start.
                threadComEvent.Set();
                threadComEvent.Close();

                return true;
            }
            catch { }

            if(action_for_app != "")
            {
                // Reached only when no instance holds the event, so the files are not in use while
                // they are copied.
                if(action_for_app == "do-update")
                {
                    // Если в argv есть параметр "do-update" то просто копируем загруженные файлы и выходим
                    dravibex_kz.copy_updated();
                    return true;
                }
                else
                {
                    if(action_for_app == "restart")
                    {
                        dravibex_kz.CleanAfterUpdate();
                    }
                }
            }

            // Register for inter-app communication to detect other instances trying to start
            threadComEvent = new EventWaitHandle(false, EventResetMode.AutoReset, SingleAppComEventName);
            cleanupCode = new CleanupCode();

            // Start thread for inter-app communication
            CreateInterAppComThread();

            return false;
        }

        // Start thread for inter-app communication
        static private void CreateInterAppComThread()
        {
            singleAppComThread = new BackgroundWorker();
            singleAppComThread.WorkerReportsProgress = false;
            singleAppComThread.WorkerSupportsCancellation = true;
            singleAppComThread.DoWork += new DoWorkEventHandler(singleAppComThread_DoWork);
            singleAppComThread.RunWorkerAsync();
        }

        // Thread for inter-app communication
        static void singleAppComThread_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            WaitHandle[] waitHandles = new WaitHandle[] { threadComEvent };

            // Loop until worker thread is cancelled
            while (!worker.CancellationPending)
            {
                // The one-second timeout lets the loop check CancellationPending regularly; a
                // result of 0 means the event was signalled. A signal before the form is assigned
                // and its handle created is dropped, as the form is being shown then anyway.
                if (WaitHandle.WaitAny(waitHandles, 1000) == 0 && form != null && form.IsHandleCreated)
                {
                    form.Invoke(new Action(() => { form.ShowForm(); }));
                }
            }
        }
    }
}
