/*
 * Mutable holder pairing a group name with a list of keys and OriginalControlName.
 */
using System.Collections.Generic;

namespace NORSANEX.Manifests {
    public class SegmentGroup
    {
        public string GroupName;
        public List<string> GroupKeys;
        public string OriginalControlName;
        public SegmentGroup() { }
    }
}
