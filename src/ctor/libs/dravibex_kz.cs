using System.IO;
using System.Reflection;
using System.Xml;

namespace ctor.libs {
    /// <summary>
    /// Основной объект программы: настройки в XML-файле и обновление программы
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
