/*
 * A placeholder template: it is never applicable or match-applicable, and applying it returns an
 * empty string without touching the document. FromTable exposes a static flag shared by all
 * instances that is not read here.
 */
using System;
using NTemplate;
using EVLENO.Domain.ContentControl.Word;

namespace SmartOffice.Word.TemplateLibrary.GroupTemplates
{
	class FormTemplate : BaseTemplate<DataContextTag, string>
	{
		static bool _fromTable = false;
		public static bool FromTable
		{
			get { return FormTemplate._fromTable; }
			set { FormTemplate._fromTable = value; }
		}
		#region ITemplate Members

		public override bool IsApplicable(DataContextTag dataContextTag)
		{
			return false;
		}

		public override bool IsMatchApplicable(DataContextTag datacontext)
		{
			return false;
		}

		public override string ApplyTemplate(DataContextTag dataContext)
		{
			return String.Empty;
		}
		#endregion
	}
}
