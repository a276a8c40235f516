using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using mshtml; // IHTMLDocument2, IHTMLTxtRange

namespace ctor.controls {
    /// <summary>
    /// Элемент управления, отображающий веб-страницы
    /// и расширенный для поддержки событие, вызываемое
    /// при попытке открытия нового окна
    /// </summary>
    public class WebBrowserEx : WebBrowser {
        private AxHost.ConnectionPointCookie cookie;
        private DWebBrowserEvent2Helper helper;

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public WebBrowserEx() {
        }

        /// <summary>
        /// Копирует выделенный текст в буфер обмена
        /// </summary>
        public void CopySelected() {
            try {
                // A null document or a failed cast throws, and the catch below swallows it, so the
                // copy is a no-op.
                var doc = this.Document.DomDocument as IHTMLDocument2;
                var selection = doc.selection;
                if (selection != null) {
                    var range = selection.createRange() as IHTMLTxtRange;
                    if (range != null) {
                        // Characters U+2000 are replaced with ordinary spaces before copying.
                        Clipboard.SetText(range.text.Replace("\u2000", " "));
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Возникает когда произошла попытка создания
        /// всплывающего окна или элемента выбора
        /// из оригинального метода WebBrowser.
        /// В аргументах события передается адрес
        /// запрошенной страницы
        /// </summary>
        [Browsable(true)]
        public event EventHandler<WebBrowserNewWindowEventArgs> NewWindow3;

        /// <summary>
        /// основной обработчик события NewWindow3
        /// </summary>
        protected virtual void OnNewWindow3(WebBrowserNewWindowEventArgs e) {
            if (this.NewWindow3 != null) {
                NewWindow3(this, e);
            }
        }

        #region "DWebBrowserEvent2Helper"

        /// <summary>
        /// Base sink first, then a second connection point so NewWindow3 from the ActiveX control
        /// reaches this control.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void CreateSink() {
            base.CreateSink();
            this.helper = new DWebBrowserEvent2Helper(this);
            this.cookie = new AxHost.ConnectionPointCookie(this.ActiveXInstance, this.helper, typeof(DWebBrowserEvents2));
        }

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected override void DetachSink() {
            // Disconnect before the base detaches, so no event arrives after the control lets go
            // of the browser.
            if (this.cookie != null) {
                this.cookie.Disconnect();
                this.cookie = null;
            }
            base.DetachSink();
        }

        /// <summary>
        /// StandardOleMarshalObject keeps calls from COM on the UI thread's marshalling rather than
        /// free-threaded.
        /// </summary>
        private class DWebBrowserEvent2Helper : StandardOleMarshalObject, DWebBrowserEvents2 {
            private WebBrowserEx parent;

            public DWebBrowserEvent2Helper(WebBrowserEx parent) {
                this.parent = parent;
            }

            /// <summary>
            /// Copies Cancel back into the ref parameter so a handler setting e.Cancel blocks the
            /// new window.
            /// </summary>
            public void NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl) {
                // bstrUrl is the requested address; the incoming Cancel is passed as the starting
                // value.
                WebBrowserNewWindowEventArgs e = new WebBrowserNewWindowEventArgs(bstrUrl, Cancel);
                this.parent.OnNewWindow3(e);
                Cancel = e.Cancel;
            } 
        }

        #endregion
    }

    /// <summary>
    /// Параметры для события WebBrowser.NewWindow3
    /// </summary>
    public class WebBrowserNewWindowEventArgs : EventArgs {
        /// <summary>
        /// Url запрошенной страницы
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Создавать новое окно или нет
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Создает новый объект для события объекта WebBrowser.NewWindow3
        /// </summary>
        /// <param name="url">Адрес запрошенной страницы</param>
        public WebBrowserNewWindowEventArgs(string url, bool cancel) {
            this.Url = url;
            this.Cancel = cancel;
        }
    }

    /// <summary>
    /// События WebBrowser
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden), Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
    public interface DWebBrowserEvents2 {
        /// <summary>
        /// A new, hidden window is being created to contain
        /// a framework element shown in a web page. This element
        /// could potentially be an Internet Explorer pop‐up window.
        /// The host can provide its own IDispatch pointer for the pop‐up
        /// window, or
        /// else the instance of Internet Explorer will create its
        /// own instance by default
        /// </summary>
        [DispId(0x111)]
        void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool Cancel, [In] uint dwFlags, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrlContext, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl);
    }
}
