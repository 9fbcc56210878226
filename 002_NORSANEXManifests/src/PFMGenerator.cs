/*
 * Defines the plist value types a manifest subkey can have, and the lowercase text written to
 * pfm_type; the Jamf JSON converter picks a PlistType and stores PlistTypeString of it.
 */
using System;
using System.Collections.Generic;
using Claunia.PropertyList;

namespace NORSANEX.Manifests
{
    public class PFMGenerator
    {
        internal enum PlistType
        {
            Array,
            Boolean,
            Date,
            Data,
            Dictionary,
            Integer,
            Real,
            String
        }

        /// <summary>
        /// Each member maps to its lowercase name, with Dictionary becoming "dictionary". A value
        /// outside the enum gives an empty string.
        /// </summary>
        internal static string PlistTypeString(PlistType plistType)
        {
            switch (plistType)
            {
                case PlistType.Array:
                    return "array";
                case PlistType.Boolean:
                    return "boolean";
                case PlistType.Date:
                    return "date";
                case PlistType.Data:
                    return "data";
                case PlistType.Dictionary:
                    return "dictionary";
                case PlistType.Integer:
                    return "integer";
                case PlistType.Real:
                    return "real";
                case PlistType.String:
                    return "string";
                default:
                    return "";
            }   
        }
    }
}
