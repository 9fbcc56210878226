using System.Collections.Generic;
using System.Linq;
using Claunia.PropertyList;

namespace NORSANEX.Manifests.Models.PFM.Builders
{
    /// <summary>
    /// Describes one manifest key by name and plist type and produces its subkey dictionary.
    /// </summary>
    public abstract class KeyPrototypeBuilder
    {
        /// <summary>
        /// Null for array elements, which are unnamed.
        /// </summary>
        public string Name { get; set; }

        internal abstract PFMGenerator.PlistType PlistType { get; }

        public virtual NSDictionary Build()
        {
            var subkey = new NSDictionary();
            if (Name != null)
            {
                subkey["pfm_name"] = new NSString(Name);
            }
            subkey["pfm_type"] = new NSString(PFMGenerator.PlistTypeString(PlistType));
            return subkey;
        }
    }

    public class BooleanKeyPrototypeBuilder : KeyPrototypeBuilder
    {
        internal override PFMGenerator.PlistType PlistType => PFMGenerator.PlistType.Boolean;
    }

    public class RealKeyPrototypeBuilder : KeyPrototypeBuilder
    {
        internal override PFMGenerator.PlistType PlistType => PFMGenerator.PlistType.Real;
    }

    public class IntegerKeyPrototypeBuilder : KeyPrototypeBuilder
    {
        internal override PFMGenerator.PlistType PlistType => PFMGenerator.PlistType.Integer;
    }

    public class StringKeyPrototypeBuilder : KeyPrototypeBuilder
    {
        internal override PFMGenerator.PlistType PlistType => PFMGenerator.PlistType.String;
    }

    public class DataKeyPrototypeBuilder : KeyPrototypeBuilder
    {
        internal override PFMGenerator.PlistType PlistType => PFMGenerator.PlistType.Data;
    }

    public class DateKeyPrototypeBuilder : KeyPrototypeBuilder
    {
        internal override PFMGenerator.PlistType PlistType => PFMGenerator.PlistType.Date;
    }

    /// <summary>
    /// A key holding other keys: the element descriptions of an array or the members of a
    /// dictionary, written as pfm_subkeys.
    /// </summary>
    public abstract class CollectionKeyPrototypeBuilder : KeyPrototypeBuilder
    {
        public List<KeyPrototypeBuilder> SubkeyPrototypeBuilders { get; } = new List<KeyPrototypeBuilder>();

        public void AddKeyPrototype(KeyPrototypeBuilder builder)
        {
            SubkeyPrototypeBuilders.Add(builder);
        }

        public void AddKeyPrototypes(List<KeyPrototypeBuilder> builders)
        {
            SubkeyPrototypeBuilders.AddRange(builders);
        }

        public override NSDictionary Build()
        {
            var subkey = base.Build();
            if (SubkeyPrototypeBuilders.Count > 0)
            {
                subkey["pfm_subkeys"] = new NSArray(SubkeyPrototypeBuilders.Select(builder => (NSObject)builder.Build()).ToArray());
            }
            return subkey;
        }
    }

    public class ArrayKeyPrototypeBuilder : CollectionKeyPrototypeBuilder
    {
        internal override PFMGenerator.PlistType PlistType => PFMGenerator.PlistType.Array;
    }

    public class DictionaryKeyPrototypeBuilder : CollectionKeyPrototypeBuilder
    {
        internal override PFMGenerator.PlistType PlistType => PFMGenerator.PlistType.Dictionary;

        /// <summary>
        /// Named subkey builders by name; for a repeated name the first one is kept.
        /// </summary>
        public Dictionary<string, KeyPrototypeBuilder> GetBuilderNameMapping()
        {
            var mapping = new Dictionary<string, KeyPrototypeBuilder>();
            foreach (var builder in SubkeyPrototypeBuilders)
            {
                if (builder.Name != null && !mapping.ContainsKey(builder.Name))
                {
                    mapping[builder.Name] = builder;
                }
            }
            return mapping;
        }

        /// <summary>
        /// Two dictionaries can be described as one when no key name they share has different
        /// types in them.
        /// </summary>
        public bool IsCompatibleWith(DictionaryKeyPrototypeBuilder other)
        {
            var mapping = GetBuilderNameMapping();
            foreach (var otherBuilder in other.GetBuilderNameMapping().Values)
            {
                if (mapping.TryGetValue(otherBuilder.Name, out var builder) && builder.PlistType != otherBuilder.PlistType)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
