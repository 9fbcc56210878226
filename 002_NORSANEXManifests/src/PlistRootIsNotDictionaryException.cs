/*
 * Exception thrown by PlistToManifestConverter.Convert when the plist root is not a dictionary.
 */
using System;

namespace NORSANEX.Manifests
{
    public class PlistRootIsNotDictionaryException : Exception
    {
        public PlistRootIsNotDictionaryException()
            : base(DefaultMessage)
        {
        }

        private static readonly string DefaultMessage = "The root item of the plist is not a dictionary.";
    }
}
