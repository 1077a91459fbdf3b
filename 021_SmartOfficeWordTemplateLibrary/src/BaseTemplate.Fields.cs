using NTemplate;

namespace SmartOffice.Word.TemplateLibrary
{
	internal abstract partial class BaseTemplate
	{
		/// <summary>
		/// Same text as the utility's message, shown when a field would go inside another field.
		/// </summary>
		protected const string CannotAddContentControl = TemplateUtility.CannotAddContentControl;

		// Schema base types that make an element a picture field.
		protected const string XsBase64Binary = "base64Binary";
		protected const string Base64Binary = "base64Binary";
		protected const string Hexabinary = "hexBinary";

		// Names and defaults of the parameters a heading template reads from the template file.
		protected const string FontParam = "Font";
		protected const string CambriaHeadings = "Cambria";
		protected const string Style = "Style";
		protected const string Heading1 = "Heading1";
		protected const string Heading2 = "Heading2";

		protected static SingleValueParameter Font;
		protected static string[] ParamValues;
		protected static MultiValueParameter HeadingStyle;
		protected static SingleValueParameter IsBulletParam;

		/// <summary>
		/// Set when this template switched form-design mode off, so it is switched on again after
		/// the controls are inserted.
		/// </summary>
		protected bool IsResetAgain { get; set; }

		/// <summary>
		/// Set once the heading template has added a paragraph of its own in this run.
		/// </summary>
		protected bool _isParaInsert;
	}
}
