using System.Collections.Generic;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// The program's command registry: one RoutedUICommand per name that has a menu text ("Command." + name in the
    /// message table). Shadows WPF's ApplicationCommands for ManagedDocumentCommands.
    /// </summary>
    public static class ApplicationCommands
    {
        private const string KeyPrefix = "Command.";
        private static readonly Dictionary<string, RoutedUICommand> Commands = new Dictionary<string, RoutedUICommand>();

        /// <summary>The command registered under <paramref name="name"/> (always the same instance), or null for an unknown name.</summary>
        public static object GetCommand(string name)
        {
            if (!Commands.TryGetValue(name, out var command))
            {
                var text = GetMenuItemText(name);
                if (text == KeyPrefix + name) return null;
                Commands[name] = command = new RoutedUICommand(text, name, typeof(ApplicationCommands));
            }
            return command;
        }

        public static string GetMenuItemText(string name)
        {
            return I18nHelper.GetMessage(KeyPrefix + name);
        }
    }
}
