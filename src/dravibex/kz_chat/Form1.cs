using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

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

        private System.ComponentModel.IContainer components = null;

        public Form1()
        {
            InitializeComponent();
            bo = new dravibex_kz(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dravibex.kz", "settings.xml"));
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
            this.SuspendLayout();
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(500, 600);
            this.Name = "Form1";
            this.Text = "Чат dravibex.kz";
            this.ResumeLayout(false);
        }
    }
}
