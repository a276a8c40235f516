/*
 * Shared test helpers plus tests for settings persistence and ranges, the autorun registry value,
 * the update-and-restart sequence and the single-instance handover. Parallel runs are turned off
 * for the whole assembly, because the tests share Form1's settings file, the registry key and the
 * open popups.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ctor.libs;
using dravibex.kz_chat;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProgramTests
{
    internal static string TempDir()
    {
        // A new GUID folder on each call keeps each test's files apart.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// The settings file of Form1, under the run's own application-data folder.
    /// </summary>
    internal static readonly string FormFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dravibex.kz", "settings.xml");

    /// <summary>
    /// Points Form1 at a port where nothing listens.
    /// </summary>
    internal static void FormSettings()
    {
        // Nothing listens on port 1, so the form's refreshes fail at once instead of reaching a
        // real site.
        new dravibex_kz(FormFile).XMLWriteSettings("site", "http://127.0.0.1:1/");
    }

    internal static void WaitFor(Func<bool> done)
    {
        // Up to 100 rounds of 50 ms, about 5 seconds, pumping window messages so that timers and
        // UI events run; it returns without failing, so callers assert afterwards.
        for (int i = 0; i < 100 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
    }

    [Fact]
    public void SettingsKeepTheirRangesAndOutliveTheObject()
    {
        // The sub folder does not exist yet, so the first saved setting has to create it.
        string file = Path.Combine(TempDir(), "sub", "settings.xml");
        ChatSettings s = new dravibex_kz(file).Settings;
        Assert.Equal(new[] { 100, 15, 60, 5000, 0, 200 }, new[] { s.DocumentZoom, s.DelayChatUpdate, s.DelayChatUpdateMinimized, s.PopupTimeout, s.LastRefresh, s.InitialMessageCount });
        Assert.Equal(new[] { true, true, true, true, false, false }, new[] { s.MergeChatMessages, s.PlaySound, s.ShowPopup, s.UseFromMinSize, s.AlwaysOnTop, s.ShowOnlinePanel });

        s.DocumentZoom = 200; s.DelayChatUpdate = 5; s.DelayChatUpdateMinimized = 5000; s.PopupTimeout = -5;
        s.LastRefresh = -1; s.InitialMessageCount = 50; s.ShowPopup = false; s.AlwaysOnTop = true;
        ChatSettings r = new dravibex_kz(file).Settings;
        // Values are clamped: zoom 200 to 170, delay 5 to 10, minimized delay 5000 to 1800,
        // timeout -5 to 0 and LastRefresh -1 to 0, while 50 stays; a new object reads them all
        // back from the file.
        Assert.Equal(new[] { 170, 10, 1800, 0, 0, 50 }, new[] { r.DocumentZoom, r.DelayChatUpdate, r.DelayChatUpdateMinimized, r.PopupTimeout, r.LastRefresh, r.InitialMessageCount });
        Assert.False(r.ShowPopup);
        Assert.True(r.AlwaysOnTop);

        new dravibex_kz(file).XMLWriteSettings("show-popup", "yes");
        // yes is not a valid bool, so reading falls back to the default, true.
        Assert.True(new dravibex_kz(file).Settings.ShowPopup);
    }

    [Fact]
    public void AutorunWritesAndRemovesTheRunValue()
    {
        const string run = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
        // The Run key is created if it is missing, and it is removed afterwards only when this
        // test created it.
        bool made = Registry.CurrentUser.OpenSubKey(run) == null;
        Registry.CurrentUser.CreateSubKey(run).Close();
        try
        {
            ChatSettings s = new dravibex_kz(Path.Combine(TempDir(), "settings.xml")).Settings;
            s.Autorun = true;
            Assert.True(s.Autorun);
            Assert.Equal(typeof(Form1).Assembly.Location, Registry.CurrentUser.OpenSubKey(run).GetValue("dravibex.kz.chat"));
            s.Autorun = false;
            Assert.False(s.Autorun);
            Assert.Null(Registry.CurrentUser.OpenSubKey(run).GetValue("dravibex.kz.chat"));
        }
        finally
        {
            if (made) Registry.CurrentUser.DeleteSubKeyTree(run);
        }
    }

    [Fact]
    public void UpdateIsCopiedThenCleanedAtRestart()
    {
        FormSettings();
        string dir = TempDir(), update = Path.Combine(dir, "update");
        Directory.CreateDirectory(update);
        string exe = typeof(Form1).Assembly.Location;
        File.Copy(exe, Path.Combine(dir, "kz_chat.exe"));
        File.Copy(exe, Path.Combine(update, "kz_chat.exe"));
        File.WriteAllText(Path.Combine(update, "new.txt"), "2");

        // Run from update through mono with do-update, the copy writes update's files into the
        // parent folder, so new.txt appears there.
        Process p = Process.Start("mono", "\"" + Path.Combine(update, "kz_chat.exe") + "\" do-update");
        Assert.True(p.WaitForExit(20000));
        Assert.Equal("2", File.ReadAllText(Path.Combine(dir, "new.txt")));

        p = Process.Start("mono", "\"" + Path.Combine(dir, "kz_chat.exe") + "\" restart");
        // Starting the installed copy with restart should delete update while the program keeps
        // running.
        WaitFor(() => !Directory.Exists(update));
        Assert.False(p.HasExited);
        p.Kill();
        Assert.False(Directory.Exists(update));
    }

    [Fact]
    public void SecondStartShowsTheRunningWindow()
    {
        FormSettings();
        Form1 form = new Form1();
        SingleInstanceClass.form = form;
        form.Show();
        form.Hide();
        string name = Guid.NewGuid().ToString();
        // A fresh name makes this the first instance, which starts listening; the second call
        // finds it, and the hidden form must become visible.
        Assert.False(SingleInstanceClass.CheckForOtherApp(name, new string[0]));
        Thread.Sleep(500); // the listener takes the event when its thread starts; a second start comes later
        Assert.True(SingleInstanceClass.CheckForOtherApp(name, new string[0]));
        WaitFor(() => form.Visible);
        Assert.True(form.Visible);
        form.Close();
    }
}
