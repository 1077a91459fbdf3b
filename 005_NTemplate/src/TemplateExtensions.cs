using System.Collections.Generic;

namespace NTemplate
{
    /// <summary>
    /// Lets a loaded template collection be filtered as an extension call, as <see cref="Engine"/> does.
    /// </summary>
    public static class TemplateExtensions
    {
        /// <summary>
        /// The templates applicable to the datacontext, in their order; the others are left out.
        /// </summary>
        public static IEnumerable<ITemplate<T, TT>> GetApplicableTemplates<T, TT>(this IEnumerable<ITemplate<T, TT>> templates, T datacontext)
        {
            return Engine.GetApplicableTemplates(templates, datacontext);
        }
    }
}
