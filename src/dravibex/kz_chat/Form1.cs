/*
 * Runs the chat window: Load applies the settings, fetches once and only then enables the timer,
 * whose ticks repeat RefreshChat. Each refresh appends the messages newer than bo's LastRefresh to
 * messages and rebuilds the whole page from that list. Notifications, the online panel and the
 * timer interval are decided from bo.Settings. The settings dialog edits that object in place, and
 * ApplySettings then pushes it into the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Media;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using ctor.controls;
using ctor.libs;

namespace dravibex.kz_chat
{
    /// <summary>
    /// Главное окно программы
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Основной объект программы с её настройками
        /// </summary>
        public dravibex_kz bo;

        /// <summary>
        /// Фон всплывающих окон
        /// </summary>
        public Bitmap bmp = new Bitmap(350, 100);

        /// <summary>
        /// Сообщения чата, загруженные за время работы программы
        /// </summary>
        private List<ChatMessage> messages = new List<ChatMessage>();

        /// <summary>
        /// Первая загрузка чата за время работы программы прошла
        /// </summary>
        private bool loaded = false;

        /// <summary>
        /// Посетители сайта в порядке списка на панели
        /// </summary>
        private List<UserInfo> online_users = new List<UserInfo>();

        private System.ComponentModel.IContainer components = null;
        private MenuStrip menu;
        private ToolStripMenuItem copy_item;
        private ToolStripMenuItem settings_item;
        private WebBrowserEx chat;
        private Timer refresh_timer;
        private Panel online_panel;
        private Label online_label;
        private ListBox online_list;

        public Form1()
        {
            InitializeComponent();
            // Load, the timer ticks and every settings read use bo, so it must exist before Load
            // fires; tests write a site into this same path before creating the form.
            bo = new dravibex_kz(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dravibex.kz", "settings.xml"));
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            ApplySettings();
            RefreshChat();
            // Enabled only after the first refresh, by which time SetTimer has already replaced
            // the timer's default interval with the configured delay.
            refresh_timer.Enabled = true;
        }

        private void refresh_timer_Tick(object sender, EventArgs e)
        {
            RefreshChat();
        }

        /// <summary>
        /// Загружает новые сообщения чата и перестраивает страницу, оповещает
        /// о новых сообщениях, когда окно неактивно, и обновляет список посетителей
        /// </summary>
        public void RefreshChat()
        {
            try
            {
                List<ChatMessage> new_messages = bo.GetNewMessages();
                messages.AddRange(new_messages);
                if (new_messages.Count > 0)
                {
                    // The page is reloaded only when something arrived.
                    chat.DocumentText = ChatHtml();
                    // loaded is false on the first fetch, so the startup backlog is not announced;
                    // later batches are announced only while another form is active or this one is
                    // minimized.
                    if (loaded && (ActiveForm != this || WindowState == FormWindowState.Minimized)) Notify(new_messages);
                }
                // An exception above this line leaves loaded false, so the next successful batch
                // also counts as backlog.
                loaded = true;
                if (bo.Settings.ShowOnlinePanel) ShowOnline(bo.GetOnline());
            }
            catch (Exception ex)
            {
                // Download, parse and site errors all end here as one popup; the timer keeps
                // running, so the next tick tries again.
                PopupWindow.Popup(Text, ex.Message, bo.Settings.PopupTimeout, true, this);
            }
            SetTimer();
        }

        private void SetTimer()
        {
            // Seconds become milliseconds: DelayChatUpdate 15 gives 15000, and while minimized
            // DelayChatUpdateMinimized 60 gives 60000.
            refresh_timer.Interval = (WindowState == FormWindowState.Minimized ? bo.Settings.DelayChatUpdateMinimized : bo.Settings.DelayChatUpdate) * 1000;
        }

        /// <summary>
        /// Текст без тегов и html-сущностей
        /// </summary>
        private static string PlainText(string html)
        {
            // Tags are removed before entities are decoded, so text the site escaped survives:
            // &lt;b&gt;hi&lt;/b&gt; &amp; bye becomes <b>hi</b> & bye.
            return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
        }

        /// <summary>
        /// Звук и всплывающие окна о новых сообщениях
        /// </summary>
        private void Notify(List<ChatMessage> new_messages)
        {
            if (bo.Settings.PlaySound) SystemSounds.Asterisk.Play();
            if (!bo.Settings.ShowPopup) return;
            for (int i = 0; i < new_messages.Count; i++)
            {
                string text = PlainText(new_messages[i].Message);
                // Сообщения одного автора подряд идут в одно окно
                while (bo.Settings.MergeChatMessages && i + 1 < new_messages.Count && new_messages[i + 1].UserName == new_messages[i].UserName)
                {
                    // The pre-increment moves i onto the merged message, so the for loop resumes
                    // after the run; bob, bob, ann yields one bob popup holding both texts and one
                    // ann popup.
                    text += "\n" + PlainText(new_messages[++i].Message);
                }
                PopupWindow.Popup(new_messages[i].UserName, text, bo.Settings.PopupTimeout, false, this);
            }
        }

        private void ShowOnline(OnlineInfo online)
        {
            online_label.Text = "Всего: " + online.Total + ", в чате: " + online.TotalChat;
            // Chat users come first, then the other visitors, and online_users keeps the list's
            // order so a selected index maps straight to its user.
            online_users = new List<UserInfo>(online.ChatOnlineUsers);
            online_users.AddRange(online.OnlineUsers);
            online_list.Items.Clear();
            // Names may carry markup such as <b>ann</b>, so only their text is listed.
            foreach (UserInfo user in online_users) online_list.Items.Add(PlainText(user.UserName));
        }

        private void online_list_DoubleClick(object sender, EventArgs e)
        {
            if (online_list.SelectedIndex >= 0) Process.Start(online_users[online_list.SelectedIndex].UserUrl);
        }

        /// <summary>
        /// Применяет настройки к окну и перестраивает страницу
        /// </summary>
        public void ApplySettings()
        {
            TopMost = bo.Settings.AlwaysOnTop;
            MinimumSize = bo.Settings.UseFromMinSize ? new Size(300, 200) : Size.Empty;
            online_panel.Visible = bo.Settings.ShowOnlinePanel;
            SetTimer();
            // Changed delays, zoom and merging take effect at once, also for messages already
            // loaded.
            chat.DocumentText = ChatHtml();
        }

        private void settings_item_Click(object sender, EventArgs e)
        {
            using (Form dialog = new Form())
            {
                dialog.Text = "Настройки";
                dialog.Size = new Size(400, 500);
                dialog.StartPosition = FormStartPosition.CenterParent;
                // The grid edits bo.Settings in place; the window follows only through
                // ApplySettings below, however the dialog is closed.
                dialog.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = bo.Settings });
                dialog.ShowDialog(this);
            }
            ApplySettings();
        }

        /// <summary>
        /// HTML-код страницы чата из загруженных сообщений
        /// </summary>
        public string ChatHtml()
        {
            StringBuilder html = new StringBuilder("<html><body style=\"zoom: " + bo.Settings.DocumentZoom + "%\">");
            for (int i = 0; i < messages.Count; i++)
            {
                ChatMessage m = messages[i];
                // Сообщение того же автора, что и предыдущее, стоит под ним без аватара, времени и ника
                if (!bo.Settings.MergeChatMessages || i == 0 || messages[i - 1].UserName != m.UserName)
                {
                    html.AppendFormat("<div><img src=\"{0}\" width=\"32\" height=\"32\" /> {1} <a href=\"{2}\" target=\"_blank\"><b>{3}</b></a></div>",
                        m.UserAvatar, m.Time, m.UserProfile, WebUtility.HtmlEncode(m.UserName));
                }
                html.Append("<div style=\"margin-left: 36px\">" + m.Message + "</div>");
            }
            return html.Append("</body></html>").ToString();
        }

        private void chat_NewWindow3(object sender, WebBrowserNewWindowEventArgs e)
        {
            // Links with target _blank raise this event; the URL is handed to the shell instead of
            // opening a browser window.
            e.Cancel = true;
            Process.Start(e.Url);
        }

        private void copy_item_Click(object sender, EventArgs e)
        {
            chat.CopySelected();
        }

        /// <summary>
        /// Показывает окно, разворачивает его из свернутого и делает активным
        /// </summary>
        public void ShowForm()
        {
            Show();
            if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
            BringToFront();
            Activate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docking runs from the last added control back to the first, so menu and online_panel
        /// take their edges before chat fills the rest; reordering the Controls.Add calls changes
        /// the layout.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menu = new MenuStrip();
            this.copy_item = new ToolStripMenuItem();
            this.settings_item = new ToolStripMenuItem();
            this.chat = new WebBrowserEx();
            this.refresh_timer = new Timer(this.components);
            this.online_panel = new Panel();
            this.online_label = new Label();
            this.online_list = new ListBox();
            this.menu.SuspendLayout();
            this.online_panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // menu
            // 
            this.menu.Items.AddRange(new ToolStripItem[] { this.copy_item, this.settings_item });
            this.menu.Location = new Point(0, 0);
            this.menu.Name = "menu";
            this.menu.Size = new Size(500, 24);
            this.menu.TabIndex = 1;
            // 
            // copy_item
            // 
            this.copy_item.Name = "copy_item";
            this.copy_item.ShortcutKeys = Keys.Control | Keys.C;
            this.copy_item.Text = "Копировать";
            this.copy_item.Click += new EventHandler(this.copy_item_Click);
            // 
            // settings_item
            // 
            this.settings_item.Name = "settings_item";
            this.settings_item.Text = "Настройки...";
            this.settings_item.Click += new EventHandler(this.settings_item_Click);
            // 
            // chat
            // 
            this.chat.Dock = DockStyle.Fill;
            this.chat.Location = new Point(0, 24);
            this.chat.Name = "chat";
            this.chat.Size = new Size(340, 576);
            this.chat.TabIndex = 0;
            this.chat.NewWindow3 += new EventHandler<WebBrowserNewWindowEventArgs>(this.chat_NewWindow3);
            // 
            // refresh_timer
            // 
            this.refresh_timer.Tick += new EventHandler(this.refresh_timer_Tick);
            // 
            // online_panel
            // 
            this.online_panel.Controls.Add(this.online_list);
            this.online_panel.Controls.Add(this.online_label);
            this.online_panel.Dock = DockStyle.Right;
            this.online_panel.Location = new Point(340, 24);
            this.online_panel.Name = "online_panel";
            this.online_panel.Size = new Size(160, 576);
            this.online_panel.TabIndex = 2;
            // 
            // online_label
            // 
            this.online_label.Dock = DockStyle.Top;
            this.online_label.Name = "online_label";
            this.online_label.Size = new Size(160, 20);
            this.online_label.TabIndex = 0;
            // 
            // online_list
            // 
            this.online_list.Dock = DockStyle.Fill;
            this.online_list.Name = "online_list";
            this.online_list.Size = new Size(160, 556);
            this.online_list.TabIndex = 1;
            this.online_list.DoubleClick += new EventHandler(this.online_list_DoubleClick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(500, 600);
            this.Controls.Add(this.chat);
            this.Controls.Add(this.online_panel);
            this.Controls.Add(this.menu);
            this.MainMenuStrip = this.menu;
            this.Name = "Form1";
            this.Text = "Чат dravibex.kz";
            this.Load += new EventHandler(this.Form1_Load);
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.online_panel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
