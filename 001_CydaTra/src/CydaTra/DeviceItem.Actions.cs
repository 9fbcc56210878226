/*
 * Gives each DeviceItem a freshly built list of toolkit actions and the fixed catalog of datasets.
 * Dataset pairs an identifier with a localization key and a symbol, and works out its display name
 * and icon each time they are read.
 */
using NORSANEX;
using System.Collections.Generic;
using System.Windows.Media;
using ViewKit;

namespace CydaTra
{
    public partial class DeviceItem
    {
        /// <summary>The toolkit's actions for the device, asked anew each time.</summary>
        public List<DeviceAction> Actions => DeviceAction.Actions(this);

        /// <summary>The kinds of data the full application shows for a device.</summary>
        public IEnumerable<Dataset> Datasets => Dataset.All;
    }

    public class Dataset
    {
        /// <summary>
        /// Every DeviceItem's Datasets returns this one list object, so a change to it shows for
        /// all devices.
        /// </summary>
        public static readonly List<Dataset> All = new List<Dataset>
        {
            new Dataset("Photos", "Photos(App)_Label", UISymbols.DatasetPhotos),
            new Dataset("Messages", "Messages(App)_Label", UISymbols.DatasetMessages),
            new Dataset("WhatsApp", "WhatsApp(App)_Label", UISymbols.DatasetWhatsup),
            new Dataset("Media", "Music(App)_Label", UISymbols.DatasetMusic),
            new Dataset("Contacts", "Contacts(App)_Label", UISymbols.DatasetPhone),
            new Dataset("Calendar", "Calendar(App)_Label", UISymbols.DatasetCalendar),
            new Dataset("Notes", "Notes(App)_Label", UISymbols.DatasetNotes),
            new Dataset("Safari", "Safari(App)_Label", UISymbols.DatasetSafari),
            new Dataset("VoiceMemos", "VoiceMemos(App)_Label", UISymbols.DatasetVoice),
            new Dataset("Voicemail", "Voicemail(App)_Label", UISymbols.DatasetVoicemail),
            new Dataset("Books", "Books(Dataset)_Label", UISymbols.DatasetBooks),
            new Dataset("Files", "Files(App)_Label", UISymbols.DatasetFiles),
        };

        /// <summary>The dataset's identifier, as the full application knows it.</summary>
        public string Identifier { get; }

        readonly string NameKey;
        readonly UISymbol Symbol;

        /// <summary>
        /// Private, so Dataset objects are made only inside this class, in All.
        /// </summary>
        Dataset(string identifier, string nameKey, UISymbol symbol)
        {
            Identifier = identifier;
            NameKey = nameKey;
            Symbol = symbol;
        }

        /// <summary>
        /// Localized on every read rather than stored, so the name follows the localization in
        /// effect when it is asked for.
        /// </summary>
        public string Name => L10N.Localize(NameKey);

        public ImageSource ColorIcon => Symbol.Image.Value;
    }
}
