using System;
using System.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using EVLENO.Utility;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    /// <summary>
    /// One field that differs between a local work item and its server copy. It holds the user's
    /// choice of which side to keep and the texts for showing both values.
    /// </summary>
    public class ConflictField
    {
        public ConflictField(WorkItem serverWorkItem, FieldConflict fieldConflict, bool selectedLocal, bool selectedServer, WorkItem localWorkItem)
        {
            this.ServerWorkItem = serverWorkItem;
            this.FieldConflict = fieldConflict;
            this.SelectedLocal = selectedLocal;
            this.SelectedServer = selectedServer;
            this.LocalWorkItem = localWorkItem;
        }

        public WorkItem LocalWorkItem { get; set; }

        public WorkItem ServerWorkItem { get; set; }

        public FieldConflict FieldConflict { get; set; }

        public bool SelectedLocal { get; set; }

        public bool SelectedServer { get; set; }

        public string FieldTitle
        {
            get
            {
                if (ServerWorkItem == null || FieldConflict == null)
                    return string.Empty;

                // Matching ignores case by lowering both reference names. The name returned is the
                // server field's display name.
                Field foundField = ServerWorkItem.Fields.Cast<Field>().ToList().Find(delegate (Field f) { return f.ReferenceName.ToLower() == this.FieldConflict.FieldReferenceName.ToLower(); });

                if (foundField == null)
                    return string.Empty;

                return foundField.Name;
            }

        }

        /// <summary>
        /// These are lowercase because every comparison lowers the reference name before testing it
        /// against them.
        /// </summary>
        public static string SystemIterationId = "system.iterationid";
        public static string SystemIterationPath = "system.iterationpath";
        public static string SystemAreaId = "system.areaid";
        public static string SystemAreaPath = "system.areapath";
        public static string SystemHistory = "system.history";

        /// <summary>
        /// Takes the field reference name of the conflicting field and retrieves its display name.
        /// Iteration and area ids are shown with the names of their path fields.
        /// </summary>
        public string FieldTitleDisplay
        {
            get
            {
                if (ServerWorkItem == null || FieldConflict == null)
                    return string.Empty;

                var fields = ServerWorkItem.Fields;
                Field foundField = fields.Cast<Field>().ToList().Find(delegate (Field f) { return f.ReferenceName.ToLower() == this.FieldConflict.FieldReferenceName.ToLower(); });

                if (foundField != null)
                {
                    // For an iteration or area id, the title comes from the matching path field.
                    // If that path field is missing, the result is empty rather than the id
                    // field's own name.
                    if (foundField.ReferenceName.ToLower() == SystemIterationId)
                    {
                        Field foundSystemIteration = fields.Cast<Field>().ToList().Find(delegate (Field f) { return f.ReferenceName.ToLower() == SystemIterationPath; });

                        if (foundSystemIteration != null)
                            return foundSystemIteration.Name;
                    }
                    else if (foundField.ReferenceName.ToLower() == SystemAreaId)
                    {
                        Field foundSystemArea = fields.Cast<Field>().ToList().Find(delegate (Field f) { return f.ReferenceName.ToLower() == SystemAreaPath; });

                        if (foundSystemArea != null)
                            return foundSystemArea.Name;
                    }
                    else
                        return foundField.Name;
                }

                return string.Empty;
            }
        }



        public bool IsHtmlField
        {
            get
            {
                if (ServerWorkItem == null || FieldConflict == null)
                    return false;

                var fields = ServerWorkItem.Fields;

                if (fields == null)
                    return false;

                Field foundField = fields.Cast<Field>().ToList().Find(delegate (Field f) { return f.ReferenceName.ToLower() == this.FieldConflict.FieldReferenceName.ToLower(); });

                if (foundField == null)
                    return false;

                // Field definitions are looked up by display name here, not by reference name.
                FieldDefinition fieldDefinition = ServerWorkItem.Store.FieldDefinitions[foundField.Name];

                if (fieldDefinition == null)
                    return false;

                return fieldDefinition.FieldType == FieldType.Html;
            }

        }

        public string ServerVersionHeader
        {
            get
            {
                if (ServerWorkItem == null || FieldConflict == null)
                    return string.Empty;

                // Gives text such as "Server Version (<ChangedDate> by <ChangedBy>)". The date and
                // author come from the current server copy, not from the conflict.
                string displayValue = string.Format("{0} ({1} {2} {3})", "Server Version", this.ServerWorkItem.ChangedDate, "by", this.ServerWorkItem.ChangedBy);
                if (!string.IsNullOrEmpty(displayValue))
                    return displayValue;

                return "ServerVersion";
            }
        }

        public string LocalVersion
        {
            get
            {
                if (this.FieldConflict != null && this.FieldConflict.LocalValue != null)
                    return this.FieldConflict.LocalValue.ToString();

                return string.Empty;
            }
        }

        public string LocalVersionDisplay
        {
            get
            {
                if (this.FieldConflict != null && !IsHtmlField)
                {
                    // Iteration and area ids are shown as the local item's path instead of the
                    // number, so LocalWorkItem must be set for these fields.
                    if(FieldConflict.FieldReferenceName.ToLower() == SystemIterationId)
                        return this.LocalWorkItem.IterationPath;
                    else if (FieldConflict.FieldReferenceName.ToLower() == SystemAreaId)
                        return this.LocalWorkItem.AreaPath;

                    if (this.FieldConflict.LocalValue != null)
                        return this.FieldConflict.LocalValue.ToString();
                }

                // HTML values are not shown as text. A prompt to open the local value is shown in
                // their place.
                if (this.FieldConflict != null && IsHtmlField)
                    return  string.Format("{0}", "Click local version to view document value.");

                return string.Empty;
            }
        }

        public string ServerVersion
        {
            get
            {
                if (this.FieldConflict != null && this.FieldConflict.ServerValue != null)
                    return this.FieldConflict.ServerValue.ToString();

                return string.Empty;
            }
        }

        public string ServerVersionDisplay
        {
            get
            {
                // Any failure, including in the revision lookup or the HTML check, is logged and
                // yields an empty string rather than an exception.
                try
                {
                    if (this.FieldConflict != null && !IsHtmlField)
                    {
                        if (FieldConflict.FieldReferenceName.ToLower() == SystemIterationId)
                        {
                            // Prefer the path stored in the latest revision. If it cannot be read,
                            // fall back to the work item's current iteration path.
                            string value = GetServerRevisionValue(SystemIterationPath);
                            return !string.IsNullOrEmpty(value) ? value : this.ServerWorkItem.IterationPath;
                        }
                        else if (FieldConflict.FieldReferenceName.ToLower() == SystemAreaId)
                        {
                            string value = GetServerRevisionValue(SystemAreaPath);
                            return !string.IsNullOrEmpty(value) ? value : this.ServerWorkItem.AreaPath;
                        }

                        if (this.FieldConflict.ServerValue != null)
                            return this.FieldConflict.ServerValue.ToString();
                    }

                    if (this.FieldConflict != null && IsHtmlField)
                        return  string.Format("{0}", "Click server version to view server value.");
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Reads a field by reference name from the newest revision. Returns empty when the field
        /// is absent or any lookup fails.
        /// </summary>
        private string GetServerRevisionValue(string fieldReference)
        {
            try
            {
                int lastRev = this.ServerWorkItem.Rev;
                // Rev counts from 1 while Revisions is indexed from 0, so a work item at Rev 3 has
                // its latest revision at index 2.
                Revision lastRevision = this.ServerWorkItem.Revisions[lastRev - 1];

                if (lastRevision != null)
                {
                    Field fieldDescription = lastRevision.Fields[fieldReference];
                    if (fieldDescription != null)
                        return fieldDescription.Value.ToString();
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            
                

            return string.Empty;
        }

        public string FieldReference
        {
            get
            {
                if (ServerWorkItem == null || FieldConflict == null)
                    return string.Empty;

                // Returns the server's own spelling of the reference name, which may differ in
                // case from the conflict's.
                Field foundField = ServerWorkItem.Fields.Cast<Field>().ToList().Find(delegate (Field f) { return f.ReferenceName.ToLower() == this.FieldConflict.FieldReferenceName.ToLower(); });

                if (foundField == null)
                    return string.Empty;

                return foundField.ReferenceName;
            }

        }
    }
}
