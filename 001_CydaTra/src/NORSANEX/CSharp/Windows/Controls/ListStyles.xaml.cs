using System.Windows;

namespace NORSANEX.CSharp.Windows.Controls
{
    /// <summary>
    /// The templates of the NORSANEX lists, with the parts TraitListBoxMouseEvents looks up by
    /// name. One instance is shared by all lists.
    /// </summary>
    public partial class ListStyles : ResourceDictionary
    {
        private static ListStyles _Shared;

        public ListStyles()
        {
            InitializeComponent();
        }

        internal static void Apply(System.Windows.Controls.ListBox list, string styleKey)
        {
            _Shared = _Shared ?? new ListStyles();
            list.Resources.MergedDictionaries.Add(_Shared);
            list.Style = (Style)_Shared[styleKey];
        }
    }
}
