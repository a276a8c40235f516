/*
 * Shows a borderless, topmost notice that slides up from below the primary screen's working area
 * while fading in, then fades out and closes. Popup builds and shows it, and Shown starts
 * opacity_timer and moving_up. Once the window is fully opaque, opacity_timer starts close_timer,
 * and its single tick starts hide_timer, which fades the window and closes it. A click starts
 * hiding at once and asks the owner, on the owner's thread, to show its form. Extended styles and
 * message handling keep the window from taking focus.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace dravibex.kz_chat
{
    public class PopupWindow : Form
    {
        enum GWL
        {
            ExStyle = -20
        }

        enum WS_EX
        {
            Transparent = 0x20,
            Layered = 0x80000
        }

        public enum LWA
        {
            ColorKey = 0x1,
            Alpha = 0X2
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetLayeredWindowAttributes")]
        static extern bool SetLayeredWindowAttributes(IntPtr hwnd, uint crKey, byte bAlpha, uint dwFlags);

        [DllImport("user32.dll", EntryPoint = "SetActiveWindow")]
        static extern IntPtr SetActiveWindow(IntPtr handle);

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// Set by Popup and used on a click to run ShowForm through Invoke on the owner's thread.
        /// </summary>
        private Form1 FormOwner;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        private const int WS_EX_TOPMOST = 0x00000008;
        private const int WS_EX_APPWINDOW = 0x00040000;
        private const int WM_ACTIVATE = 6;
        private const int WA_INACTIVE = 0;
        private const int WM_MOUSEACTIVATE = 0x21;
        private const int MA_NOACTIVATEANDEAT = 0x0004;

        private System.ComponentModel.IContainer components;
        private Timer opacity_timer;
        private Timer moving_up;
        private Timer hide_timer;
        private Timer close_timer;
        private Label label1;
        private Label label2;

        /// <summary>
        /// Applied when the handle is created: topmost keeps the window above others, and
        /// no-activate keeps showing or clicking it from taking focus.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var p = base.CreateParams;
                p.ExStyle |= WS_EX_TOPMOST;
                p.ExStyle |= WS_EX_NOACTIVATE;
                p.ExStyle &= ~WS_EX_APPWINDOW;      // Remove from taskbar
                return p;
            }
        }

        /// <summary>
        /// A mouse activation is answered with MA_NOACTIVATEANDEAT, so the click neither activates
        /// the window nor reaches the Click handlers, and the same hide-and-show work is done here
        /// instead.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            var msg = m.Msg;
            if (msg == WM_MOUSEACTIVATE)
            {
                hide_timer.Enabled = true;
                FormOwner.Invoke(new Action(() => { FormOwner.ShowForm(); }));
                m.Result = (IntPtr)MA_NOACTIVATEANDEAT;
                return;
            }
            // This window should be activated through mouse clicks only
            if (msg == WM_ACTIVATE)
            {
                // The low word of WParam is the activation state; when activated, the window
                // passes activation to the window in LParam, or to none, and skips base
                // processing.
                if (((int)m.WParam & 0xFFFF) != WA_INACTIVE)
                {
                    if (m.LParam != IntPtr.Zero)
                    {
                        SetActiveWindow(m.LParam);
                    }
                    else
                    {
                        SetActiveWindow(IntPtr.Zero);
                    }
                    return;
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        public PopupWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With a 350x100 window, Left is the working-area width minus 350 and Top is the
        /// working-area height, so the window starts just below the visible bottom edge and
        /// moving_up brings it into view.
        /// </summary>
        public static PopupWindow Popup(string UserName, string text, int delay_time, bool urgent, Form1 owner)
        {
            PopupWindow popup = new PopupWindow();
            popup.FormOwner = owner;
            popup.Opacity = 0;
            popup.Top = Screen.PrimaryScreen.WorkingArea.Height;
            popup.Left = Screen.PrimaryScreen.WorkingArea.Width - popup.Width;
            Bitmap bmp = new Bitmap(popup.Width, popup.Height);
            popup.label1.Text = UserName;
            popup.label2.Text = text;
            if(urgent == true)
            {
                popup.label2.ForeColor = Color.Maroon;
            }
            popup.Opacity = 0;
            popup.BackgroundImage = bmp;
            popup.BackgroundImageLayout = ImageLayout.Stretch;
            // The owner's shared bitmap replaces the blank one assigned above, which is then
            // disposed.
            popup.BackgroundImage = owner.bmp;
            bmp.Dispose();
            popup.Show();
            // A negative delay becomes 1000 ms, and zero keeps close_timer's existing interval.
            if (delay_time < 0) delay_time = 1000;
            if (delay_time != 0) popup.close_timer.Interval = delay_time;
            return popup;
        }

        public void HidePopup()
        {
            // Fading starts only for a visible window.
            if (Visible == true) hide_timer.Enabled = true;
        }

        private void popup_form_Load(object sender, EventArgs e)
        {
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Opacity rises 0.15 per tick, so from 0 the seventh tick reaches 1.05, which is clamped
        /// to 1; that tick stops the fade-in and starts the display delay.
        /// </summary>
        private void opacity_timer_Tick(object sender, EventArgs e)
        {
            double op = Opacity;
            op += 0.15;
            if(op > 1)
            {
                op = 1;
                close_timer.Enabled = true;
                opacity_timer.Enabled = false;
            }
            Opacity = op;
            Application.DoEvents();
        }

        private void PopupWindow_Shown(object sender, EventArgs e)
        {
            opacity_timer.Enabled = true;
            moving_up.Enabled = true;
        }

        private void moving_up_Tick(object sender, EventArgs e)
        {
            // Each tick moves the window up three fifths of its height: with a Height of 100 that
            // is 60 pixels, so after two ticks Top is 120 above the bottom, which passes the
            // target and is clamped to 100 above it.
            int diff = Height / 5;
            for(int i=0; i<3; i++) Top -= diff;
            if (Top <= Screen.PrimaryScreen.WorkingArea.Height - Height)
            {
                Top = Screen.PrimaryScreen.WorkingArea.Height - Height;
                moving_up.Enabled = false;
            }
            Application.DoEvents();
        }

        private void hide_timer_Tick(object sender, EventArgs e)
        {
            // Opacity falls 0.25 per tick, so from 1 it goes 0.75, 0.5, 0.25, and the fourth tick
            // reaches 0 and closes the form.
            double op = Opacity;
            op -= 0.25;
            if (op <= 0)
            {
                op = 1;
                hide_timer.Enabled = false;
                Close();
                return;
            }
            Opacity = op;
            Application.DoEvents();
        }

        /// <summary>
        /// Where WM_MOUSEACTIVATE is not sent (Mono), the click arrives here and does the same.
        /// </summary>
        private void PopupWindow_Click(object sender, EventArgs e)
        {
            hide_timer.Enabled = true;
            FormOwner.Invoke(new Action(() => { FormOwner.ShowForm(); }));
        }

        /// <summary>
        /// The timer disables itself, so the display delay runs only once before the fade-out
        /// begins.
        /// </summary>
        private void close_timer_Tick(object sender, EventArgs e)
        {
            close_timer.Enabled = false;
            hide_timer.Enabled = true;
        }

        private void PopupWindow_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// components owns the four timers, so disposing it stops their ticks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both labels and the form send their clicks to PopupWindow_Click; the manual start
        /// position keeps the Top and Left set in Popup, and the initial opacity of 0 lets the
        /// fade-in start from invisible.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.opacity_timer = new Timer(this.components);
            this.moving_up = new Timer(this.components);
            this.hide_timer = new Timer(this.components);
            this.close_timer = new Timer(this.components);
            this.label1 = new Label();
            this.label2 = new Label();
            this.SuspendLayout();
            // 
            // opacity_timer
            // 
            this.opacity_timer.Tick += new EventHandler(this.opacity_timer_Tick);
            // 
            // moving_up
            // 
            this.moving_up.Tick += new EventHandler(this.moving_up_Tick);
            // 
            // hide_timer
            // 
            this.hide_timer.Tick += new EventHandler(this.hide_timer_Tick);
            // 
            // close_timer
            // 
            this.close_timer.Tick += new EventHandler(this.close_timer_Tick);
            // 
            // label1
            // 
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("Tahoma", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = Color.SteelBlue;
            this.label1.Location = new Point(13, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(325, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            this.label1.Click += new EventHandler(this.PopupWindow_Click);
            // 
            // label2
            // 
            this.label2.BackColor = Color.Transparent;
            this.label2.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label2.ForeColor = Color.Black;
            this.label2.Location = new Point(13, 31);
            this.label2.Name = "label2";
            this.label2.Size = new Size(325, 60);
            this.label2.TabIndex = 1;
            this.label2.Text = "label2";
            this.label2.Click += new EventHandler(this.PopupWindow_Click);
            // 
            // PopupWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(350, 100);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "PopupWindow";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "popup_form";
            this.TopMost = true;
            this.Load += new EventHandler(this.PopupWindow_Load);
            this.Shown += new EventHandler(this.PopupWindow_Shown);
            this.Click += new EventHandler(this.PopupWindow_Click);
            this.ResumeLayout(false);
        }
    }
}
