/*
 * Two property grid converters that limit a string property to a fixed drop-down list. Both mark
 * their standard values as supported and exclusive, so the grid offers only the listed choices.
 * The first always offers just "None". The reference converter lists one entry per system
 * reference in the selected BaseContentControl's MetaInfo, or "None" when there are none.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.XSD;

namespace EVLENO.Domain.ContentControl.Word
{
	public class PropertyGridComboConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			String selectedObject = context.Instance.ToString();
			return new System.ComponentModel.TypeConverter.StandardValuesCollection(new string[] { "None" });
		}
	}

	public class PropertyGridReferenceComboConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			List<String> references = new List<string>();

			// Without an instance or a property descriptor the list is empty, not "None".
			if (context.Instance == null || context.PropertyDescriptor == null) { return new System.ComponentModel.TypeConverter.StandardValuesCollection(references); }

			// An instance that is not a BaseContentControl, or one without references, gets
			// "None".
			BaseContentControl contentControl = context.Instance as BaseContentControl;
			if (contentControl != null && contentControl.MetaInfo.SysRef != null
				&& contentControl.MetaInfo.SysRef.Count > 0)
			{
				foreach (SysRef reference in (contentControl).MetaInfo.SysRef)
				{
					// Example: system name A, project path P, id 7, name N and object path O give
					// "A\P\7\N\[O]".
					String systemRef = $"{reference.SystemName}\\{reference.ProjectPath}\\{reference.Id}\\{reference.Name}\\[{reference.ObjectPath}]";
					references.Add(systemRef);
				}
			}
			else
			{
				references.Add("None");
			}

			return new System.ComponentModel.TypeConverter.StandardValuesCollection(references);
		}
	}
}
