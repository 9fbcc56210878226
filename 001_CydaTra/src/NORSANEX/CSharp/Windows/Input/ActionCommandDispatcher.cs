/*
 * Routes named commands to methods found by reflection. AddCommand registers commands with an
 * optional key gesture. SetOwner, then InitializeBindings, attach them to an element; commands
 * added after InitializeBindings are not bound. On CanExecute and Executed, Handler takes the
 * targets from ActionLookupTargetsSelector, or the owner alone when there is no selector. It picks
 * the first target whose type has an instance method with the command's name that takes
 * ExecutedRoutedEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace NORSANEX.CSharp.Windows.Input
{
    /// <summary>
    /// A routed command known by name; it is handled by the first lookup target that has a method
    /// of the same name taking ExecutedRoutedEventArgs.
    /// </summary>
    public class ActionCommand : RoutedUICommand
    {
        public static ActionCommandDispatcher DefaultDispatcher { get; set; }

        /// <summary>
        /// The name serves as both the display text and Name, and Name is what Handler looks up.
        /// </summary>
        public ActionCommand(string name, InputGestureCollection gestures)
            : base(name, name, typeof(ActionCommand), gestures)
        {
        }
    }

    public class ActionCommandDispatcher
    {
        readonly Dictionary<string, ActionCommand> Commands = new Dictionary<string, ActionCommand>();

        UIElement Owner;

        /// <summary>
        /// The objects asked, in order, for a handler of the command.
        /// </summary>
        public Func<ActionCommand, object[]> ActionLookupTargetsSelector { get; set; }

        public void SetOwner(UIElement owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Returns null for an unknown name.
        /// </summary>
        public ActionCommand this[string name] => Commands.TryGetValue(name, out var command) ? command : null;

        public void AddCommand(string name, Key key, ModifierKeys modifiers)
        {
            var gestures = new InputGestureCollection();
            // Key.None gives a command without a keyboard shortcut.
            if (key != Key.None)
                gestures.Add(new KeyGesture(key, modifiers));
            // Assigning by key means adding a name again replaces the earlier command.
            Commands[name] = new ActionCommand(name, gestures);
        }

        /// <summary>
        /// Binds every command and its gesture on the owner.
        /// </summary>
        public void InitializeBindings()
        {
            foreach (var command in Commands.Values)
            {
                Owner.CommandBindings.Add(new CommandBinding(command, Executed, CanExecute));
                foreach (InputGesture gesture in command.InputGestures)
                    Owner.InputBindings.Add(new InputBinding(command, gesture));
            }
        }

        (object target, MethodInfo method) Handler(ActionCommand command)
        {
            // The ?? also covers a selector that returns null; null targets in the array are
            // skipped.
            foreach (var target in ActionLookupTargetsSelector?.Invoke(command) ?? new object[] { Owner })
            {
                if (target == null)
                    continue;
                // Public and non-public methods both match, but only one whose parameter list is
                // exactly a single ExecutedRoutedEventArgs.
                var method = target.GetType().GetMethod(command.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { typeof(ExecutedRoutedEventArgs) }, null);
                if (method != null)
                    return (target, method);
            }
            return (null, null);
        }

        void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A command with no handler is disabled; Handled stops the query from routing further.
            e.CanExecute = e.Command is ActionCommand command && Handler(command).method != null;
            e.Handled = true;
        }

        void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(e.Command is ActionCommand command))
                return;
            var (target, method) = Handler(command);
            if (method == null)
                return;
            try
            {
                method.Invoke(target, new object[] { e });
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                // Rethrows the handler's own exception with its original stack trace instead of
                // the reflection wrapper.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
            // Not reached when the handler throws.
            e.Handled = true;
        }
    }
}
