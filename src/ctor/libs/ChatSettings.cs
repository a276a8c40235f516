using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;

namespace ctor.libs {
    /// <summary>
    /// Настройки освновных параметров работы программы
    /// </summary>
    public class ChatSettings {
        private dravibex_kz bo;

        private int __zoom;
        private int __delay_chat = 3;
        private int __delay_chat_minimized = 30;

        private bool __do_merge;
        private bool __do_popup;
        private bool __play_sound;

        private int __popup_timeout;

        /// <summary>
        /// Используемый прокси-сервер во всех
        /// http-запросах.
        /// Формат записи:
        /// Адрес сервера:Порт
        /// Примеры:
        /// 127.0.0.1:8080
        /// localhost:8080
        /// </summary>
        public string Proxy {
            // Always empty, so no proxy is configured whatever a caller expects.
            get { return ""; }
        }

        /// <summary>
        /// Запуск программы вместе с Windows
        /// </summary>
        public bool Autorun {
            get {
                try {
                    // Opened writable, though the getter only reads; any failure, including a
                    // missing key, is swallowed and reported as false.
                    RegistryKey reg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

                    // Autorun counts as on whenever the value exists, whatever path it holds.
                    return reg.GetValue("dravibex.kz.chat") != null;                        
                } catch { }

                return false;
            }
            set {
                try {
                    // A null key or a registry failure is swallowed silently, so the caller gets
                    // no sign the change did not happen.
                    using (RegistryKey reg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                    if (value) {
                        // Writes only when no value exists yet, so an entry left pointing at an
                        // older executable path is kept as is.
                        if (!this.Autorun) {
                            reg.SetValue("dravibex.kz.chat", Assembly.GetExecutingAssembly().Location);
                        }
                    } else {
                        if (this.Autorun) {
                            // false here means a missing value does not throw.
                            reg.DeleteValue("dravibex.kz.chat", false);
                        }
                    }
                } catch { }
            }
        }

        /// <summary>
        /// Показывать всплывающее окно с сообщениями в чате
        /// </summary>
        public bool ShowPopup {
            get { return __do_popup; }
            set {
                __do_popup = value;
                this.bo.XMLWriteSettings("show-popup", value);
            }
        }

        /// <summary>
        /// Использовать звуковые оповещения новых сообщений
        /// в чате
        /// </summary>
        public bool PlaySound {
            get { return __play_sound; }
            set {
                __play_sound = value;
                bo.XMLWriteSettings("play-sound", value);
            }
        }

        /// <summary>
        /// Объединять новые сообщения в чате одного автора
        /// </summary>
        public bool MergeChatMessages {
            get { return __do_merge; }
            set {
                __do_merge = value;
                this.bo.XMLWriteSettings("merge-message", value);
            }
        }

        /// <summary>
        /// Последнее обновление сообщений в чате
        /// </summary>
        public int LastRefresh {
            get {
                // Parsed with int.Parse, so a non-numeric stored value throws here rather than
                // falling back to 0.
                return int.Parse(bo.XMLReadSettings("last-refresh", "0"));
            }
            set {
                // Negative values are stored as 0; there is no upper bound.
                if (value < 0) { value = 0; }
                this.bo.XMLWriteSettings("last-refresh", value.ToString());
            }
        }

        /// <summary>
        /// Количество загружаемых сообщений из чата при первом запуске
        /// </summary>
        public int InitialMessageCount {
            get {
                // Unset means 200; a non-numeric stored value throws.
                return int.Parse(this.bo.XMLReadSettings("initial-message-count", "200"));
            }
            set {
                if (value < 0) { value = 0; }
                this.bo.XMLWriteSettings("initial-message-count", value.ToString());
            }
        }

        /// <summary>
        /// Использовать минимальный размер формы
        /// </summary>
        public bool UseFromMinSize {
            get {
                return this.bo.XMLReadSettings("form-min-size", true);
            }
            set {
                this.bo.XMLWriteSettings("form-min-size", value);
            }
        }

        /// <summary>
        /// Главное окно всегда поверх остальных окон
        /// </summary>
        public bool AlwaysOnTop {
            get {
                return this.bo.XMLReadSettings("always-on-top", false);
            }
            set {
                this.bo.XMLWriteSettings("always-on-top", value);
            }
        }

        /// <summary>
        /// Показывать список посетителей сайта
        /// </summary>
        public bool ShowOnlinePanel {
            get {
                return this.bo.XMLReadSettings("online-panel", false);
            }
            set {
                this.bo.XMLWriteSettings("online-panel", value);
            }
        }

        /// <summary>
        /// Время закрытия всплывающего окна с новыми
        /// сообщениями в чате. От 0 до 120'000 мс
        /// </summary>
        public int PopupTimeout {
            get {
                return __popup_timeout;
            }
            set {
                // Clamped to 0..120000 ms, so -5 stores 0 and 200000 stores 120000.
                if (value < 0) { value = 0; }
                if (value > 120000) { value = 120000; }
                __popup_timeout = value;
                this.bo.XMLWriteSettings("popup-timeout", value.ToString());
            }
        }

        /// <summary>
        /// Задержка обновления окна с сообщениями в чате
        /// в свернутом состоянии. Значение
        /// задается в секундах. От 60 до 1800 с
        /// </summary>
        public int DelayChatUpdateMinimized {
            get {
                return __delay_chat_minimized;
            }
            set {
                // ограничения на время обновления в свернутом состояни
                if (value < 60) { value = 60; } // минимум 60 с
                // Out-of-range input is clamped rather than rejected, e.g. 10 is stored as 60.
                if (value > 1800) { value = 1800; } // максимум 30 мин
                __delay_chat_minimized = value;
                this.bo.XMLWriteSettings("chat-update-time-minimized", value.ToString());
            }
        }

        /// <summary>
        /// Задержка обновления окна с сообщениями в чате.
        /// Значение задается в секундах. От 10 до 300 с
        /// </summary>
        public int DelayChatUpdate {
            get {
                return __delay_chat;
            }
            set {
                // ограничения на время обновления
                if (value < 10) { value = 10; } // минимум 10 с
                // For example 5 is stored as 10 and 600 as 300.
                if (value > 300) { value = 300; } // максимум 5 мин
                __delay_chat = value;
                this.bo.XMLWriteSettings("chat-update-time", value.ToString());
            }
        }

        /// <summary>
        /// Масштабный коэффициент главного окна в процентах.
        /// Стандартное значение 100%, а диапазон от 80% до 170%
        /// </summary>
        public int DocumentZoom {
            get {
                return __zoom;
            }
            set {
                // ограничитель на масштаб текста
                if (value < 80) { value = 80; }
                // For example 50 becomes 80 and 200 becomes 170; the clamped value is what gets
                // saved.
                if (value > 170) { value = 170; }

                __zoom = value;
                this.bo.XMLWriteSettings("zoom", value.ToString());
            }
        }

        /// <summary>
        /// Settings are read straight into the backing fields, bypassing the setters, so stored
        /// values are not clamped here.
        /// </summary>
        public ChatSettings(dravibex_kz owner) {
            this.bo = owner;
            // TryParse sets its out value to 0 on failure, so this preset is never the fallback;
            // the field keeps its initializer on bad input.
            int value_prev = 100;

            // The field has no initializer, so an unparsable stored zoom leaves it at 0, outside
            // 80..170.
            if (int.TryParse(this.bo.XMLReadSettings("zoom", "100"), out value_prev)) {
                this.__zoom = value_prev;
            }

            value_prev = 3;
            // The default read is 15 s, not the field's 3; a missing setting gives 15, an
            // unparsable one leaves 3.
            if (int.TryParse(bo.XMLReadSettings("chat-update-time", "15"), out value_prev)) {
                this.__delay_chat = value_prev;
            }

            value_prev = 30;
            // A missing setting gives 60; an unparsable one leaves the field's 30, below the
            // setter's minimum of 60.
            if (int.TryParse(bo.XMLReadSettings("chat-update-time-minimized", "60"), out value_prev)) {
                this.__delay_chat_minimized = value_prev;
            }

            value_prev = 5000;
            // An unparsable value leaves the field at 0.
            if (int.TryParse(this.bo.XMLReadSettings("popup-timeout", "5000"), out value_prev)) {
                this.__popup_timeout = value_prev;
            }

            // Merging, sound and pop-ups all default to on.
            this.__do_merge = this.bo.XMLReadSettings("merge-message", true);
            this.__play_sound = bo.XMLReadSettings("play-sound", true);
            this.__do_popup = bo.XMLReadSettings("show-popup", true);
        }
    }
}
