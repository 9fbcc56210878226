using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace BetterDP
{
    /// <summary>
    /// Marks a property as backed by a dependency property of the same name. The property's body
    /// reads and writes through <see cref="DependencyObjectExtensions.Get{T}(DependencyObject, string)"/>
    /// and <see cref="DependencyObjectExtensions.Set{T}(DependencyObject, T, string)"/>;
    /// <see cref="InitializeProperties(Type)"/> registers the dependency properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DP : Attribute
    {
        /// <summary>
        /// Default of the dependency property. When not given (or null on a value type), the
        /// default of the property's type is used.
        /// </summary>
        public object DefaultValue { get; set; }

        private static readonly object _Lock = new object();
        private static readonly HashSet<Type> _InitializedTypes = new HashSet<Type>();
        private static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> _Properties =
            new Dictionary<Type, Dictionary<string, DependencyProperty>>();
        private static readonly Dictionary<Type, MethodInfo> _ChangeHandlers = new Dictionary<Type, MethodInfo>();

        /// <summary>
        /// Registers one dependency property per [DP] property (public or not) of the type and of
        /// its base types. Each type is registered once; later calls do nothing.
        /// </summary>
        public static void InitializeProperties(Type type)
        {
            lock (_Lock)
            {
                for (var t = type; t != null && t != typeof(DependencyObject); t = t.BaseType)
                {
                    if (!_InitializedTypes.Add(t))
                    {
                        continue;
                    }
                    var registered = new Dictionary<string, DependencyProperty>();
                    var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                    foreach (var property in t.GetProperties(flags))
                    {
                        var attribute = property.GetCustomAttribute<DP>();
                        if (attribute == null)
                        {
                            continue;
                        }
                        var propertyType = property.PropertyType;
                        var defaultValue = attribute.DefaultValue;
                        if (defaultValue == null && propertyType.IsValueType)
                        {
                            defaultValue = Activator.CreateInstance(propertyType);
                        }
                        registered[property.Name] = DependencyProperty.Register(property.Name, propertyType, t,
                            new PropertyMetadata(defaultValue, _DidChange));
                    }
                    _Properties[t] = registered;
                }
            }
        }

        /// <summary>
        /// The dependency property registered under the name for the type or its nearest base type.
        /// </summary>
        internal static DependencyProperty PropertyForName(Type type, string name)
        {
            lock (_Lock)
            {
                for (var t = type; t != null; t = t.BaseType)
                {
                    if (_Properties.TryGetValue(t, out var registered) && registered.TryGetValue(name, out var property))
                    {
                        return property;
                    }
                }
            }
            throw new InvalidOperationException($"No [DP] property '{name}' is registered for {type}; call InitializeProperties first.");
        }

        /// <summary>
        /// Passes every change to the object's DidChangeDependencyProperty(string, object), where it has one.
        /// </summary>
        private static void _DidChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var type = d.GetType();
            MethodInfo handler;
            lock (_Lock)
            {
                if (!_ChangeHandlers.TryGetValue(type, out handler))
                {
                    var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                    for (var t = type; t != null && handler == null; t = t.BaseType)
                    {
                        handler = t.GetMethod("DidChangeDependencyProperty", flags | BindingFlags.DeclaredOnly, null,
                            new[] { typeof(string), typeof(object) }, null);
                    }
                    _ChangeHandlers[type] = handler;
                }
            }
            handler?.Invoke(d, new object[] { e.Property.Name, e.NewValue });
        }
    }
}
