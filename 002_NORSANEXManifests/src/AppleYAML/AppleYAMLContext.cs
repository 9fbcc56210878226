/*
 * Reads the YAML payload description model into objects without reflection. ReadManifest builds a
 * deserializer around a new AppleYAMLContext. YamlDotNet then asks the context which types are
 * known, resolves runtime types through StaticTypeResolver, gets member lists from
 * StaticTypeInspector, and gets new instances and collections from AppleYAMLObjectFactory.
 * KnownTypes, Create, CreateArray and the Is/Get type checks must all agree with each other. If a
 * model type or collection shape is added to one of them and not the others, deserialization
 * throws ArgumentOutOfRangeException as soon as that shape turns up in a document.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.ObjectFactories;
using YamlDotNet.Serialization.TypeResolvers;

namespace NORSANEX.Manifests.AppleYAML
{
    /// <summary>
    /// Static deserialization context for the YAML model: the reader gets its members from
    /// StaticTypeInspector and its objects from AppleYAMLObjectFactory, without reflection.
    /// </summary>
    public class AppleYAMLContext : StaticContext
    {
        private readonly ITypeResolver typeResolver = new StaticTypeResolver();
        private readonly StaticObjectFactory objectFactory = new AppleYAMLObjectFactory();
        /// <summary>
        /// This field has no initializer because a C# field initializer cannot read another
        /// instance field. The constructor builds it over the same resolver that GetTypeResolver
        /// returns, so member lookups and type resolution share one resolver.
        /// </summary>
        private readonly ITypeInspector typeInspector;

        public AppleYAMLContext()
        {
            typeInspector = new StaticTypeInspector(typeResolver);
        }

        /// <summary>
        /// Reads a YAML payload description. Keys the model does not describe are skipped.
        /// </summary>
        public static Manifest ReadManifest(string yaml)
        {
            // A new context and a new deserializer are made on every call, so nothing built for
            // one document is reused for the next.
            var deserializer = new StaticDeserializerBuilder(new AppleYAMLContext())
                .IgnoreUnmatchedProperties()
                .Build();
            return deserializer.Deserialize<Manifest>(yaml);
        }

        /// <summary>
        /// Membership is by exact Type. Manifest[] or List&lt;string&gt; counts as unknown even
        /// though its element type is listed.
        /// </summary>
        public override bool IsKnownType(Type type) => AppleYAMLObjectFactory.KnownTypes.Contains(type);

        public override ITypeResolver GetTypeResolver() => typeResolver;

        public override StaticObjectFactory GetFactory() => objectFactory;

        public override ITypeInspector GetTypeInspector() => typeInspector;
    }

    /// <summary>
    /// Creates the model objects and the collections the model and untyped values use
    /// (sequences read into an object become List&lt;object&gt;, mappings Dictionary&lt;object, object&gt;).
    /// </summary>
    public class AppleYAMLObjectFactory : StaticObjectFactory
    {
        /// <summary>
        /// Every entry needs a matching branch in Create (classes, lists and dictionaries) or in
        /// CreateArray (arrays), or reading that shape throws. The two untyped collection shapes at
        /// the end receive sequences and mappings whose target type is object.
        /// </summary>
        internal static readonly HashSet<Type> KnownTypes = new HashSet<Type>
        {
            typeof(Manifest), typeof(Payload), typeof(PayloadKey), typeof(Range), typeof(Repetition),
            typeof(SharedIPad), typeof(SupportedOS), typeof(SupportedOSes), typeof(UserEnrollment),
            typeof(PayloadKey[]), typeof(object[]), typeof(string[]),
            typeof(List<Dictionary<string, object>>), typeof(Dictionary<string, object>),
            typeof(List<object>), typeof(Dictionary<object, object>)
        };

        /// <summary>
        /// Types are matched exactly and the first hit returns. Array types have no branch here and
        /// reach the exception, because they are built by CreateArray.
        /// </summary>
        public override object Create(Type type)
        {
            if (type == typeof(Manifest)) return new Manifest();
            if (type == typeof(Payload)) return new Payload();
            if (type == typeof(PayloadKey)) return new PayloadKey();
            if (type == typeof(Range)) return new Range();
            if (type == typeof(Repetition)) return new Repetition();
            if (type == typeof(SharedIPad)) return new SharedIPad();
            if (type == typeof(SupportedOS)) return new SupportedOS();
            if (type == typeof(SupportedOSes)) return new SupportedOSes();
            if (type == typeof(UserEnrollment)) return new UserEnrollment();
            if (type == typeof(List<Dictionary<string, object>>)) return new List<Dictionary<string, object>>();
            if (type == typeof(Dictionary<string, object>)) return new Dictionary<string, object>();
            if (type == typeof(List<object>)) return new List<object>();
            if (type == typeof(Dictionary<object, object>)) return new Dictionary<object, object>();
            throw new ArgumentOutOfRangeException(nameof(type), $"Unknown type: {type}");
        }

        /// <summary>
        /// The caller gives the element count, so the array is made at its final size. For example,
        /// three payload keys give new PayloadKey[3].
        /// </summary>
        public override Array CreateArray(Type type, int count)
        {
            if (type == typeof(PayloadKey[])) return new PayloadKey[count];
            if (type == typeof(object[])) return new object[count];
            if (type == typeof(string[])) return new string[count];
            throw new ArgumentOutOfRangeException(nameof(type), $"Unknown array type: {type}");
        }

        /// <summary>
        /// Only these two shapes are filled as mappings. Dictionary&lt;object, object&gt; is the
        /// shape that untyped mappings take.
        /// </summary>
        public override bool IsDictionary(Type type) => type == typeof(Dictionary<string, object>) || type == typeof(Dictionary<object, object>);

        public override bool IsArray(Type type) => type == typeof(PayloadKey[]) || type == typeof(object[]) || type == typeof(string[]);

        public override bool IsList(Type type) => type == typeof(List<Dictionary<string, object>>) || type == typeof(List<object>);

        /// <summary>
        /// Example: each entry of Notes is a Dictionary&lt;string, object&gt;, so its keys are read
        /// as strings, while untyped mappings keep object keys.
        /// </summary>
        public override Type GetKeyType(Type type)
        {
            if (type == typeof(Dictionary<string, object>)) return typeof(string);
            if (type == typeof(Dictionary<object, object>)) return typeof(object);
            throw new ArgumentOutOfRangeException(nameof(type), $"Not a dictionary type: {type}");
        }

        /// <summary>
        /// Returns the element type for arrays and lists and the value type for dictionaries.
        /// Example: List&lt;Dictionary&lt;string, object&gt;&gt; yields Dictionary&lt;string,
        /// object&gt;, so each note is read as a mapping whose values are untyped objects, and
        /// those objects fall back to List&lt;object&gt; or Dictionary&lt;object, object&gt;.
        /// </summary>
        public override Type GetValueType(Type type)
        {
            if (type == typeof(PayloadKey[])) return typeof(PayloadKey);
            if (type == typeof(string[])) return typeof(string);
            if (type == typeof(List<Dictionary<string, object>>)) return typeof(Dictionary<string, object>);
            if (type == typeof(object[]) || type == typeof(List<object>) || IsDictionary(type)) return typeof(object);
            throw new ArgumentOutOfRangeException(nameof(type), $"Not a collection type: {type}");
        }

        // The model has no serialization callbacks.
        public override void ExecuteOnDeserializing(object value) { }

        public override void ExecuteOnDeserialized(object value) { }

        public override void ExecuteOnSerializing(object value) { }

        public override void ExecuteOnSerialized(object value) { }
    }
}
