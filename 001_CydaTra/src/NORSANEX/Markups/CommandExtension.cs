using System;
using System.Windows.Markup;
using NORSANEX.CSharp.Windows.Input;

namespace NORSANEX.Markups
{
    /// <summary>
    /// {Command Name} in XAML: the dispatcher's routed command of that name.
    /// </summary>
    public class CommandExtension : MarkupExtension
    {
        public string Name { get; set; }

        public CommandExtension()
        {
        }

        public CommandExtension(string name)
        {
            Name = name;
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => ActionCommand.DefaultDispatcher?[Name];
    }
}
