namespace ctor.libs {
    /// <summary>
    /// Сообщение пользователя в чате
    /// </summary>
    public class ChatMessage {
        /// <summary>
        /// Время отправки сообщения пользователем
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// Отправленное сообщение пользователем
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Ник пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Ссылка на профиль пользователя
        /// </summary>
        public string UserProfile { get; set; }

        /// <summary>
        /// Ссылка на аватар пользователя
        /// </summary>
        public string UserAvatar { get; set; }

        /// <summary>
        /// Уникальный идентификатор сообщения в чате
        /// </summary>
        public string MessageId { get; set; }
    }
}
