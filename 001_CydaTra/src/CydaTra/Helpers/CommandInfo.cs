using System.Windows.Input;

namespace CydaTra.Helpers
{
    /// <summary>
    /// A command's name (also the name of the method that handles it) and its key gesture.
    /// </summary>
    public class CommandInfo
    {
        public string Name { get; }
        public Key Key { get; }
        public ModifierKeys Modifiers { get; }

        public CommandInfo(string name, Key key = Key.None, ModifierKeys modifiers = ModifierKeys.None)
        {
            Name = name;
            Key = key;
            Modifiers = modifiers;
        }
    }
}
