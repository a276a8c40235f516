/*
 * UI tests that run Form1 against the test server. New messages pop up only while the window is
 * inactive and are merged per author. Errors give a maroon popup, and the settings and the online
 * list reach the window.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ctor.libs;
using dravibex.kz_chat;
using Xunit;

public class NotifyTests
{
    static PopupWindow[] Popups()
    {
        return Application.OpenForms.OfType<PopupWindow>().ToArray();
    }

    static string[] Texts(Control control)
    {
        // Lists the child controls in reverse order, which puts a popup's title before its text
        // and the panel's label first.
        return control.Controls.Cast<Control>().Select(c => c.Text).Reverse().ToArray();
    }

    [Fact]
    public void NewMessagesPopUpWhileInactiveAndAClickShowsTheWindow()
    {
        // Popups left by earlier tests would break the Single checks.
        foreach (PopupWindow left in Popups()) left.Close();
        Form1 form;
        using (ChatServer server = new ChatServer())
        {
            server.Use().Settings.MergeChatMessages = true;
            server.Post("chat/post", "ann", "first");
            form = new Form1();
            form.Show();
            // The startup backlog is not announced.
            Assert.Empty(Popups());

            Form other = new Form();
            other.Show();
            // Another active form makes Form1 inactive, which is the condition for notifying.
            other.Activate();
            server.Post("chat/post", "bob", "<b>hi</b> & bye");
            server.Post("chat/post", "bob", "again");
            form.RefreshChat();
            PopupWindow popup = Assert.Single(Popups());
            // Both bob messages share one popup, decoded to the text bob typed.
            Assert.Equal(new[] { "bob", "<b>hi</b> & bye\nagain" }, Texts(popup));
            other.Close();

            form.Hide();
            // OnClick is protected, so reflection raises a click on the popup's first control; the
            // hidden window must then show again.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(popup.Controls[0], new object[] { EventArgs.Empty });
            Assert.True(form.Visible);
            popup.Close();
        }

        // The server is gone, so this refresh fails and the error popup is drawn in maroon.
        form.RefreshChat();
        PopupWindow urgent = Assert.Single(Popups());
        Assert.Equal(Color.Maroon, urgent.Controls[0].ForeColor);
        urgent.Close();
        form.Close();
    }

    [Fact]
    public void SettingsReachTheWindowAndThePanelListsWhoIsOnline()
    {
        using (ChatServer server = new ChatServer())
        {
            ChatSettings settings = server.Use().Settings;
            settings.ShowOnlinePanel = false;
            settings.AlwaysOnTop = false;
            settings.UseFromMinSize = true;
            server.Post("chat/post", "ann", "hi");
            server.Post("visit", "eve");
            Form1 form = new Form1();
            form.Show();
            Control panel = form.Controls.Find("online_panel", true)[0];
            Assert.Equal(new[] { false, false }, new[] { panel.Visible, form.TopMost });
            Assert.Equal(new Size(300, 200), form.MinimumSize);
            // With the panel hidden, the online list is never fetched, so the label is still
            // empty.
            Assert.Equal("", Texts(panel)[0]);

            form.bo.Settings.ShowOnlinePanel = true;
            form.bo.Settings.AlwaysOnTop = true;
            form.bo.Settings.UseFromMinSize = false;
            form.ApplySettings();
            form.RefreshChat();
            Assert.Equal(new[] { true, true }, new[] { panel.Visible, form.TopMost });
            Assert.Equal(Size.Empty, form.MinimumSize);
            // The list is fetched now: two visitors, one of them in chat, with the chat user ann
            // listed before eve.
            Assert.Equal("Всего: 2, в чате: 1", Texts(panel)[0]);
            Assert.Equal(new[] { "ann", "eve" }, ((ListBox)panel.Controls[0]).Items.Cast<string>());
            form.Close();
        }
    }
}
