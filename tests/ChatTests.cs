/*
 * Integration tests that start a Python test chat server for each test, point a dravibex_kz
 * settings file at it and post messages or visits over HTTP. They check that fetched messages keep
 * their fields and arrive once, and that LastRefresh advances. They also cover how site errors and
 * reversed replies are handled and how Form1 builds its page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ctor.libs;
using dravibex.kz_chat;
using Xunit;

/// <summary>
/// stubs/chat_server.py on a free port, for one test.
/// </summary>
public class ChatServer : IDisposable
{
    public string Site;
    Process process;

    public ChatServer()
    {
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        // Port 0 lets the OS choose a free port; the listener is stopped so the server script can
        // bind it.
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // Ends with a slash because dravibex_kz appends request paths straight after it.
        Site = "http://127.0.0.1:" + port + "/";
        string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/chat_server.py");
        // Standard error is read asynchronously, so the server's output never fills the pipe.
        process = Process.Start(new ProcessStartInfo("python3", script + " " + port) { UseShellExecute = false, RedirectStandardError = true });
        process.BeginErrorReadLine();
        // The server counts as ready once online.json answers; WaitFor gives up silently after
        // about 5 seconds, and a server that never came up fails the later requests.
        ProgramTests.WaitFor(() => { try { new WebClient().DownloadString(Site + "online.json"); return true; } catch (WebException) { return false; } });
    }

    /// <summary>
    /// Points a settings file (by default Form1's) at this server, from the first message on.
    /// </summary>
    public dravibex_kz Use(string file = null)
    {
        dravibex_kz bo = new dravibex_kz(file ?? ProgramTests.FormFile);
        // Every new dravibex_kz on this file, including a Form1 built later, now talks to this
        // server.
        bo.XMLWriteSettings("site", Site);
        bo.Settings.LastRefresh = 0;
        return bo;
    }

    public void Post(string path, string user, string message = "")
    {
        new WebClient().UploadValues(Site + path, new NameValueCollection { { "user", user }, { "message", message } });
    }

    public void Dispose()
    {
        // Killing the process and waiting for it frees the port before the next test.
        process.Kill();
        process.WaitForExit();
    }
}

public class ChatTests
{
    static string Settings()
    {
        // A fresh temporary folder on each call keeps tests from sharing settings.
        return Path.Combine(ProgramTests.TempDir(), "settings.xml");
    }

    [Fact]
    public void NewMessagesArriveOnceWithTheirFields()
    {
        using (ChatServer server = new ChatServer())
        {
            dravibex_kz bo = server.Use(Settings());
            server.Post("chat/post", "ann", "Привет & <всем>");
            server.Post("chat/post", "bob", "hi");
            List<ChatMessage> first = bo.GetNewMessages();
            Assert.Equal(new[] { "1", "2" }, first.Select(m => m.MessageId));
            ChatMessage ann = first[0];
            // Message stays HTML-escaped as the site sent it.
            Assert.Equal(new[] { "ann", server.Site + "members/ann/", server.Site + "avatars/ann.png", "Привет &amp; &lt;всем&gt;" },
                new[] { ann.UserName, ann.UserProfile, ann.UserAvatar, ann.Message });
            Assert.Matches(@"^\d\d:\d\d$", ann.Time);

            server.Post("chat/post", "ann", "third");
            Assert.Equal("third", Assert.Single(bo.GetNewMessages()).Message);
            // Three messages have been seen, so LastRefresh is 3 and the next fetch returns
            // nothing.
            Assert.Equal(3, bo.Settings.LastRefresh);
            Assert.Empty(bo.GetNewMessages());
        }
    }

    [Fact]
    public void OnlineListsAuthorsAndVisitors()
    {
        using (ChatServer server = new ChatServer())
        {
            dravibex_kz bo = server.Use(Settings());
            server.Post("chat/post", "ann", "hi");
            server.Post("visit", "eve");
            server.Post("visit", "ann");
            OnlineInfo online = bo.GetOnline();
            // eve and ann visited and only ann posted: 2 visitors and 1 in chat, and chat names
            // still carry markup.
            Assert.Equal(new[] { "2", "1" }, new[] { online.Total, online.TotalChat });
            Assert.Equal("<b>ann</b>", Assert.Single(online.ChatOnlineUsers).UserName);
            Assert.Equal(new[] { server.Site + "members/eve/", server.Site + "members/ann/" }, online.OnlineUsers.Select(u => u.UserUrl));
        }
    }

    [Fact]
    public void SiteErrorsFailWithTheirTextAndReverseIsUndone()
    {
        dravibex_kz bo = new dravibex_kz(Settings());
        // An error array is joined with newlines; an error object fails the first parse and goes
        // through the ChatResponse2 fallback.
        Assert.Equal("a\nb", Assert.Throws<Exception>(() => bo.ParseChat("{\"error\": [\"a\", \"b\"]}")).Message);
        Assert.Equal("bad", Assert.Throws<Exception>(() => bo.ParseChat("{\"error\": {\"message\": \"bad\"}}")).Message);

        // The escaped quotes become plain quotes once the JSON is decoded, so the pattern in
        // ParseChat can match them.
        string li = "<li id=\\\"message-{0}\\\" class=\\\"message\\\"><img class=\\\"avatar\\\" src=\\\"a\\\" /><span class=\\\"time\\\">10:00</span> <a class=\\\"username\\\" href=\\\"p\\\">x</a>: <span class=\\\"text\\\">t</span></li>";
        List<ChatMessage> messages = bo.ParseChat("{\"templateHtml\": \"" + string.Format(li, 5) + string.Format(li, 4) + "\", \"lastrefresh\": \"5\", \"reverse\": \"1\"}");
        // reverse 1 turns the sent order 5, 4 into 4, 5.
        Assert.Equal(new[] { "4", "5" }, messages.Select(m => m.MessageId));
        Assert.Equal(5, bo.Settings.LastRefresh);
    }

    [Fact]
    public void PageMergesMessagesOfOneAuthorAndZooms()
    {
        using (ChatServer server = new ChatServer())
        {
            // Without a file, Use writes Form1's own settings file, so the form's first refresh on
            // Show loads all three messages.
            server.Use();
            server.Post("chat/post", "ann", "one");
            server.Post("chat/post", "ann", "two");
            server.Post("chat/post", "bob", "three");
            Form1 form = new Form1();
            form.Show();
            form.bo.Settings.DocumentZoom = 120;
            form.bo.Settings.MergeChatMessages = true;
            string merged = form.ChatHtml();
            form.bo.Settings.MergeChatMessages = false;
            string apart = form.ChatHtml();
            form.Close();

            Assert.Contains("zoom: 120%", merged);
            Assert.True(merged.IndexOf("one") < merged.IndexOf("two") && merged.IndexOf("two") < merged.IndexOf("three"));
            // This counts ann's avatar: her two messages share one header when merged and get one
            // each when apart.
            Assert.Equal(new[] { 1, 2 }, new[] { merged, apart }.Select(html => html.Split(new[] { "avatars/ann.png" }, StringSplitOptions.None).Length - 1));
        }
    }
}
