using System;

namespace SmartOffice.Word.OpenXml.TemplateLibrary
{
    /// <summary>
    /// Enum uses to pass in the available template to open xml template factory to create it.
    /// </summary>
    public enum AvailableTemplates
    {
        /// <summary>
        /// Numbering starts at 1, so default(AvailableTemplates), which is 0, names no template.
        /// </summary>
        Table = 1,

        Form = 2
    }
}
