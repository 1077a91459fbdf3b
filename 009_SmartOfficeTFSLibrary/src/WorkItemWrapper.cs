/*
 * Abstract base for a work item whose concrete subclasses supply the backing store; nearly every
 * operation, from links and attachments to saving and validation, is left abstract. The base
 * implements two things on top of the abstract members. It scales a snapshot image, appends it to
 * Description as HTML and does not save. It also looks up a field by display or reference name
 * through Fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    public abstract class WorkItemWrapper
    {
        /// <summary>
        /// Reference name of the rating field, kept as a constant so callers can use it as a field
        /// key.
        /// </summary>
        public const string MicrosoftVstsCommonRating = "Microsoft.VSTS.Common.Rating";

        public List<WorkItemWrapper> Childrens { get; set; }
        public List<WorkItemWrapper> OnlyChildrens { get; set; }
        public abstract void SetTestCaseSteps(string xmlText);
        public abstract string GetTestCaseStepsXML();
        public abstract bool IsDescriptionRichText();
        public abstract void InsertSnapshotInDescriptionWithSave(string attachmentPath);

        public abstract void InsertMultipleSnapshotsInDescriptionWithSave(List<string> paths);

        /// <summary>
        /// Reads the image size from the file and shrinks it to fit within 600x400 while keeping
        /// its aspect ratio. It then appends an img fragment to Description through the abstract
        /// setter; nothing here calls Save. Any exception, such as a bad path or an unreadable
        /// image, is logged and swallowed, and Description is left unchanged.
        /// </summary>
        public virtual void InsertSnapshotInDescriptionWithoutSave(string attachmentPath)
        {
            try
            {
                double widthSize = 0, heightSize = 0;
                var maxImageWidth = 600;
                var maxImageHeight = 400;
                // Built before the image is opened, so a path that cannot form an absolute Uri
                // fails here and is caught below. For a local path, AbsoluteUri yields a file URI
                // that becomes the img src.
                var uri = new Uri(attachmentPath);

                // The image is disposed straight after its size is read, so the file is released
                // and only the two dimensions are kept.
                using (var image = Image.FromFile(attachmentPath))
                {
                    widthSize = image.Width;
                    heightSize = image.Height;
                }
                // Only the width is over the limit: 900x300 gives 66.67%, which scales the image
                // to about 600x200. After this step the width sits exactly at 600, so the
                // height-only branch below cannot also fire.
                if (widthSize > maxImageWidth && heightSize < maxImageHeight)
                {
                    // The integer limit divided by the double width uses double division, so the
                    // result is a fraction rather than zero.
                    double percentage = maxImageWidth / widthSize * 100;
                    widthSize = percentage * widthSize / 100;
                    heightSize = percentage * heightSize / 100;
                }
                // Only the height is over the limit: 300x800 gives 50%, which scales the image to
                // 150x400.
                if (heightSize > maxImageHeight && widthSize < maxImageWidth)
                {
                    var pct = maxImageHeight / heightSize * 100;
                    heightSize = pct * heightSize / 100;
                    widthSize = pct * widthSize / 100;
                }
                // Both over the limit: 1200x800 gives 50% for width and 50% for height. The smaller
                // percentage is applied, so both sides end within their limits; 1200x1600 uses 25%
                // and ends at 300x400.
                if (heightSize > maxImageHeight && widthSize > maxImageWidth)
                {
                    double percW = maxImageWidth / widthSize * 100;
                    double percH = maxImageHeight / heightSize * 100;

                    // On a tie, percH is used, which gives the same result as percW.
                    if (percW < percH)
                    {
                        widthSize = percW * widthSize / 100;
                        heightSize = percW * heightSize / 100;
                    }
                    else
                    {
                        widthSize = percH * widthSize / 100;
                        heightSize = percH * heightSize / 100;
                    }
                }
                // The sizes are concatenated as doubles, so the width and height attributes may
                // carry fractional digits.
                var tagLine = GetEmbeddedUriImageHtmlTag(uri.AbsoluteUri, widthSize, heightSize);
                // The fragment is appended rather than replacing the text, so repeated calls add
                // one complete html/body block per snapshot.
                Description = Description + tagLine;
                LoggingHelper.Log(typeof(WorkItemWrapper), "Insert snapshot with WorkItem: " + Id + " in Description");
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(WorkItemWrapper), ex);
            }
        }

        /// <summary>
        /// Wraps a bold Snapshot label and an img tag with the given size and source in a
        /// self-contained html/body fragment.
        /// </summary>
        private string GetEmbeddedUriImageHtmlTag(string absUri, double widthSize, double heightSize)
        {
            return
                "<html><body><p><strong>Snapshot:</strong></p></br><img width=\"" + widthSize + "\" height=\"" + heightSize + "\" src=\"" + absUri + "\"/></body></html>";
        }

        public abstract string AttachSnapshotWithSave(string attachmentPath);
        public abstract string AttachSnapshotWithSave(string attachmentPath, string comment);
        public abstract string AttachSnapshotWithoutSave(string attachmentPath);
        public abstract bool LinkToUsingLinkTypeHyperlink(string path);
        public abstract void Save();
        public abstract void Reset();
        public abstract bool IsAlreadyHaveParent(WorkItemWrapper linkWorkItem);

        public abstract bool IsAlreadyLinked(List<LinkWrapper> wiLinkCollection, int linkWorkItemId,
                                             string linkTypeName);

        public abstract bool IsWorkItemIsChildOfLinkWorkItem(WorkItemWrapper workItem, WorkItemWrapper linkingWorkItem);
        public abstract void CreateWorkItemRelatedLink(WorkItemWrapper workItem, WorkItemWrapper linkWorkItem);
        public abstract void CreateLink(WorkItemWrapper selectWi, WorkItemWrapper currentWi, string linkType);
        public abstract void CreateWorkItemRelatedLink(WorkItemWrapper workItem, int linkId);
        public abstract void CreateWorkItemTestsLink(WorkItemWrapper workItem, int linkId);
        public abstract void CreateWorkItemChildLink(WorkItemWrapper workItem, WorkItemWrapper linkWorkItem);
        public abstract void CreateWorkItemLink(WorkItemWrapper currentWi, WorkItemWrapper selectedWi, string linkType);
        public abstract bool CreateWorkItemParentLink(WorkItemWrapper childWI, int parentWIId);
        public abstract bool SetWorkItemProperty(string propertyName, string value);
        public abstract void DeleteAllLinksWith(int linkId);
        public abstract void DeleteSpecificTypeLinkWith(int linkId, string linkType);
        public abstract bool DeleteParentLink();
        public abstract WorkItemLinkWrapperCollection GetWorkItemLinkWrapperCollection(LinkDirection linkDirection, bool isUnique);
        public abstract List<string> GetAllComments();
        public abstract List<WorkItemRevisionWrapper> GetAllRevisions();
        public abstract List<DiscussionInfo> GetAllDicussionsInfo(Func<Uri, string> getSecureLocationImage);
        public abstract void AddComment(string commentText);
        public abstract bool IsValid();
        public abstract ArrayList Validate();
        public abstract void RemoveAttachment(string name);
        public abstract void RemoveAllAttachments();
        public abstract void RefreshAttachments();
        public abstract void SyncToLatest(bool syncForcely = false);
        public abstract void LoadAllFields(List<string> fieldFilterList = null);
        public abstract void CreateWorkItemStoryboardLink(string path);
        public abstract List<TestPoint> GetTestCaseOutcome();
        public abstract string TypeName { get; }
        public abstract int Id { get; }
        public abstract string Title { get; set; }
        public abstract string Description { get; set; }
        public abstract string AreaPath { get; set; }
        public abstract string IterationPath { get; set; }
        public abstract bool IsDirty { get; }
        public abstract string State { get; }
        public abstract string Reason { get; }
        public abstract DateTime ChangedDate { get; }

        /// <summary>
        ///     Used
        ///     WorkItem["FieldName"]
        ///     Field Name:The name can be taken as Name or as ReferenceName.
        /// </summary>
        public abstract object this[string fieldName] { get; }

        /// <summary>
        /// See Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLinkCollection class.
        /// </summary>
        public abstract List<LinkWrapper> LinksCollection { get; }

        public abstract string CreatedBy { get; }
        public abstract string Rating { get; set; }
        public abstract string DescriptionFieldType { get; }
        public abstract List<string> RatingAllowedValues { get; }
        public abstract IEnumerable<FieldWrapper> Fields { get; }
        public abstract AttachmentWrapper[] Attachments { get; }
        public abstract Uri WorkItemUri { get; }
        public abstract string WorkItemProjectUri { get; }

        /// <summary>
        /// Scans Fields linearly and returns the first field whose display Name or ReferenceName
        /// equals fieldName, compared case-sensitively. Both "Title" and "System.Title" would find
        /// a field with those names. It returns null when Fields is null or nothing matches.
        /// </summary>
        public virtual FieldWrapper GetField(string fieldName)
        {
            IEnumerable<FieldWrapper> fields = Fields;
            if (fields != null)
            {
                foreach (FieldWrapper field in fields)
                {
                    if (field.Name == fieldName || field.ReferenceName == fieldName)
                    {
                        return field;
                    }
                }
            }
            return null;
        }
    }
}
