/*
 * Orders schema elements in groups from localized lists: title first, then description,
 * organizational unit, reasons, participant due date, and participant or author status, with all
 * other elements last. An element joins a group when its lowercase Name or FieldName appears in
 * that list, and the lists are read from LanguagePack on each comparison. Two elements in the same
 * group, or in none, sort ordinally by lowercase Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVLENO.Utility;
using EVLENO.XSD;

namespace JaltaNix.Word.BusinessLogic
{
    public class TfsFieldSort : IComparer<Element>
    {
        /// <summary>
        /// Example: Name "Title" against "Zeta", with "title" in the first list only, returns -1 at
        /// the second check of the first group.
        /// </summary>
        public int Compare(Element element1, Element element2)
        {

            var type1 = element1.Name.ToLower();
            var name1 = element1.FieldName.ToLower();
            var type2 = element2.Name.ToLower();
            var name2 = element2.FieldName.ToLower();

            // Equal lowercase names return 0 without looking at FieldName or any group.
            if (type1 == type2)
            {
                return 0;
            }
            // Each list is lowercased and has duplicates removed, and is rebuilt on every call.
            var mandatorySortOrder = LanguagePack.GetList(MyField.Title).Select(x => x.ToLower()).Distinct().ToList();
            // The first element is checked before the second; when both fall in the same group
            // they sort ordinally by name.
            if ((mandatorySortOrder.Contains(type1) || mandatorySortOrder.Contains(name1)) && (mandatorySortOrder.Contains(type2) || mandatorySortOrder.Contains(name2))) return string.Compare(type1, type2, StringComparison.Ordinal);
            // Only the first element is in this group, so it sorts ahead; the next line is the
            // reverse case.
            if (mandatorySortOrder.Contains(type1) || mandatorySortOrder.Contains(name1)) return -1;
            if (mandatorySortOrder.Contains(type2) || mandatorySortOrder.Contains(name2)) return 1;

            var tfsKindOfWork = LanguagePack.GetList(MyField.Description).Select(x => x.ToLower()).Distinct().ToList();

            if ((tfsKindOfWork.Contains(type1) || tfsKindOfWork.Contains(name1)) && (tfsKindOfWork.Contains(type2) || tfsKindOfWork.Contains(name2))) return string.Compare(type1, type2, StringComparison.Ordinal);
            if (tfsKindOfWork.Contains(type1) || tfsKindOfWork.Contains(name1)) return -1;
            if (tfsKindOfWork.Contains(type2) || tfsKindOfWork.Contains(name2)) return 1;


            var ecrImpactArea = LanguagePack.GetList(MyField.OrganizationalUnit).Select(x => x.ToLower()).Distinct().ToList();
            if ((ecrImpactArea.Contains(type1) || ecrImpactArea.Contains(name1)) && (ecrImpactArea.Contains(type2) || ecrImpactArea.Contains(name2))) return string.Compare(type1, type2, StringComparison.Ordinal);
            if (ecrImpactArea.Contains(type1) || ecrImpactArea.Contains(name1)) return -1;
            if (ecrImpactArea.Contains(type2) || ecrImpactArea.Contains(name2)) return 1;

            var ecrReason = LanguagePack.GetList(MyField.Reasons).Select(x => x.ToLower()).Distinct().ToList();
            if ((ecrReason.Contains(type1) || ecrReason.Contains(name1)) && (ecrReason.Contains(type2) || ecrReason.Contains(name2))) return string.Compare(type1, type2, StringComparison.Ordinal);
            if (ecrReason.Contains(type1) || ecrReason.Contains(name1)) return -1;
            if (ecrReason.Contains(type2) || ecrReason.Contains(name2)) return 1;

            var ecrExpiration = LanguagePack.GetList(MyField.ParticipantDueDate).Select(x => x.ToLower()).Distinct().ToList();
            if ((ecrExpiration.Contains(type1) || ecrExpiration.Contains(name1)) && (ecrExpiration.Contains(type2) || ecrExpiration.Contains(name2))) return string.Compare(type1, type2, StringComparison.Ordinal);
            if (ecrExpiration.Contains(type1) || ecrExpiration.Contains(name1)) return -1;
            if (ecrExpiration.Contains(type2) || ecrExpiration.Contains(name2)) return 1;

            // The status group merges two localized lists into one.
            var ecrStatus = LanguagePack.GetList(MyField.ParticipantStatus, MyField.AuthorStatus).Select(x => x.ToLower()).Distinct().ToList();
            if ((ecrStatus.Contains(type1) || ecrStatus.Contains(name1)) && (ecrStatus.Contains(type2) || ecrStatus.Contains(name2))) return string.Compare(type1, type2, StringComparison.Ordinal);
            if (ecrStatus.Contains(type1) || ecrStatus.Contains(name1)) return -1;
            if (ecrStatus.Contains(type2) || ecrStatus.Contains(name2)) return 1;

            // Neither element is in any group: plain ordinal order of lowercase names, e.g. "area"
            // before "owner".
            return string.Compare(type1, type2, StringComparison.Ordinal);

        }
    }
}
