/*
 * Shorthand constructors for the custom MenuItem. Each overload sets the header plus any command,
 * icon and command parameter it is given. A separator is a plain item flagged through
 * ContextMenuExtension.
 */
using System.Windows.Input;
using NeatView.Extent;

namespace NeatView.Misc
{
    public static class MenuItemFactory
    {
        public static MenuItem Create(string header, ICommand command, object icon)
        {
            return new MenuItem {Header = header, Command = command, Icon = icon};
        }

        public static MenuItem Create(string header, ICommand command, object icon, object commandParameter)
        {
            return new MenuItem {Header = header, Command = command, Icon = icon, CommandParameter = commandParameter};
        }

        public static MenuItem Create(string header)
        {
            return new MenuItem {Header = header};
        }

        public static MenuItem Create(string header, ICommand command)
        {
            return new MenuItem {Header = header, Command = command};
        }


        public static MenuItem CreateSeparator()
        {
            var item = new MenuItem();
            // The separator is an ordinary MenuItem with no header or command, marked only by the
            // attached IsSeparator flag.
            ContextMenuExtension.SetIsSeparator(item, true);
            return item;
        }
    }
}
