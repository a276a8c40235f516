using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml;

namespace ctor.libs {
    /// <summary>
    /// Основной объект программы: настройки в XML-файле, запросы к чату сайта
    /// и обновление программы
    /// </summary>
    public class dravibex_kz {
        private string settings_file;

        /// <summary>
        /// Настройки программы
        /// </summary>
        public ChatSettings Settings { get; private set; }

        /// <param name="settings_file">Путь к файлу настроек</param>
        public dravibex_kz(string settings_file) {
            this.settings_file = settings_file;
            this.Settings = new ChatSettings(this);
        }

        /// <summary>
        /// Читает параметр из файла настроек; если его нет, возвращает default_value
        /// </summary>
        public string XMLReadSettings(string name, string default_value) {
            XmlElement node = this.XMLLoad().DocumentElement[name];
            return node != null ? node.InnerText : default_value;
        }

        /// <summary>
        /// Читает логический параметр; если его нет или он не разбирается, возвращает default_value
        /// </summary>
        public bool XMLReadSettings(string name, bool default_value) {
            bool value;
            return bool.TryParse(this.XMLReadSettings(name, default_value.ToString()), out value) ? value : default_value;
        }

        /// <summary>
        /// Записывает параметр в файл настроек и сразу сохраняет его
        /// </summary>
        public void XMLWriteSettings(string name, string value) {
            XmlDocument doc = this.XMLLoad();
            XmlElement node = doc.DocumentElement[name] ?? (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement(name));
            node.InnerText = value;
            Directory.CreateDirectory(Path.GetDirectoryName(this.settings_file));
            doc.Save(this.settings_file);
        }

        /// <summary>
        /// Записывает логический параметр в файл настроек
        /// </summary>
        public void XMLWriteSettings(string name, bool value) {
            this.XMLWriteSettings(name, value.ToString());
        }

        /// <summary>
        /// Адрес сайта
        /// </summary>
        public string Site {
            get { return this.XMLReadSettings("site", "http://dravibex.kz/"); }
        }

        private string Download(string path) {
            using (WebClient client = new WebClient()) {
                client.Encoding = Encoding.UTF8;
                if (this.Settings.Proxy != "") {
                    client.Proxy = new WebProxy(this.Settings.Proxy);
                }
                return client.DownloadString(this.Site + path);
            }
        }

        /// <summary>
        /// Загружает с сайта новые сообщения чата, от старых к новым
        /// </summary>
        public List<ChatMessage> GetNewMessages() {
            return this.ParseChat(this.Download("chat/list.json?lastrefresh=" + this.Settings.LastRefresh + "&count=" + this.Settings.InitialMessageCount));
        }

        /// <summary>
        /// Разбирает ответ чата на сообщения и запоминает его lastrefresh;
        /// ошибка сайта выбрасывается исключением с её текстом
        /// </summary>
        public List<ChatMessage> ParseChat(string json) {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            ChatResponse reply;
            try {
                reply = serializer.Deserialize<ChatResponse>(json);
            } catch (Exception) {
                // error пришел объектом, а не массивом
                ChatResponse2 reply2 = serializer.Deserialize<ChatResponse2>(json);
                reply = new ChatResponse { templateHtml = reply2.templateHtml, reverse = reply2.reverse, lastrefresh = reply2.lastrefresh };
                if (!string.IsNullOrEmpty(reply2.error.message)) {
                    reply.error = new[] { reply2.error.message };
                }
            }
            if (reply.error != null && reply.error.Length > 0) {
                throw new Exception(string.Join("\n", reply.error));
            }

            List<ChatMessage> messages = new List<ChatMessage>();
            foreach (Match m in Regex.Matches(reply.templateHtml ?? "", "<li id=\"message-(\\d+)\".*?<img class=\"avatar\" src=\"(.*?)\".*?<span class=\"time\">(.*?)</span>.*?<a class=\"username\" href=\"(.*?)\">(.*?)</a>.*?<span class=\"text\">(.*?)</span>\\s*</li>", RegexOptions.Singleline)) {
                messages.Add(new ChatMessage {
                    MessageId = m.Groups[1].Value, UserAvatar = m.Groups[2].Value, Time = m.Groups[3].Value,
                    UserProfile = m.Groups[4].Value, UserName = WebUtility.HtmlDecode(m.Groups[5].Value), Message = m.Groups[6].Value
                });
            }
            if (reply.reverse == "1") {
                messages.Reverse();
            }
            this.Settings.LastRefresh = int.Parse(reply.lastrefresh);
            return messages;
        }

        /// <summary>
        /// Загружает с сайта список посетителей
        /// </summary>
        public OnlineInfo GetOnline() {
            return new JavaScriptSerializer().Deserialize<OnlineInfo>(this.Download("online.json"));
        }

        private XmlDocument XMLLoad() {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(this.settings_file)) {
                doc.Load(this.settings_file);
            } else {
                doc.AppendChild(doc.CreateElement("settings"));
            }
            return doc;
        }

        /// <summary>
        /// Копирует загруженные файлы новой версии из папки update,
        /// где запущена эта копия программы, в папку программы
        /// </summary>
        public static void copy_updated() {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (string file in Directory.GetFiles(dir)) {
                File.Copy(file, Path.Combine(Path.GetDirectoryName(dir), Path.GetFileName(file)), true);
            }
        }

        /// <summary>
        /// Удаляет папку update после перезапуска обновленной программы
        /// </summary>
        public static void CleanAfterUpdate() {
            string update = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "update");
            if (Directory.Exists(update)) {
                Directory.Delete(update, true);
            }
        }
    }
}
