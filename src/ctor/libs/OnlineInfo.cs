namespace ctor.libs {
    /// <summary>
    /// Информация о пользователе
    /// </summary>
    public class UserInfo {
        /// <summary>
        /// html-код имени пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Url на страницу профиля пользователя
        /// </summary>
        public string UserUrl { get; set; }
    }

    /// <summary>
    /// Информация о посетителях сайта
    /// </summary>
    public class OnlineInfo {
        /// <summary>
        /// Общее количество посетитилей
        /// </summary>
        public string Total { get; set; }

        /// <summary>
        /// Количество зарегистрированных участников
        /// находящихся в чате
        /// </summary>
        public string TotalChat { get; set; }

        /// <summary>
        /// Участники, временно находящиеся на сайте
        /// </summary>
        public UserInfo[] OnlineUsers { get; set; }

        /// <summary>
        /// Участники, зарегистрированные в чате
        /// </summary>
        public UserInfo[] ChatOnlineUsers { get; set; }

        /// <summary>
        /// Empty arrays rather than null, so callers can enumerate both user lists without a null
        /// check.
        /// </summary>
        public OnlineInfo() {
            OnlineUsers = new UserInfo[0];
            ChatOnlineUsers = new UserInfo[0];
        }
    }
}
