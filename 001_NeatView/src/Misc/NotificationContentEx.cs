/*
 * Toast content with an extra Icon, set through an object initializer.
 */
using System.Windows;
using Notifications.Wpf;

namespace NeatView.Misc
{
    public class NotificationContentEx : NotificationContent
    {
        public object Icon { get; set; }        

        public NotificationContentEx()
        {
           
        }
    }
}
