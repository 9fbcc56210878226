/*
 * Lets the deserializer read and write one model member through an IObjectAccessor, by the
 * member's name. Type is the member's declared type. Read works out the runtime type of the value
 * it returns unless TypeOverride is set. Write passes the value straight to the accessor's Set,
 * which does the casting.
 */
using System;
using System.Linq;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace NORSANEX.Manifests.AppleYAML
{
    /// <summary>
    /// Describes one member listed by StaticTypeInspector. Reading and writing go through the
    /// member's accessor by name, so no reflection over the model types is needed.
    /// </summary>
    public class StaticPropertyDescriptor : IPropertyDescriptor
    {
        private readonly ITypeResolver _typeResolver;
        private readonly IObjectAccessor _accessor;
        private readonly Attribute[] _attributes;

        public StaticPropertyDescriptor(ITypeResolver typeResolver, IObjectAccessor accessor, string name, bool canWrite, Type type, Attribute[] attributes)
        {
            _typeResolver = typeResolver;
            _accessor = accessor;
            _attributes = attributes;
            Name = name;
            CanWrite = canWrite;
            Type = type;
            ScalarStyle = ScalarStyle.Any;
        }

        public string Name { get; }
        public bool CanWrite { get; }
        public Type Type { get; }
        public Type TypeOverride { get; set; }
        public int Order { get; set; }
        public ScalarStyle ScalarStyle { get; set; }

        public T GetCustomAttribute<T>() where T : Attribute
        {
            // The attributes array must not be null, because OfType throws on a null source. When
            // no attribute of type T is present, the result is null.
            return _attributes.OfType<T>().FirstOrDefault();
        }

        public IObjectDescriptor Read(object target)
        {
            var value = _accessor.Read(Name, target);
            // A TypeOverride, when set, takes precedence over the resolver. Otherwise the resolver
            // weighs the declared type against the value that was read.
            var actualType = TypeOverride ?? _typeResolver.Resolve(Type, value);
            return new ObjectDescriptor(value, actualType, Type, ScalarStyle);
        }

        public void Write(object target, object value)
        {
            _accessor.Set(Name, target, value);
        }
    }
}
