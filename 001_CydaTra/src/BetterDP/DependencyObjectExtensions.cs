using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BetterDP
{
    /// <summary>
    /// Call forms of BetterDP used from [DP] property bodies and constructors.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        public static void InitializeProperties(this DependencyObject obj)
        {
            DP.InitializeProperties(obj.GetType());
        }

        public static void InitializeProperties(this Type type)
        {
            DP.InitializeProperties(type);
        }

        public static T Get<T>(this DependencyObject obj, [CallerMemberName] string name = null)
        {
            return (T)obj.GetValue(DP.PropertyForName(obj.GetType(), name));
        }

        /// <summary>
        /// Like Get, but defaultValue while the property has never been given a value.
        /// </summary>
        public static T Get<T>(this DependencyObject obj, T defaultValue, [CallerMemberName] string name = null)
        {
            var property = DP.PropertyForName(obj.GetType(), name);
            if (DependencyPropertyHelper.GetValueSource(obj, property).BaseValueSource == BaseValueSource.Default)
            {
                return defaultValue;
            }
            return (T)obj.GetValue(property);
        }

        public static void Set<T>(this DependencyObject obj, T value, [CallerMemberName] string name = null)
        {
            obj.SetValue(DP.PropertyForName(obj.GetType(), name), value);
        }
    }
}
