/*
 * Plain notification record holding a title, content, type and time, with no defaults or change
 * events; until they are set, the strings are null, Time is DateTime.MinValue and Type is the
 * enum's default value.
 */
using System;

namespace CalvaLix.Models.Notifications
{
    public class UserNotification
    {
        private DateTime _time;
        private string _title;
        private string _content;
        private NotificationType _type;

        public UserNotification()
        {
        }

        public string Title
        {
            set => _title = value;
            get => _title;
        }

        public string Content
        {
            set => _content = value;
            get => _content;
        }

        public NotificationType Type
        {
            set => _type = value;
            get => _type;
        }

        public DateTime Time
        {
            set => _time = value;
            get => _time;
        }
    }
}
