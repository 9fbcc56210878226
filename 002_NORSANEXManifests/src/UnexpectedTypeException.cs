/*
 * Exception thrown by PlistToManifestConverter when a plist value has no matching key prototype
 * builder.
 */
using System;

namespace NORSANEX.Manifests
{
    public class UnexpectedTypeException : Exception
    {
        public UnexpectedTypeException()
            : base(DefaultMessage)
        {
        }

        private static readonly string DefaultMessage = "The value provided is of an unexpected type.";
    }
}
