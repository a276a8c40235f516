/*
 * Plain data holders for a chat server reply in two shapes that differ only in how the error is
 * carried; every other member is a string.
 */
namespace ctor.libs
{
    class err_class
    {
        public string message { get; set; }
    }

    class ChatResponse2
    {
        /// <summary>
        /// A single error object with its text in message, whereas ChatResponse carries the error
        /// as a string array.
        /// </summary>
        public err_class error { get; set; }
        public string templateHtml { get; set; }
        public string _visitor_conversationsUnread { get; set; }
        public string _visitor_alertsUnread { get; set; }
        public string reverse { get; set; }
        public string lastrefresh { get; set; }
    }

    class ChatResponse
    {
        public string[] error { get; set; }
        public string templateHtml { get; set; }
        public string _visitor_conversationsUnread { get; set; }
        public string _visitor_alertsUnread { get; set; }
        public string reverse { get; set; }
        public string lastrefresh { get; set; }
    }

}
