/*
 * Returns the string key in SharedIPad.ModeStringsMap whose value is the given mode, or the
 * default key when no pair matches.
 */
using System.Linq;

namespace NORSANEX.Manifests.cydaTraPFM
{
    public static class SharedIPadExtensions
    {
        public static string RawValue(this SharedIPad.Modes mode)
        {
            return SharedIPad.ModeStringsMap.FirstOrDefault(keyValuePair => keyValuePair.Value == mode).Key;
        }
    }
}
