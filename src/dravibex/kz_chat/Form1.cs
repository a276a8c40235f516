using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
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

        private System.ComponentModel.IContainer components = null;
        private MenuStrip menu;
        private ToolStripMenuItem copy_item;
        private WebBrowserEx chat;
        private Timer refresh_timer;

        public Form1()
        {
            InitializeComponent();
            bo = new dravibex_kz(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dravibex.kz", "settings.xml"));
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            RefreshChat();
            refresh_timer.Enabled = true;
        }

        private void refresh_timer_Tick(object sender, EventArgs e)
        {
            RefreshChat();
        }

        /// <summary>
        /// Загружает новые сообщения чата и перестраивает страницу
        /// </summary>
        public void RefreshChat()
        {
            try
            {
                List<ChatMessage> new_messages = bo.GetNewMessages();
                messages.AddRange(new_messages);
                if (new_messages.Count > 0) chat.DocumentText = ChatHtml();
            }
            catch (Exception)
            {
            }
            refresh_timer.Interval = (WindowState == FormWindowState.Minimized ? bo.Settings.DelayChatUpdateMinimized : bo.Settings.DelayChatUpdate) * 1000;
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menu = new MenuStrip();
            this.copy_item = new ToolStripMenuItem();
            this.chat = new WebBrowserEx();
            this.refresh_timer = new Timer(this.components);
            this.menu.SuspendLayout();
            this.SuspendLayout();
            // 
            // menu
            // 
            this.menu.Items.AddRange(new ToolStripItem[] { this.copy_item });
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
            // chat
            // 
            this.chat.Dock = DockStyle.Fill;
            this.chat.Location = new Point(0, 24);
            this.chat.Name = "chat";
            this.chat.Size = new Size(500, 576);
            this.chat.TabIndex = 0;
            this.chat.NewWindow3 += new EventHandler<WebBrowserNewWindowEventArgs>(this.chat_NewWindow3);
            // 
            // refresh_timer
            // 
            this.refresh_timer.Tick += new EventHandler(this.refresh_timer_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(500, 600);
            this.Controls.Add(this.chat);
            this.Controls.Add(this.menu);
            this.MainMenuStrip = this.menu;
            this.Name = "Form1";
            this.Text = "Чат dravibex.kz";
            this.Load += new EventHandler(this.Form1_Load);
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
