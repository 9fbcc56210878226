/*
 * Loads a bundle directory that holds a Contents/Resources folder with a .manifest property list
 * and, optionally, en.lproj/Localizable.strings, and produces a merged profile manifest. The
 * constructor checks the layout and parses the manifest at once. The English strings file is read
 * only on first use, through a Lazy. GetManifest fills in the title, description and domain and
 * copies them as defaults into the template's payload subkeys. It then merges the strings-derived
 * subkeys and finally layers the result over the template through ManifestMerger. GetManifest
 * edits the stored manifest dictionary, so a second call starts from the edited state.
 */
using Claunia.PropertyList;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NORSANEX.Manifests.ManifestBundle
{
    public class Bundle
    {
        private DirectoryInfo resourcesDirectoryInfo;
        private NSDictionary manifest;
        private Lazy<StringsFile> EnglishStringsFile;
        private FileInfo manifestFileInfo;

        /// <summary>
        /// Throws a plain Exception when the directory, its Contents/Resources folder or a
        /// .manifest file is missing, or when the manifest's root is not a dictionary.
        /// </summary>
        public Bundle(string path)
        {
            DirectoryInfo bundleDirectoryInfo = new DirectoryInfo(path);

            if (!bundleDirectoryInfo.Exists)
            {
                throw new Exception("No bundle found at path.");
            }

            DirectoryInfo resourcesDirectoryInfo = new DirectoryInfo(Path.Combine(path, Path.Combine("Contents", "Resources")));
            if (!resourcesDirectoryInfo.Exists)
            {
                throw new Exception("Bundle has no Resources directory.");
            }

            this.resourcesDirectoryInfo = resourcesDirectoryInfo;

            // The extension match is exact and case-sensitive, so "x.MANIFEST" is not found; if
            // several files match, the one GetFiles lists first is used.
            FileInfo? manifestFileInfo = resourcesDirectoryInfo.GetFiles().FirstOrDefault(file => file.Extension.Equals(".manifest"));
            if (manifestFileInfo == null)
            {
                throw new Exception("Bundle has no manifest.");
            }

            this.manifestFileInfo = manifestFileInfo;

            // A manifest whose root parses as anything other than a dictionary, for example an
            // array, is reported as corrupted.
            if (PropertyListParser.Parse(manifestFileInfo.FullName) is not NSDictionary manifest)
            {
                throw new Exception("Bundle manifest is corrupted.");
            }

            this.manifest = manifest;

            // GetEnglishStringsFile returns null on any failure, so EnglishStringsFile.Value may
            // be null and callers must check it.
            EnglishStringsFile = new Lazy<StringsFile>(() => GetEnglishStringsFile());
        }

        public NSDictionary GetManifest()
        {
            string? pfmName = null;
            // pfm_name is the prefix used for lookups in the strings file and is removed from the
            // manifest once read. For example, pfm_name "Foo" together with a strings entry
            // "Foo.pfm_title" = "Bar" leads below to manifest["pfm_title"] = "Bar" and pfmTitle =
            // "Bar".
            if (manifest.TryGetValue("pfm_name", out NSObject pfmNameObject))
            {
                if (pfmNameObject is NSString pfmNameString)
                {
                    pfmName = pfmNameString.ToString();
                    manifest.Remove("pfm_name");
                }
            }

            string? pfmTitle = null;
            string? pfmDescription = null;

            if (pfmName != null)
            {
                StringsFile? englishStringsFile = EnglishStringsFile.Value;
                if (englishStringsFile != null)
                {
                    if (englishStringsFile.PFMValuesForKeyName(pfmName) is Dictionary<string, string> stringsPfmValues)
                    {
                        foreach (KeyValuePair<string, string> stringsPfmValueEntry in stringsPfmValues)
                        {
                            string stringsPfmValueKey = stringsPfmValueEntry.Key;
                            string stringsPfmValueValue = stringsPfmValueEntry.Value;
                            // Empty localized values are skipped, so they never blank out text
                            // that the manifest already has.
                            if (!string.IsNullOrEmpty(stringsPfmValueValue))
                            {
                                manifest[stringsPfmValueKey] = new NSString(stringsPfmValueValue);
                                switch (stringsPfmValueKey)
                                {
                                    case "pfm_description":
                                        pfmDescription = stringsPfmValueValue;
                                        break;
                                    case "pfm_title":
                                        pfmTitle = stringsPfmValueValue;
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // The manifest's own pfm_title is used only when the strings file supplied none, or an
            // empty one.
            if (pfmTitle == null)
            {
                if (manifest.TryGetValue("pfm_title", out NSObject pfmTitleObject))
                {
                    if (pfmTitleObject is NSString pfmTitleString)
                    {
                        pfmTitle = pfmTitleString.ToString();
                    }
                }
            }

            if (pfmDescription == null)
            {
                if (manifest.TryGetValue("pfm_description", out NSObject pfmDescriptionObject))
                {
                    if (pfmDescriptionObject is NSString pfmDescriptionString)
                    {
                        pfmDescription = pfmDescriptionString.ToString();
                    }
                }
            }

            string pfmDomain;
            if (manifest.TryGetValue("pfm_domain", out NSObject pfmDomainObject) && pfmDomainObject is NSString pfmDomainString)
            {
                pfmDomain = pfmDomainString.ToString();
            }
            else
            {
                // Strips the extension from the file name, so "org.sample.app.manifest" yields
                // "org.sample.app". The value is written back so that the merged output carries a
                // pfm_domain.
                pfmDomain = manifestFileInfo.Name.Remove(manifestFileInfo.Name.Length - manifestFileInfo.Extension.Length);
                manifest["pfm_domain"] = new NSString(pfmDomain);
            }

            NSDictionary? template = ManifestBuilder.GetPFMTemplate();
            if (template.TryGetValue("pfm_subkeys", out NSObject templateSubkeysObject))
            {
                if (templateSubkeysObject is NSArray templateSubkeysArray)
                {
                    if (pfmTitle != null)
                    {
                        // Finds the first template subkey that is a dictionary with a string
                        // pfm_name of PayloadDisplayName. Non-dictionary entries and entries
                        // without such a name are passed over, and only the first match gets the
                        // new default.
                        if (templateSubkeysArray.FirstOrDefault(subkey => ((subkey as NSDictionary)?.TryGetValue("pfm_name", out NSObject pfmNameObject) ?? false) && (pfmNameObject is NSString pfmNameString) && (pfmNameString.ToString() == "PayloadDisplayName")) is NSDictionary payloadDisplayNameSubkey)
                        {
                            payloadDisplayNameSubkey["pfm_default"] = new NSString(pfmTitle);
                        }
                    }

                    if (pfmDescription != null)
                    {
                        if (templateSubkeysArray.FirstOrDefault(subkey => ((subkey as NSDictionary)?.TryGetValue("pfm_name", out NSObject pfmNameObject) ?? false) && (pfmNameObject is NSString pfmNameString) && (pfmNameString.ToString() == "PayloadDescription")) is NSDictionary payloadDescriptionSubkey)
                        {
                            payloadDescriptionSubkey["pfm_default"] = new NSString(pfmDescription);
                        }
                    }

                    // PayloadType and PayloadIdentifier both default to the domain.
                    if (templateSubkeysArray.FirstOrDefault(subkey => ((subkey as NSDictionary)?.TryGetValue("pfm_name", out NSObject pfmNameObject) ?? false) && (pfmNameObject is NSString pfmNameString) && (pfmNameString.ToString() == "PayloadType")) is NSDictionary payloadTypeSubkey)
                    {
                        payloadTypeSubkey["pfm_default"] = new NSString(pfmDomain);
                    }

                    if (templateSubkeysArray.FirstOrDefault(subkey => ((subkey as NSDictionary)?.TryGetValue("pfm_name", out NSObject pfmNameObject) ?? false) && (pfmNameObject is NSString pfmNameString) && (pfmNameString.ToString() == "PayloadIdentifier")) is NSDictionary payloadIdentifierSubkey)
                    {
                        payloadIdentifierSubkey["pfm_default"] = new NSString(pfmDomain);
                    }
                }
            }

            NSDictionary mergedManifest = manifest;

            // When the strings file exists, GetPFMSupport gives its pfm values as a pfm_subkeys
            // array, and these are merged with the manifest listed first. When Value is null, the
            // null-conditional operator skips this merge.
            if (EnglishStringsFile.Value?.GetPFMSupport() is NSDictionary stringsPFM)
            {
                mergedManifest = NSObject.Wrap(ManifestMerger.MergeManifests(new List<Dictionary<string, object>> { mergedManifest.ToDictionary(), stringsPFM.ToDictionary() }, ManifestMerger.MergeOptions.SkipNewSubkeys));
            }

            if (template != null)
            {
                // The template is listed before the manifest in this second merge, which uses
                // MergeOptions.None, unlike the first.
                mergedManifest = NSObject.Wrap(ManifestMerger.MergeManifests(new List<Dictionary<string, object>> { template.ToDictionary(), mergedManifest.ToDictionary() }, ManifestMerger.MergeOptions.None));
            }

            return mergedManifest;
        }

        /// <summary>
        /// Looks for the en.lproj folder and then Localizable.strings by exact name. Any exception,
        /// including StringsFileParsingFailed or an I/O error, is caught and gives null, so a bad
        /// strings file never stops GetManifest.
        /// </summary>
        private StringsFile? GetEnglishStringsFile()
        {
            try
            {
                DirectoryInfo? englishLocalizationDirectory = resourcesDirectoryInfo.GetDirectories().FirstOrDefault(directory => directory.Name.Equals("en.lproj"));
                if (englishLocalizationDirectory != null)
                {
                    if (englishLocalizationDirectory.GetFiles().FirstOrDefault(file => file.Name.Equals("Localizable.strings")) is FileInfo englishStringsFileInfo)
                    {
                        return new StringsFile(englishStringsFileInfo.FullName);
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
