/*
 * A composite template that is always applicable but never a match candidate. Applying it runs
 * each child template, in the order Children yields them, on the same data context and returns an
 * empty string, discarding the children's results.
 */
using System;
using System.Collections.Generic;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;

namespace SmartOffice.Word.TemplateLibrary.GroupTemplates
{
    class FieldTemplate : NTemplate.BaseTemplate<DataContextTag, string>
    {
        public override bool IsApplicable(DataContextTag datacontext)
        {
            return true;
        }

        public override bool IsMatchApplicable(DataContextTag datacontext)
        {
            return false;
        }

        public override string ApplyTemplate(DataContextTag dataContext)
        {
            IEnumerable<NTemplate.ITemplate<DataContextTag, string>> children = Children;
            
            foreach (var child in children)
            {
                child.ApplyTemplate(dataContext);
            }
            return String.Empty;
        }
    }
}
