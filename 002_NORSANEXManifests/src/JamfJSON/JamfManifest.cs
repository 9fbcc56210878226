/*
 * Describes the shape of a JSON Schema-style manifest document, read and written by
 * System.Text.Json through the JsonPropertyName attributes. Manifest holds a top-level title,
 * description and a map of named Property entries. Each Property can nest further Property values
 * through AnyOf, Items and Properties, so one recursive type covers objects, arrays and
 * alternatives.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace NORSANEX.Manifests.JamfJSON
{
    public class InputAttributes
    {
        [JsonPropertyName("placeholder")]
        public string Placeholder { get; set; }
    }

    public struct Link
    {
        [JsonPropertyName("rel")]
        public string Rel { get; set; }

        [JsonPropertyName("href")]
        public string Href { get; set; }

        /// <summary>
        /// System.Text.Json binds constructor parameters to properties by name without regard to
        /// case, so the parameters Rel and Href fill the matching properties when a Link is read.
        /// </summary>
        [JsonConstructor]
        public Link(string Rel, string Href)
        {
            this.Rel = Rel;
            this.Href = Href;
        }
    }

    public class PropertyOptions
    {
        [JsonPropertyName("enum_titles")]
        public IList<object> EnumTitles { get; set; }

        [JsonPropertyName("infoText")]
        public string InfoText { get; set; }

        [JsonPropertyName("inputAttributes")]
        public InputAttributes InputAttributes { get; set; }
    }

    public class Property
    {
        [JsonPropertyName("anyOf")]
        public IList<Property> AnyOf { get; set; }

        /// <summary>
        /// Typed as object because a JSON default can be a string, number, boolean, array or
        /// object; System.Text.Json fills an object-typed property with a JsonElement when reading.
        /// </summary>
        [JsonPropertyName("default")]
        public object Default { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("enum")]
        public IList<object> Enum { get; set; }

        [JsonPropertyName("items")]
        public Property Items { get; set; }

        [JsonPropertyName("links")]
        public IList<Link> Links { get; set; }

        /// <summary>
        /// Typed as object so that both integer and fractional bounds fit, as with Minimum below.
        /// </summary>
        [JsonPropertyName("maximum")]
        public object Maximum { get; set; }

        [JsonPropertyName("minimum")]
        public object Minimum { get; set; }

        /// <summary>
        /// Nullable, like the other length and item counts, so a missing keyword stays null and is
        /// told apart from an explicit limit of 0.
        /// </summary>
        [JsonPropertyName("maxLength")]
        public int? MaxLength { get; set; }

        [JsonPropertyName("minLength")]
        public int? MinLength { get; set; }

        [JsonPropertyName("maxItems")]
        public int? MaxItems { get; set; }

        [JsonPropertyName("minItems")]
        public int? MinItems { get; set; }

        [JsonPropertyName("options")]
        public PropertyOptions Options { get; set; }

        [JsonPropertyName("pattern")]
        public string Pattern { get; set; }

        /// <summary>
        /// Keys are the member names as they appear in the JSON object, and each value is itself a
        /// full Property that may nest further.
        /// </summary>
        [JsonPropertyName("properties")]
        public Dictionary<string, Property> Properties { get; set; }

        [JsonPropertyName("property_order")]
        public int? PropertyOrder { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }
    }

    public class Manifest
    {
        [JsonPropertyName("title")]
        public string Title { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("properties")]
        public Dictionary<string, Property> Properties { get; set; }
    }
}
