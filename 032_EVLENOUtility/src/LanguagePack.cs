using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;

namespace EVLENO.Utility
{
    /// <summary>
    /// The languages the language pack holds names in.
    /// </summary>
    public enum MyLanguages
    {
        Unknown,
        English
    }

    /// <summary>
    /// The work item fields, data elements and captions whose names the language pack lists. Id is
    /// the first (default) value.
    /// </summary>
    public enum MyField
    {
        Id,
        ID,
        SystemId,
        WorkItemTitle,
        Title,
        Type,
        WorkItemType,
        SystemWorkItemType,
        MyType,
        MyNumber,
        Description,
        ChangedDate,
        SystemChangedDate,
        EditedOn,
        EditedBy,
        CreationDateTime,
        ModificationDateTime,
        AuthorStatus,
        ParticipantStatus,
        ParticipantDueDate,
        OrganizationalUnit,
        Reasons,
        Multiline,
        RichTextEditor,
        FieldsTag,
        List,
        LinkType,
        BadgeNameText,
        ReferenceNumberText,
        quotaResultID,
        quotaIDListId,
        systemIDListId,
        TestCaseSteps,
        Testcase_Steps_Field_Names,
        AddedByText,
        CreatedByText,
        EditedByText,
        Changed_By_Title,
        Created_On_Title,
        Edited_By_Title,
        Save,
        Back,
        Next,
        Apply,
        Btn_Save,
        Btn_Apply
    }

    /// <summary>
    /// The names work item fields, data elements and captions go by in each language, read from the
    /// embedded LanguagePack.xml, plus the current culture's name from the add-in's language
    /// resources. Also the right-to-left test for text.
    /// </summary>
    public sealed class LanguagePack
    {
        private static readonly Lazy<LanguagePack> LazyInstance = new Lazy<LanguagePack>(() => new LanguagePack());
        private static ResourceManager _languageResource;

        /// <summary>Per language: culture name and the names of each field, in file order.</summary>
        private readonly List<Tuple<MyLanguages, string, ILookup<string, string>>> _languages;

        private LanguagePack()
        {
            using (var stream = typeof(LanguagePack).Assembly.GetManifestResourceStream("EVLENO.Utility.LanguagePack.xml"))
            {
                _languages = XDocument.Load(stream).Root.Elements("Language").Select(language => Tuple.Create(
                    (MyLanguages)Enum.Parse(typeof(MyLanguages), (string)language.Attribute("name")),
                    (string)language.Attribute("culture"),
                    language.Elements("Field").ToLookup(field => (string)field.Attribute("name"), field => field.Value))).ToList();
            }
        }

        public static LanguagePack Instance
        {
            get { return LazyInstance.Value; }
        }

        /// <summary>The field's first name in the language; null when the pack has none.</summary>
        public string this[MyLanguages language, MyField field]
        {
            get
            {
                var names = _languages.Where(l => l.Item1 == language).Select(l => l.Item3[field.ToString()]).FirstOrDefault();
                return names == null ? null : names.FirstOrDefault();
            }
        }

        /// <summary>
        /// Uses the assembly's language resources (baseName) for the current culture's names; an
        /// assembly without them leaves the pack's own names.
        /// </summary>
        public static void InitializeLanguageResource(Assembly assembly, string baseName)
        {
            _languageResource = new ResourceManager(baseName, assembly);
        }

        /// <summary>
        /// Every name the fields go by in every language of the pack, and in the current culture's
        /// language resources.
        /// </summary>
        public static List<string> GetList(params MyField[] fields)
        {
            var names = new List<string>();
            foreach (var field in fields)
            {
                names.AddRange(Instance._languages.SelectMany(l => l.Item3[field.ToString()]));
                var resourceName = ReadLanguageResource(field);
                if (!string.IsNullOrEmpty(resourceName))
                {
                    names.Add(resourceName);
                }
            }
            return names.Distinct().ToList();
        }

        /// <summary>
        /// The field's name in the language of the culture (e.g. "en-US" or "en"), or in English when
        /// the pack has not that language.
        /// </summary>
        public static string GetLanguageValue(string cultureName, MyField field)
        {
            var language = Instance._languages.FirstOrDefault(l => string.Equals(l.Item2, cultureName, StringComparison.OrdinalIgnoreCase))
                ?? Instance._languages.FirstOrDefault(l => !string.IsNullOrEmpty(cultureName) && cultureName.StartsWith(l.Item2 + "-", StringComparison.OrdinalIgnoreCase));
            return Instance[language == null ? MyLanguages.English : language.Item1, field];
        }

        private static string ReadLanguageResource(MyField field)
        {
            try
            {
                return _languageResource?.GetString(field.ToString(), CultureInfo.CurrentUICulture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        /// <summary>
        /// True when the text holds a letter of a right-to-left script (Hebrew, Arabic, Syriac,
        /// Thaana or their presentation forms).
        /// </summary>
        public static bool IsRtlLanguage(string text)
        {
            return !string.IsNullOrEmpty(text) && text.Any(c =>
                (c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'));
        }
    }
}
