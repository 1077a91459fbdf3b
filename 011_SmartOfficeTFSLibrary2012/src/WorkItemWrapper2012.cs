/*
 * Wraps one work item from the Team Foundation work item tracking client behind the
 * WorkItemWrapper API. Simple properties read and write the wrapped item directly. The helper
 * groups (attachments, snapshot images in the Description, fields, revision history, discussions
 * and links) all act on that same item through its Fields, Attachments, Links and Revisions
 * collections. Some methods save at once, while others leave changes pending until Save is called,
 * so the order of calls decides what reaches the server. Field wrappers and attachment wrappers
 * are cached in lists on the instance. A _synced flag makes repeated SyncToLatest calls cheap.
 */
#region Using Directives
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EVLENO.Utility;
#endregion

namespace SmartOffice.TFSLibrary2012
{
    /// <summary>
    /// Holds one WorkItem for its lifetime and keeps two caches beside it, one for field wrappers
    /// and one for attachment wrappers. Several link methods act on the wrappers passed in as
    /// arguments rather than on this instance, and they cast those arguments back to this type to
    /// reach the underlying WorkItem.
    /// </summary>
    public class WorkItemWrapper2012 : WorkItemWrapper
    {
        #region Private Field Declarations
        private readonly List<LinkWrapper> _linksCollection;
        /// <summary>
        /// Assigned once by the constructor, which rejects null, so members can dereference it
        /// without checks. Every property and method reads or writes through this object.
        /// </summary>
        private readonly WorkItem _workItem;
        /// <summary>
        /// Cache of field wrappers, created lazily through FieldList. Only CreateField adds to it,
        /// and the wrapper order follows the order in which fields were first requested or loaded.
        /// </summary>
        private List<FieldWrapper> _fields;
        /// <summary>
        /// Set true only after a sync succeeds. SyncToLatest returns early while it is true, unless
        /// the caller forces a new sync.
        /// </summary>
        private bool _synced;
        #endregion

        #region Specific Properties

        /// <summary>
        /// Supplies link type end names through GetWorkItemLinkTypeName, the project name for
        /// WorkItemProjectUri and the connection used by GetTestCaseOutcome. The constructor stores
        /// it without a null check, so those members need it to be set.
        /// </summary>
        public TeamProject SelectedTeamProject { get; private set; }

        #endregion

        #region Constructor

        public WorkItemWrapper2012(WorkItem workItem, TeamProject selectedTeamProject)
        {
            #region Pre-Processing

            // Only workItem is validated. Rejecting null here is what allows every other member to
            // use _workItem without checking it.
            SelectedTeamProject = selectedTeamProject;
            if (workItem == null)
            {
                throw new ArgumentNullException("workItem");
            }

            #endregion

            _workItem = workItem;
        }

        #endregion

        #region TFS Defined Wrapper : (Links)   

        /// <summary>
        /// Builds a new list on every read by wrapping each link of the work item. Callers that
        /// read it several times rebuild it each time, and adding to or removing from the returned
        /// list does not change the work item.
        /// </summary>
        public override List<LinkWrapper> LinksCollection => _workItem.Links.Cast<Link>().Select(link => new LinkWrapper2012(link)).Cast<LinkWrapper>().ToList();

        #endregion

        #region Specific Properties to add Attachments

        private List<AttachmentWrapper> _attachmentWrappers;
        /// <summary>
        /// Local cache of attachment wrappers, created empty on first read. It can hold wrappers
        /// queued by AddAttachment before any save, as well as wrappers merged in by the
        /// Attachments getter. RefreshAttachments uses the setter to replace it.
        /// </summary>
        private List<AttachmentWrapper> AttachmentList
        {
            get
            {
                if (_attachmentWrappers == null)
                {
                    _attachmentWrappers = new List<AttachmentWrapper>();
                }
                return _attachmentWrappers;
            }

            set
            {
                _attachmentWrappers = value;
            }
        }

        /// <summary>
        /// Queues the file as a new attachment on the work item without saving, and records its
        /// wrapper in AttachmentList so callers see it at once. The file is uploaded only by a
        /// later Save.
        /// </summary>
        public AttachmentWrapper AddAttachment(string path)
        {
            var newAtt = new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(path);
            WorkItem.Attachments.Add(newAtt);
            var attachment = new AttachmentWrapper2012(newAtt);
            AttachmentList.Add(attachment);
            return attachment;
        }

        #endregion

        #region Specific Properties

        public override AttachmentWrapper[] Attachments
        {
            get
            {
                if (WorkItem == null)
                {
                    return null;
                }
                // Merges the work item's current attachments into the cache, matching on Uri.
                // Repeated reads therefore do not add the same attachment twice. Wrappers added
                // through AddAttachment stay in the list alongside the merged ones.
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment attachment in WorkItem.Attachments)
                {
                    var existingAtt = AttachmentList.FirstOrDefault(a => a.Uri == attachment.Uri);
                    if (existingAtt == null)
                    {
                        AttachmentList.Add(new AttachmentWrapper2012(attachment));
                    }
                }
                // Returns an array copy, so later changes to AttachmentList do not alter an array
                // a caller already holds.
                return AttachmentList.ToArray();
            }
        }

        public override Uri WorkItemUri
        {
            get
            {
                try
                {
                    // Gets the web access hyperlink service from the project's collection and asks
                    // it for the editor URL of this item's Id. Any failure, such as the service
                    // being unavailable, is logged and gives null instead of an exception.
                    var manageProjectLinks = WorkItem.Project.Store.TeamProjectCollection.GetService<TswaClientHyperlinkService>();
                    return manageProjectLinks.GetWorkItemEditorUrl(Id);
                }
                catch (Exception exp)
                {
                    EVLENO.Utility.LoggingHelper.LogException(GetType(), exp);
                }
                return null;
            }
        }

        public override string WorkItemProjectUri
        {
            get
            {
                try
                {
                    // Joins the collection Uri, a slash and the selected project name. Failures,
                    // including a null SelectedTeamProject, are logged and give an empty string.
                    return WorkItem.Project.Store.TeamProjectCollection.Uri + "/" + SelectedTeamProject.Name; ;
                }
                catch (Exception exp)
                {
                    EVLENO.Utility.LoggingHelper.LogException(GetType(), exp);
                }
                return string.Empty;
            }
        }

        public override string CreatedBy => _workItem.CreatedBy;

        public override string Rating
        {
            get
            {
                // Finds the rating field by its reference name on every read, scanning all fields
                // each time. A missing field and a null value both give an empty string.
                Field rateField = _workItem.Fields.Cast<Field>().ToList().Find(f => f.ReferenceName == "Microsoft.VSTS.Common.Rating");
                if (rateField != null)
                {
                    return rateField.Value?.ToString() ?? string.Empty;
                }
                return string.Empty;
            }
            set
            {
                // Does nothing when the work item type has no rating field. The value is not saved
                // here; Save must be called afterwards.
                Field rateField = _workItem.Fields.Cast<Field>().ToList().Find(f => f.ReferenceName == "Microsoft.VSTS.Common.Rating");
                if (rateField != null)
                {
                    rateField.Value = value;
                }
            }
        }

        public override string DescriptionFieldType
        {
            get
            {
                Field descField = _workItem.Fields.Cast<Field>().ToList().Find(f => f.ReferenceName == "System.Description");
                if (descField != null)
                {
                    // Returns the name of the Description field's FieldType enum value, for
                    // example Html. It returns an empty string when the type has no Description
                    // field, which lets callers tell "no field" apart from a real type name.
                    return descField.FieldDefinition.FieldType.ToString();
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null when the rating field is missing. An empty list means the field exists but
        /// defines no allowed values. Each allowed value is copied as a string.
        /// </summary>
        public override List<string> RatingAllowedValues
        {
            get
            {
                var rateField = _workItem.Fields.Cast<Field>().ToList().Find(f => f.ReferenceName == "Microsoft.VSTS.Common.Rating");
                if (rateField != null)
                {
                    var ratingList = new List<string>();
                    foreach (var val in rateField.AllowedValues)
                    {
                        ratingList.Add(val.ToString());
                    }

                    return ratingList;
                }
                return null;
            }
        }

        /// <summary>
        /// Exposes the wrapped item so that link methods on any instance can cast a WorkItemWrapper
        /// argument to this type and reach its Links and Store.
        /// </summary>
        public WorkItem WorkItem => _workItem;

        public override string TypeName => _workItem.Type.Name;

        public override int Id => _workItem.Id;

        /// <summary>
        /// Title, Description, AreaPath and IterationPath forward straight to the work item. Their
        /// setters change only the in-memory item, and the changes are persisted by Save.
        /// </summary>
        public override string Title
        {
            get
            {
                return _workItem.Title;
            }
            set
            {
                _workItem.Title = value;
            }
        }

        public override string Description
        {
            get
            {
                return _workItem.Description;
            }
            set
            {
                _workItem.Description = value;
            }
        }

        public override string AreaPath
        {
            get
            {
                return _workItem.AreaPath;
            }
            set
            {
                _workItem.AreaPath = value;
            }
        }

        public override string IterationPath
        {
            get
            {
                return _workItem.IterationPath;
            }
            set
            {
                _workItem.IterationPath = value;
            }
        }

        /// <summary>
        /// A flag indicating if the state can be persisted
        /// </summary>
        public override bool IsDirty => _workItem.IsDirty;

        /// <summary>
        /// Property representing the value of the State Field
        /// </summary>
        public override string State => _workItem.State;

        /// <summary>
        /// Property representing the value of the Reason field
        /// </summary>
        public override string Reason => _workItem.Reason;

        /// <summary>
        /// Gets the date and time when the work item was changed on the server.
        /// </summary>
        public override DateTime ChangedDate => _workItem.ChangedDate;

        /// <summary>
        /// Gets the value of a field in the work item by using field name. Refer to Work Item Field Names.
        /// </summary>
        /// <param name="fieldName"></param>
        public override object this[string fieldName]
        {
            // Checks Contains before using the field indexer, so an unknown field name returns
            // null. A field whose value is unset also returns null, which means the two cases
            // cannot be told apart.
            get
            {
                if (_workItem.Fields.Contains(fieldName))
                {
                    Field field = _workItem.Fields[fieldName];
                    if(field!=null)
                    {
                        return field.Value;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Adds the file as an attachment, or replaces an existing attachment that has the same
        /// file name. It saves the work item at once and then returns the server Uri of the
        /// attachment. Example: attaching a path ending in shot.png while shot.png is already
        /// attached removes the old attachment, adds the new file and saves in a single save.
        /// </summary>
        public override string AttachSnapshotWithSave(string attachmentPath)
        {
            // With no attachments there is nothing to replace, so the file is added and saved
            // without searching.
            if (_workItem.Attachments.Count == 0)
            {
                _workItem.Attachments.Add(new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(attachmentPath));
                _workItem.Save();
            }
            else
            {
                bool isFound = false;
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment worItemAttachment in _workItem.Attachments)
                {
                    // Only the file name part of the path is compared, using case-sensitive
                    // Equals. Files with the same name from different folders therefore replace
                    // each other.
                    string name = Path.GetFileName(attachmentPath);
                    if (worItemAttachment.Name.Equals(name))
                    {
                        isFound = true;
                        // The loop breaks right after the remove and add, so the attachment
                        // collection is not enumerated further once it has changed.
                        _workItem.Attachments.Remove(worItemAttachment);
                        _workItem.Attachments.Add(new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(attachmentPath));
                        _workItem.Save();
                        break;
                    }
                }
                if (!isFound)
                {
                    _workItem.Attachments.Add(new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(attachmentPath));
                    _workItem.Save();
                }
            }

            // The lookup runs after the save, so the Uri returned belongs to the uploaded
            // attachment. It is null when no attachment name matches the file name.
            return GetAttachmentUri(attachmentPath);
        }

        /// <summary>
        /// Follows the same replace-or-add flow and saves at the same points as the one-argument
        /// overload. The only difference is that each new attachment carries the given comment.
        /// </summary>
        public override string AttachSnapshotWithSave(string attachmentPath, string comment)
        {
            if (_workItem.Attachments.Count == 0)
            {
                var attach = new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(attachmentPath);
                attach.Comment = comment;
                _workItem.Attachments.Add(attach);
                _workItem.Save();
            }
            else
            {
                bool isFound = false;
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment worItemAttachment in _workItem.Attachments)
                {
                    string name = Path.GetFileName(attachmentPath);
                    if (worItemAttachment.Name.Equals(name))
                    {
                        isFound = true;
                        var attach = new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(attachmentPath);
                        attach.Comment = comment;
                        _workItem.Attachments.Remove(worItemAttachment);
                        _workItem.Attachments.Add(attach);
                        _workItem.Save();
                        break;
                    }
                }

                if (!isFound)
                {
                    var attach = new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(attachmentPath);
                    attach.Comment = comment;
                    _workItem.Attachments.Add(attach);
                    _workItem.Save();
                }
            }

            return GetAttachmentUri(attachmentPath);
        }

        /// <summary>
        /// Returns the absolute Uri of the first attachment whose name equals the file name of the
        /// given path, or null when none matches. It is shared by the attach methods and always
        /// runs after their add or replace step.
        /// </summary>
        private string GetAttachmentUri(string attachmentPath)
        {
            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment worItemAttachment in _workItem.Attachments)
            {
                string name = Path.GetFileName(attachmentPath);
                if (worItemAttachment.Name.Equals(name))
                {
                    return worItemAttachment.Uri.AbsoluteUri;
                }
            }

            return null;
        }

        /// <summary>
        /// Attach to the current work item and don't save the work item [It is used when many price are send to tfs]
        /// </summary>
        /// <param name="attachmentPath"></param>
        /// <returns></returns>
        public override string AttachSnapshotWithoutSave(string attachmentPath)
        {
            // Uses the same replace-or-add logic as AttachSnapshotWithSave but never saves.
            // Several files can therefore be queued and sent with one later Save. The Uri lookup
            // at the end runs before any save has happened.
            if (_workItem.Attachments.Count == 0)
            {
                _workItem.Attachments.Add(new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(attachmentPath));
            }
            else
            {
                bool isFound = false;
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment worItemAttachment in _workItem.Attachments)
                {
                    string name = Path.GetFileName(attachmentPath);
                    if (worItemAttachment.Name.Equals(name))
                    {
                        isFound = true;
                        // Breaking right after the remove and add stops the enumeration once the
                        // collection has changed, as in the saving versions.
                        _workItem.Attachments.Remove(worItemAttachment);
                        _workItem.Attachments.Add(new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(attachmentPath));
                        break;
                    }
                }
                if (!isFound)
                {
                    _workItem.Attachments.Add(new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(attachmentPath));
                }
            }

            return GetAttachmentUri(attachmentPath);
        }

        /// <summary>
        /// Resize Image if Height or Width is more than expected one
        /// </summary>
        /// <param name="path"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private byte[] GetResizedImage(string path, int width, int height)
        {
            Bitmap imgToResize = new Bitmap(path);
            //Get original Height and Width from Image
            double sourceHeight = imgToResize.Height;
            double sourceWidth = imgToResize.Width;

            //Compare original and request Height
            if (imgToResize.Height < height)
            {
                height = imgToResize.Height;
            }
            //Compare original and request Width
            if (imgToResize.Width < width)
            {
                width = imgToResize.Width;
            }

            /* Passed width and height will maintain aspect ratio*/
            double nPercentH = 1;
            double nPercentW = 1;
            if (width > 0)
            {
                nPercentW = width / sourceWidth;
            }
            if (height > 0)
            {
                nPercentH = height / sourceHeight;
            }

            MemoryStream ms = new MemoryStream();
            Bitmap cropPart = new Bitmap((int)(sourceWidth * nPercentW), (int)(sourceHeight * nPercentH));

            /*Image pixel size*/
            cropPart.SetResolution(72, 72);

            /*This code help to create graphics of Image */
            Graphics oGraphics = Graphics.FromImage(cropPart);

            /*Set graphic and black background with white color*/
            oGraphics.Clear(Color.White);

            oGraphics.DrawImage(imgToResize, new Rectangle(0, 0, (int)(nPercentW * sourceWidth), (int)(nPercentH * sourceHeight)),
                                             new Rectangle(0, 0, (int)sourceWidth, (int)sourceHeight), GraphicsUnit.Pixel);

            /*Save Graphic file*/
            cropPart.Save(ms, GetImageFormatByPath(path));
            // Return Final returns as Stream every Image in Byte array (8)
            return ms.ToArray();
        }

        private ImageFormat GetImageFormatByPath(string path)
        {
            switch (Path.GetExtension(path))
            {
                case ".bmp":
                    return ImageFormat.Bmp;
                case ".gif":
                    return ImageFormat.Gif;
                case ".jpg":
                    return ImageFormat.Jpeg;
                case ".png":
                    return ImageFormat.Png;
                default: return ImageFormat.Jpeg;
            }
        }

        /// <summary>
        /// Appends an img tag to the Description and saves. The tag's src is the file Uri of the
        /// given local path and its size is scaled to fit within 600 by 400. The image itself is
        /// not attached. Any failure, including an unreadable image or a failed save, is logged and
        /// not thrown.
        /// </summary>
        public override void InsertSnapshotInDescriptionWithSave(string attachmentPath)
        {
            try
            {
                #region Reading Image and Passing to 

                int imageDimension = 0;

                int imageWidth = 0; int imageHeight = 0;
                // These caps bound the displayed size. GetResizingPercentage turns them into a
                // single shrink percentage that is applied to both sides, which keeps the aspect
                // ratio.
                int maxDesiredImgWidth = 600; int maxDesiredImgHeight = 400;

                Uri attachmentURI;
                // For a rooted local path this yields a file: Uri, which becomes the img src. A
                // relative path makes the Uri constructor throw, and the outer catch logs it.
                attachmentURI = new Uri(attachmentPath);

                // The using block releases the image file once its width and height have been
                // read.
                using (var image = Image.FromFile(attachmentPath))
                {
                    imageWidth = image.Width;
                    imageHeight = image.Height;

                    imageDimension = GetResizingPercentage(imageWidth, imageHeight, maxDesiredImgWidth, maxDesiredImgHeight);
                }


                // Example: a 1200x800 image gives 50 percent from GetResizingPercentage, so
                // percentageLeft is 50. The width becomes 1200/100*50 = 600 and the height
                // 800/100*50 = 400. A zero percentage leaves the original size.
                if (imageDimension > 0)
                {
                    int percentageLeft = 100 - imageDimension;
                    imageWidth = imageWidth / 100 * percentageLeft;
                    imageHeight = imageHeight / 100 * percentageLeft;
                }

                string strAttachedImageTag =
                    GetEmbeddedUriImageHtmlTag(attachmentURI.AbsoluteUri, imageWidth, imageHeight);

                // The tag is appended to the existing Description, so each call adds one more
                // image block. Save then persists the Description together with any other pending
                // edits.
                Description += strAttachedImageTag;

                Save();

                #endregion

                LoggingHelper.Log(typeof(WorkItemWrapper2012),
                    "Insert snapshot with WorkItem: " + Id + " in Description");
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(typeof(WorkItemWrapper2012), exp);
            }
        }

        /// <summary>
        /// Compares new image size with max desired size and returns the percentage difference of their square area
        /// </summary>
        /// <param name="imageWidth"></param>
        /// <param name="imageHeight"></param>
        /// <param name="widthResizeTo"></param>
        /// <param name="heightResizeTo"></param>
        /// <returns></returns>
        private int GetResizingPercentage(int imageWidth, int imageHeight, int widthResizeTo, int heightResizeTo)
        {
            // Computes by what percentage each side exceeds its cap, then returns the larger one,
            // so that shrinking both sides by it brings both within bounds. Example: a 1000x500
            // image with caps 600x400 gives (400*100)/1000 = 40 for width and (100*100)/500 = 20
            // for height, and the method returns 40. A side within its cap counts as 0.
            int subtractingWidth = 0; int subtractingHeight = 0;
            int percentageForWidth = 0; int percentageForHeight = 0;

            if (imageWidth > widthResizeTo)
            {
                subtractingWidth = imageWidth - widthResizeTo;
            }

            if (imageHeight > heightResizeTo)
            {
                subtractingHeight = imageHeight - heightResizeTo;
            }

            if (subtractingWidth > 0)
            {
                percentageForWidth = (subtractingWidth * 100) / imageWidth;
            }

            if (subtractingHeight > 0)
            {
                percentageForHeight = (subtractingHeight * 100) / imageHeight;
            }

            //This ensures that the final attachment does not exceed the required width or height since it caculates it with respect to another
            return (percentageForWidth < percentageForHeight) ? percentageForHeight : percentageForWidth;
        }

        private void DeleteAttachmentUsingUri(string attachmentUri)
        {
            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment worItemAttachment in _workItem.Attachments)
            {
                if (worItemAttachment.Uri.AbsoluteUri.Equals(attachmentUri))
                {
                    _workItem.Attachments.Remove(worItemAttachment);
                    _workItem.Save();
                    return;
                }
            }
        }

        /// <summary>
        /// Builds one img tag per path, wraps all of them in a single html/body block, appends that
        /// block to the Description and saves once. A path that fails with IOException gets one
        /// retry through a fresh temp copy. A path that fails for any other reason is logged and
        /// skipped, so the remaining images are still added.
        /// </summary>
        public override void InsertMultipleSnapshotsInDescriptionWithSave(List<string> paths)
        {
            string strAttachedImagesTag = "";
            int count = 0;
            try
            {
                foreach (string path in paths)
                {

                    // The inner try isolates each path, so one bad image cannot stop the loop or
                    // the final save.
                    try
                    {
                        strAttachedImagesTag += GetImageTag(path, count);
                        LoggingHelper.Log(GetType(), "Main Loop Running First Time No Problem" +
                            " Count:" + count + ", imageTag:" + strAttachedImagesTag);
                    }
                    catch (IOException e)
                    {
                        LoggingHelper.LogException(GetType(), e);
                        LoggingHelper.Log(GetType(), "Main Loop First Exception");
                        string attachmentPath = "";
                        try
                        {
                            // GetNewTempPath returns a path in a new directory, so the copy cannot
                            // clash with an existing file of the same name. GetImageTag is then
                            // called on that copy.
                            attachmentPath = GetNewTempPath(path);

                            FileInfo fileInfo = new FileInfo(path);
                            fileInfo.CopyTo(attachmentPath);
                            strAttachedImagesTag += GetImageTag(attachmentPath, count);
                            LoggingHelper.Log(GetType(), "After changing path, everything fine imageTag=" + strAttachedImagesTag);
                        }
                        catch (Exception ex)
                        {
                            LoggingHelper.Log(GetType(), "After changing path exception coming again, no use in changing path");
                            LoggingHelper.LogException(GetType(), ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(GetType(), ex);
                    }
                    finally
                    {
                        // Incrementing in finally counts every path, including failed ones.
                        // Because only count 0 adds the heading, if the first path fails the
                        // heading is not written.
                        count++;
                    }
                }

                // Replace is used rather than string.Format, so any braces inside the image tags
                // cannot be read as format items.
                string strTemp = "<html><body>{0}</body></html>";
                strTemp = strTemp.Replace("{0}", strAttachedImagesTag);

                Description += strTemp;

                // The single Save here sends the whole Description change. Errors from it are
                // caught by the outer handler and only logged.
                Save();
                LoggingHelper.Log(GetType(), "Insert snapshots with WorkItem: " +
                                             Id + " in Description");
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(GetType(), exp);
            }
        }

        /// <summary>
        /// Creates an empty temp file with GetTempFileName, then creates a directory beside it
        /// named after that file without its extension. It returns a path in that directory that
        /// keeps the original file name. Example: a temp file tmp1A2B.tmp gives a directory
        /// tmp1A2B, and shot.png becomes tmp1A2B\shot.png inside the temp folder. The temp file
        /// itself is left in place.
        /// </summary>
        private static string GetNewTempPath(string attachmentPath)
        {
            var fileName = new FileInfo(attachmentPath).Name;
            var tempFile = Path.GetTempFileName();
            var name = Path.GetFileNameWithoutExtension(tempFile);
            var dir = Path.Combine(Path.GetDirectoryName(tempFile), name);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, fileName);
        }

        /// <summary>
        /// Copies the image to a fresh temp path and points the tag's src at that copy, while the
        /// width and height are read from the original file. It returns an HTML fragment without
        /// html/body wrapping, because the caller wraps all fragments once.
        /// </summary>
        private string GetImageTag(string attachmentPath, int count)
        {
            string strAttachedImagesTag = "";
            int imageDimension = 0;

            int imageWidth = 0; int imageHeight = 0;
            int maxDesiredImgWidth = 600; int maxDesiredImgHeight = 400;
            string tempPath = GetNewTempPath(attachmentPath);

            Uri attachmentURI;
            attachmentURI = new Uri(tempPath);
            var fileInfo = new FileInfo(attachmentPath);
            // CopyTo throws IOException when the source cannot be read or the copy fails. That
            // exception reaches the caller's IOException handler, which retries once.
            fileInfo.CopyTo(tempPath);

            using (var image = Image.FromFile(attachmentPath))
            {
                imageWidth = image.Width;
                imageHeight = image.Height;

                imageDimension = GetResizingPercentage(imageWidth, imageHeight, maxDesiredImgWidth, maxDesiredImgHeight);
            }

            // Scales both sides by the same percentage, with the same 600 by 400 caps and the same
            // arithmetic as InsertSnapshotInDescriptionWithSave.
            if (imageDimension > 0)
            {
                int percentageLeft = 100 - imageDimension;
                imageWidth = imageWidth / 100 * percentageLeft;
                imageHeight = imageHeight / 100 * percentageLeft;
            }

            // The first image carries the "Snapshot(s):" heading. Each later image is separated
            // from the previous one by two line breaks instead.
            if (count == 0)
            {
                strAttachedImagesTag += "<p><strong>Snapshot(s):</strong></p></br>" + "<img width=\"" + imageWidth + "\" height=\"" + imageHeight + "\" src=\"" + attachmentURI.AbsoluteUri + "\"/>";
            }
            else
            {
                strAttachedImagesTag += "<br /><br />" + "<img width=\"" + imageWidth + "\" height=\"" + imageHeight + "\" src=\"" + attachmentURI.AbsoluteUri + "\"/>";
            }


            return strAttachedImagesTag;
        }

        /// <summary>
        /// Builds a complete html/body block with a "Snapshot:" heading and one img tag that has
        /// explicit width and height attributes and the given absolute Uri as its source.
        /// </summary>
        private string GetEmbeddedUriImageHtmlTag(string absUri, int widthSize, int heightSize)
        {
            return "<html><body>" +
                           "<p><strong>Snapshot:</strong></p></br>" +
                           "<img width=\"" + widthSize + "\" " +
                                "height=\"" + heightSize + "\" " +
                                "src=\"" + absUri + "\"/>" +
                           "</body></html>";
        }

        /// <summary>
        /// Encodes the image in the requested format into memory and returns the bytes as Base64
        /// text. GetAllDicussionsInfo uses it to build data: Uris.
        /// </summary>
        private string ImageToBase64(Image image, ImageFormat format)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Convert Image to byte[]
                image.Save(ms, format);
                byte[] imageBytes = ms.ToArray();

                // Convert byte[] to Base64 String
                string base64String = Convert.ToBase64String(imageBytes);
                return base64String;
            }
        }

        private string FileToBase64(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            return Convert.ToBase64String(bytes);
        }
        #endregion

        #region Work Item Members/Functions : IsDescriptionRichText()

        /// <summary>
        /// This function checks the type of the Work Item 'Description' field.
        /// </summary>
        /// <returns></returns>
        public override bool IsDescriptionRichText()
        {
            try
            {
                // Returns true only when the Description field's type is Html. Any exception, such
                // as a work item type without a Description field, is logged and treated as false.
                return (_workItem.Fields[CoreField.Description].FieldDefinition.FieldType == FieldType.Html);
            }
            catch
            {
                LoggingHelper.LogError(typeof(WorkItemWrapper2012), "Issue in description field");
                return false;
            }

        }

        #endregion

        #region Field Properties/Functions : LoadColumns(), SetQueryColumns(str[])

        /// <summary>
        /// Creates the cache on first access, so callers never see a null list.
        /// </summary>
        private List<FieldWrapper> FieldList => _fields ?? (_fields = new List<FieldWrapper>());

        /// <summary>
        /// Wraps every work item field that is not yet in FieldList, optionally limited to the
        /// names in the filter. A null filter admits all fields. When the cache already holds as
        /// many fields as the work item, the method returns at once without scanning.
        /// </summary>
        public override void LoadAllFields(List<string> fieldFilterList = null)
        {
            if (_workItem.Fields.Count == FieldList.Count)
            {
                return;
            }

            foreach (Field field in _workItem.Fields)
            {
                // Field names that are already cached are skipped, so repeated calls do not add
                // duplicate wrappers.
                if (FieldList.Find(f => f.Name == field.Name) == null)
                {
                    //If filter list is not null
                    if (fieldFilterList != null)
                    {
                        //Use this IF picking only that fields which are in filter list
                        if (string.IsNullOrEmpty(fieldFilterList.FirstOrDefault(ffl => ffl.ToLower() == field.Name.ToLower())) &&
                                           !fieldFilterList.Contains(XmlUtility.RemoveIllegalCharacters(field.Name)) &&
                                           !fieldFilterList.Contains(XmlUtility.RemoveIllegalCharacters(field.Name.ToLower())))
                        {
                            // A field is kept if the filter holds its name ignoring case, or holds
                            // the name after XmlUtility.RemoveIllegalCharacters, either as is or
                            // lowercased; otherwise it is skipped. Example: a filter entry "title"
                            // admits the field "Title" through the first test.
                            continue;
                        }
                    }
                    // CreateField looks the field up again by name and appends its wrapper to
                    // FieldList. Its return value is not needed here.
                    CreateField(field.Name);
                }
            }
        }

        /// <summary>
        /// Looks up the "Storyboard" registered link type. It adds an external link made of the
        /// vstfs storyboard prefix and the URI-escaped path, then saves. When the link type is
        /// missing nothing is added, and any error is logged.
        /// </summary>
        public override void CreateWorkItemStoryboardLink(string path)
        {
            try
            {
                RegisteredLinkType storyBoardlinkType = _workItem.Store.RegisteredLinkTypes["Storyboard"];

                if (storyBoardlinkType != null)
                {
                    var link = new ExternalLink(storyBoardlinkType, "vstfs:///Requirements/Storyboard/" + Uri.EscapeUriString(path));

                    _workItem.Links.Add(link);
                    _workItem.Save();
                }
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(GetType(), exp);
            }
        }

        /// <summary>
        /// Delegates to the selected test project reached through
        /// SelectedTeamProject.ConnectionInfo, passing this wrapper. Any failure is logged and
        /// gives null.
        /// </summary>
        public override List<TestPoint> GetTestCaseOutcome()
        {
            try
            {
                return SelectedTeamProject.ConnectionInfo.SelectedTestProject.GetTestPoint(this);

            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(GetType(), exp);
            }
            return null;
        }

        /// <summary>
        /// Fetches the field by name. If the first lookup throws, it calls SyncToLatest(false),
        /// which does nothing when an earlier sync succeeded, and tries once more. Only a field
        /// that was found is wrapped and cached; otherwise the method returns null.
        /// </summary>
        private Field2012 CreateField(string fieldName)
        {
            Field tfsField = null;

            try
            {
                tfsField = _workItem.Fields[fieldName];
            }
            catch (Exception)
            {
                SyncToLatest(false);
                try
                {
                    tfsField = _workItem.Fields[fieldName];
                }
                catch
                {
                }
            }

            if (tfsField == null)
            {
                return null;
            }

            var field = new Field2012(tfsField, this);
            FieldList.Add(field);

            return field;
        }

        /// <summary>
        /// Returns an array copy of the cached wrappers only. Fields that were never loaded or
        /// requested are not included.
        /// </summary>
        public override IEnumerable<FieldWrapper> Fields => FieldList.ToArray();

        public override FieldWrapper GetField(string fieldName)
        {
            // Matches the cache on either display name or reference name. On a miss it falls
            // through to CreateField with the same string, which may return null.
            return FieldList.Find(f => f.Name == fieldName || f.ReferenceName == fieldName) ?? CreateField(fieldName);
        }

        /// <summary>
        /// Null or empty XML is ignored. Otherwise the steps field's value is replaced in memory
        /// without saving, and nothing happens if no steps field is found.
        /// </summary>
        public override void SetTestCaseSteps(string xmlText)
        {
            if (string.IsNullOrEmpty(xmlText))
            {
                return;
            }

            Field stepField = GetStepsField();
            if (stepField != null)
            {
                stepField.Value = xmlText;
            }
        }

        /// <summary>
        /// Gets the candidate steps field names from LanguagePack, lowercased and de-duplicated. It
        /// returns the first work item field whose lowercased name is among them, or null when none
        /// matches.
        /// </summary>
        private Field GetStepsField()
        {
            var fieldCollection = LanguagePack.GetList(MyField.Testcase_Steps_Field_Names).Select(x => x.ToLower()).Distinct().ToList();

            return (from Field field in WorkItem.Fields
                where fieldCollection.Contains(field.Name.ToLower())
                select field).OfType<Field>().ToList().FirstOrDefault();
        }

        /// <summary>
        /// Returns the steps field's value as a string, or an empty string when the work item has
        /// no steps field.
        /// </summary>
        public override string GetTestCaseStepsXML()
        {
            Field stepField = GetStepsField();
            if (stepField != null)
            {
                return stepField.Value.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Adds a hyperlink to the given path and saves. Any exception from creating, adding or
        /// saving turns into false, and true means the save went through.
        /// </summary>
        public override bool LinkToUsingLinkTypeHyperlink(string path)
        {
            LinkCollection tfsLinks = _workItem.Links;
            try
            {
                var link = new Hyperlink(path);
                _workItem.Links.Add(link);
                _workItem.Save();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Persists every pending change on the work item, including title edits, field values,
        /// queued attachments and links.
        /// </summary>
        public override void Save()
        {
            _workItem.Save();
        }

        /// <summary>
        /// Discards the unsaved changes held on the wrapped item. The local field and attachment
        /// caches are not touched.
        /// </summary>
        public override void Reset()
        {
            _workItem.Reset();
        }

        /// <summary>
        /// Collects every non-empty History value, one per revision, in revision order. Revisions
        /// without a History field are logged as a warning and skipped.
        /// </summary>
        public override List<string> GetAllComments()
        {
            var comments = new List<string>();
            foreach (Revision rev in WorkItem.Revisions)
            {
                // Add History comments
                Field field = rev.Fields[CoreField.History];
                if (field == null)
                {
                    LoggingHelper.LogWarning(typeof(WorkItemWrapper),
                        string.Format("History field not found in Revision: ({0}) WorkItem with ID: ({1}).",
                            rev.WorkItem.Rev, WorkItem.Id));
                }
                else
                {
                    if (field.Value != null && !string.IsNullOrEmpty(field.Value.ToString()))
                    {
                        string tagline = rev.GetTagLine();
                        if (!string.IsNullOrEmpty(tagline))
                        {
                            tagline = tagline.Replace("Edited by ", string.Empty);
                        }

                        comments.Add(field.Value.ToString());
                    }
                }
            }
            return comments;
        }

        /// <summary>
        /// Builds one history entry per edit action set. Each set is matched to the revision that
        /// has the same change time. A set with no matching revision, such as a link-only change,
        /// gets a synthetic entry built from the set's tag. Entries are returned newest first, and
        /// any exception is logged and gives null.
        /// </summary>
        public override List<WorkItemRevisionWrapper> GetAllRevisions()
        {
            try
            {
                WorkItem.EditActionSet[] editActionSets = WorkItem.GetActionsHistory();
                // An empty or null history triggers one sync and a re-read. A failing sync is
                // ignored, and if the history is still null the loop below throws into the outer
                // catch, which returns null.
                if (editActionSets == null || editActionSets.Count() == 0)
                {
                    try
                    {
                        WorkItem.SyncToLatest();
                        editActionSets = WorkItem.GetActionsHistory();
                    }
                    catch (Exception)
                    {
                    }
                }
                var revisionInfos = new List<WorkItemRevisionWrapper>();
                // The revisions are listed once, so the Find inside the loop does not walk the
                // Revisions collection again for every action set.
                List<Revision> revs = WorkItem.Revisions.Cast<Revision>().ToList();

                // Holds the last matched revision. A synthetic link entry takes the Rev number of
                // the revision seen just before it in action order. A synthetic entry that comes
                // before any match keeps the default RevId.
                Revision existingRev = null;
                foreach (WorkItem.EditActionSet editActionSet in editActionSets)
                {
                    List<string> editActionInfos = editActionSet.Actions.Select(ac => ac.Action.ToString()).ToList();

                    // The revision's ChangedDate is converted to UTC before the comparison,
                    // because it is compared with the action set's ChangedDate. A revision matches
                    // only when both times are exactly equal.
                    Revision rev = revs.Find(ri => ((DateTime)(ri.Fields[CoreField.ChangedDate].Value)).ToUniversalTime() == editActionSet.ChangedDate);
                    WorkItemRevisionWrapper revInfo = CreateRevisionWrapper(rev, editActionInfos);

                    // Links don't create new revisions or show up in comments. Create new history entry, link 
                    // with the next revision
                    if (revInfo == null)
                    {
                        revInfo = new WorkItemRevisionWrapper();

                        string tagString = editActionSet.Tag;
                        // This cuts off the first part of the changed by string, which is "Added link to/from..."
                        // It may contain the changed by, which contains "(." this breaks the System Property's regex
                        string changedByPreCommaString = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.Changed_By_Title);
                        int commaLoc = 0;
                        if (changedByPreCommaString != null)
                        {
                            commaLoc = tagString.IndexOf(changedByPreCommaString, 0, StringComparison.CurrentCultureIgnoreCase) +
                                       changedByPreCommaString.Length;
                        }
                        string revChangedBy = tagString.Substring(commaLoc, tagString.Length - commaLoc);

                        // Determine if link was added/deleted
                        bool linkAdded = false;
                        bool linkDeleted = false;
                        // If one action is add and one action is delete, we need to upload 2 histories. So
                        // this if statement actually ignores weird cases where we lose a link if you add and 
                        // delete a link at the same time. this code line would run twice either setting it to
                        // "added link" then back to false to receive added links
                        foreach (string editActionInfo in editActionInfos)
                        {
                            linkAdded = editActionInfo.StartsWith("Add", StringComparison.CurrentCultureIgnoreCase);
                            linkDeleted = editActionInfo.StartsWith("Del", StringComparison.CurrentCultureIgnoreCase);
                        }

                        // The tagline stays empty when neither flag is set, for example when the
                        // last action string starts with neither "Add" nor "Del".
                        string tagline = string.Empty;
                        if (linkAdded)
                        {
                            tagline = string.Format(revChangedBy + " {0}", "added link");
                        }
                        if (linkDeleted)
                        {
                            tagline = string.Format(revChangedBy + " {0}", "deleted link");
                        }

                        revInfo.TagLine = tagline;

                        // The set's change time is converted to local time, the counterpart of the
                        // UTC conversion used when matching. This gives synthetic entries one time
                        // basis with the other entries before the final sort.
                        revInfo.ModifiedDate = editActionSet.ChangedDate.ToLocalTime();
                        revInfo.ChangedBy = revChangedBy;
                        revInfo.Comments = string.Empty;

                        revInfo.ModifiedFields = new List<RevisionFieldWrapper>();

                        if (existingRev != null)
                        {
                            // Revision ID
                            revInfo.RevId = (int)existingRev.Fields[CoreField.Rev].Value;
                        }
                    }

                    if (rev != null)
                    {
                        existingRev = rev;
                    }

                    revisionInfos.Add(revInfo);
                }
                // Sorts all entries, real and synthetic, newest first by ModifiedDate.
                revisionInfos = revisionInfos.OrderByDescending(wi => wi.ModifiedDate).ToList();
                return revisionInfos;
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(GetType(), exp);
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null revision, which GetAllRevisions takes as the signal to build a
        /// link-only entry. Otherwise it fills the entry from GetModifiedFields, the formatted
        /// tagline, the History text as comments, ChangedBy, the Rev number and ChangedDate.
        /// </summary>
        private WorkItemRevisionWrapper CreateRevisionWrapper(Revision revision, List<string> editActionInfos)
        {
            if (revision == null)
            {
                return null;
            }
            var revInfo = new WorkItemRevisionWrapper { ModifiedFields = new List<RevisionFieldWrapper>() };
            List<Field> modifiedFields = GetModifiedFields(revision);
            foreach (Field field in modifiedFields)
            {
                var revisionFieldInfo = new RevisionFieldWrapper2012(field);
                revInfo.ModifiedFields.Add(revisionFieldInfo);
            }

            Field revHistory = revision.Fields[CoreField.History];
            Field revId = revision.Fields[CoreField.Rev];
            Field revChangedDate = revision.Fields[CoreField.ChangedDate];
            Field revChangedBy = revision.Fields[CoreField.ChangedBy];

            string tagline = GetFormattedTagLine(revision, editActionInfos);
            revInfo.TagLine = tagline;

            revInfo.Comments = revHistory.Value.ToString();
            revInfo.ChangedBy = revChangedBy.Value.ToString();
            revInfo.RevId = (int)revId.Value;
            revInfo.ModifiedDate = revChangedDate.Value;

            return revInfo;
        }

        /// <summary>
        /// Rebuilds the tagline from the revision's ChangedBy value and appends phrases joined by
        /// commas. bAdded records whether a phrase is already present, so a comma goes before the
        /// next one. The revision's own tagline only decides whether it starts with the localized
        /// created or edited title.
        /// </summary>
        private string GetFormattedTagLine(Revision revision, List<string> editActionInfos)
        {
            var bAdded = false;

            string tagline = revision.GetTagLine();

            string createTagLine = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.Created_On_Title);
            string editTagLine = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.Edited_By_Title);

            bool checkForTag1 = (createTagLine != null && tagline.StartsWith(createTagLine, StringComparison.CurrentCultureIgnoreCase));
            bool checkForTag2 = (editTagLine != null && tagline.StartsWith(editTagLine, StringComparison.CurrentCultureIgnoreCase));
            bool bAdded1 = false;
            bool bDeleted = false;
            foreach (string editActionInfo in editActionInfos)
            {
                bAdded1 = editActionInfo.StartsWith("Add", StringComparison.CurrentCultureIgnoreCase);
                bDeleted = editActionInfo.StartsWith("Del", StringComparison.CurrentCultureIgnoreCase);
            }

            // From here on, tagline is rebuilt starting from the ChangedBy value. Example:
            // ChangedBy "User A" on a creating revision of a Bug that has a comment gives "User A
            // Created the Bug, added Comment".
            tagline = revision.Fields[CoreField.ChangedBy].Value.ToString();
            if (checkForTag1)
            {
                tagline = tagline + " Created the " + WorkItem.Type.Name;
                bAdded = true;
            }

            if (!string.IsNullOrEmpty(revision.Fields[CoreField.History].Value.ToString()))
            {
                if (bAdded)
                {
                    tagline += ",";
                }
                tagline = string.Format(tagline + " {0}", "added Comment");
                bAdded = true;
            }

            //Check if attachment added or deleted
            var fieldChangedByList = revision.Fields[CoreField.AttachedFileCount];
            // An attachment phrase is added only when AttachedFileCount differs from its original
            // value in this revision. The Add and Del flags taken from the action strings then
            // choose between "added" and "deleted".
            if (fieldChangedByList.Value != null && fieldChangedByList.OriginalValue != null &&
                fieldChangedByList.OriginalValue.ToString() != fieldChangedByList.Value.ToString())
            {
                if (bAdded1)
                {
                    if (bAdded)
                    {
                        tagline += ",";
                    }
                    tagline += " added attachment";
                    bAdded = true;
                }

                if (bDeleted)
                {
                    if (bAdded)
                    {
                        tagline += ",";
                    }
                    tagline += " deleted attachment";
                    bAdded = true;
                }
            }

            // Applies the same rule to RelatedLinkCount. A change in that count with the Add or
            // Del flag set appends "added link" or "deleted link".
            var fieldUnitsList = revision.Fields[CoreField.RelatedLinkCount];
            if (fieldUnitsList.Value != null && fieldUnitsList.OriginalValue != null &&
                fieldUnitsList.OriginalValue.ToString() != fieldUnitsList.Value.ToString())
            {
                if (bAdded1)
                {
                    if (bAdded)
                    {
                        tagline += ",";
                    }
                    tagline += " added link";
                    bAdded = true;
                }

                if (bDeleted)
                {
                    if (bAdded)
                    {
                        tagline += ",";
                    }
                    tagline += " deleted link";
                    bAdded = true;
                }
            }

            // Only revisions whose original tagline starts with the localized edited title get the
            // " made field changes " phrase, placed after any earlier phrases.
            if (checkForTag2)
            {
                if (bAdded)
                {
                    tagline += ",";
                }

                tagline += " made field changes ";
            }

            bAdded = false;

            return tagline;
        }

        /// <summary>
        /// Splits the fields changed in this revision into cloneable fields and reportable fields
        /// that are not cloneable. The result is ordered as cloneable fields, then the Rev field if
        /// present, then the other reportable fields. DateTime fields and ChangedBy, ChangedDate,
        /// RevisedDate and History are left out of that last group.
        /// </summary>
        private List<Field> GetModifiedFields(Revision revision)
        {
            List<Field> changedFields = revision.Fields.Cast<Field>().ToList().FindAll(ri => ri.IsChangedInRevision);
            List<Field> cloneableFields = changedFields.FindAll(ri => ri.FieldDefinition.IsCloneable);
            List<Field> reportableFields = changedFields.FindAll(ri => ri.FieldDefinition.IsReportable && !ri.FieldDefinition.IsCloneable);


            var field = revision.Fields[CoreField.NodeName];
            // NodeName is added to the reportable list when it changed but is not already there,
            // whether or not its definition marks it as reportable.
            bool reportedField = reportableFields.Contains(field);
            bool changedField = changedFields.Contains(field);
            if (!reportedField && changedField)
                reportableFields.Add(field);

            var idField = reportableFields.FindAll(ri => ri.Name == revision.Fields[CoreField.Rev].Name);
            var otherReportableFields = reportableFields.FindAll(ri => ri.FieldDefinition.FieldType != FieldType.DateTime)
                .FindAll(ri => ri.Name != revision.Fields[CoreField.ChangedBy].Name)
                .FindAll(ri => ri.Name != revision.Fields[CoreField.ChangedDate].Name)
                .FindAll(ri => ri.Name != revision.Fields[CoreField.RevisedDate].Name)
                .FindAll(ri => ri.Name != revision.Fields[CoreField.History].Name);

            var modifiedFields = new List<Field>();
            modifiedFields.AddRange(cloneableFields);
            modifiedFields.AddRange(idField);
            modifiedFields.AddRange(otherReportableFields);
            return modifiedFields;
        }

        /// <summary>
        /// For each revision with a non-empty History, strips "Edited by " and "Created by " from
        /// the tagline. It rewrites img sources into inline Base64 data Uris, wraps plain text in
        /// an XHTML document and records the tagline, the text and the change date. The caller's
        /// function maps each image Uri to a local file path.
        /// </summary>
        public override List<DiscussionInfo> GetAllDicussionsInfo(Func<Uri, string> getSecureLocationImage)
        {
            var list = new List<DiscussionInfo>();

            foreach (Revision rv in WorkItem.Revisions)
            {
                Field field = rv.Fields[CoreField.History];

                if (field == null)
                {
                    LoggingHelper.LogWarning(typeof(WorkItemWrapper),
                       string.Format("History field not found in Revision: ({0}) WorkItem with ID: ({1}).",
                       rv.WorkItem.Rev, WorkItem.Id));
                }
                else
                {
                    if (field.Value != null && !string.IsNullOrEmpty(field.Value.ToString()))
                    {
                        string tagline = rv.GetTagLine();
                        if (!string.IsNullOrEmpty(tagline))
                        {
                            tagline = tagline.Replace("Edited by ", string.Empty);
                            tagline = tagline.Replace("Created by ", string.Empty);
                        }

                        string richtextDesc = field.Value.ToString();

                        // If the text already holds a Base64 data image anywhere, the whole image
                        // rewrite is skipped for that revision, including any other images in it.
                        if (!IsBase64Value(richtextDesc))
                        {
                            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
                            var tagRegex = new Regex("<img[^>]*?src\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>", options);

                            foreach (Match match in tagRegex.Matches(richtextDesc))
                            {
                                if (match.Success)
                                {
                                    string imgTagString = match.Groups[1].Value;
                                    // The Uri constructor needs an absolute value. A relative src
                                    // throws here, and this method does not catch the exception.
                                    Uri imageSource = new Uri(imgTagString);

                                    Image img = DocumentUtility.GetImageFromFilePath(getSecureLocationImage(imageSource));
                                    string base64ImgString = string.Empty;
                                    string imageType = string.Empty;
                                    if (img != null)
                                    {
                                        ImageFormat imgFormat = img.RawFormat;
                                        // Takes the MIME type from the decoder whose FormatID
                                        // matches the image's RawFormat. Remove(0, 6) drops the
                                        // six-character "image/" prefix before GetImageFormat maps
                                        // the rest.
                                        imageType = ImageCodecInfo.GetImageDecoders()
                                            .First(c => c.FormatID == imgFormat.Guid).MimeType;
                                        base64ImgString = ImageToBase64(img, GetImageFormat(imageType.Remove(0, 6)));
                                    }

                                    // Replaces only the double-quoted form src="value" with a
                                    // data: Uri. A src that the regex matched in single quotes or
                                    // without quotes is left as it was.
                                    richtextDesc = richtextDesc.Replace("src=\"" + imgTagString + "\"",
                                    "src=\"data:" + imageType + ";base64," + base64ImgString + "\"");
                                }
                            }
                        }

                        // Text that lacks the exact XHTML doctype string is wrapped by AppendHTML,
                        // so every stored discussion body is a full HTML document.
                        if (!IsHaveHTML(richtextDesc))
                        {
                            richtextDesc = AppendHTML(richtextDesc);
                        }

                        // The change date is read back through its string form with
                        // DateTime.Parse, which uses the current culture.
                        var comment = new DiscussionInfo2012(tagline, richtextDesc, DateTime.Parse(rv.Fields[CoreField.ChangedDate].Value.ToString()));
                        list.Add(comment);
                    }
                }
            }

            return list;
        }


        /// <summary>
        /// Wraps the text in a paragraph inside an XHTML 1.0 Transitional document with an empty
        /// head.
        /// </summary>
        private string AppendHTML(string richtextDesc)
        {
            var strAppendHtml = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" " +
                                "\"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" +
                                "<html xmlns=\"http://www.w3.org/1999/xhtml\">" +
                                "<head></head>" +
                                "<body>" +
                                "<p>" + richtextDesc + "</p>" +
                            "</body>" +
                                "</html>";

            return strAppendHtml;
        }

        /// <summary>
        /// Detects a wrapped document only by the exact doctype text produced by AppendHTML. Any
        /// other HTML, such as a bare html/body block, counts as not wrapped.
        /// </summary>
        private bool IsHaveHTML(string richtextDesc)
        {
            if (richtextDesc.Contains("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" " +
                                "\"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a format name to an ImageFormat with a case-sensitive match. Both "Jpeg" and "Jpg"
        /// give Jpeg, and any other value falls back to Png.
        /// </summary>
        private ImageFormat GetImageFormat(string imageExt)
        {
            switch (imageExt)
            {
                case "Bmp":
                    return ImageFormat.Bmp;
                case "Gif":
                    return ImageFormat.Gif;
                case "Icon":
                    return ImageFormat.Icon;
                case "Jpeg":
                    return ImageFormat.Jpeg;
                case "Jpg":
                    return ImageFormat.Jpeg;
                case "Tiff":
                    return ImageFormat.Tiff;
                default: return ImageFormat.Png;
            }
        }

        /// <summary>
        /// Returns true when the text contains both the word "base64" and a double-quoted src
        /// beginning with data:image/. It does not check that the two belong to the same tag.
        /// </summary>
        private bool IsBase64Value(string richtextDesc)
        {
            if (richtextDesc.Contains("base64") && richtextDesc.Contains("src=\"data:image/"))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Requests the Uri with the current Windows credentials and decodes the response stream as
        /// an image. Any error is logged under DocumentUtility's type and gives null.
        /// </summary>
        public static Image GetUriStream(Uri uri)
        {
            try
            {
                var request = WebRequest.Create(uri.AbsoluteUri);
                request.UseDefaultCredentials = true;

                Stream stream = request.GetResponse().GetResponseStream();
                if (stream != null)
                {
                    return GetUriImage(stream);
                }
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(typeof(DocumentUtility), exp);
            }
            return null;
        }

        public static Image GetUriImage(Stream stream)
        {
            var image = Image.FromStream(stream);
            return image;
        }
        #endregion

        #region Functions :  AddComment(string)

        /// <summary>
        /// Writing the History field records the text as the comment of the next revision. The work
        /// item is saved at once, together with any other pending changes. When the field is
        /// missing, a warning is logged and nothing is saved.
        /// </summary>
        public override void AddComment(string commentStr)
        {
            Field field = WorkItem.Fields[CoreField.History];
            if (field == null)
            {
                LoggingHelper.LogWarning(typeof(WorkItemWrapper),
                    string.Format("History field not found in WorkItem with ID: ({0}).", WorkItem.Id));
                return;
            }

            field.Value = commentStr;
            WorkItem.Save();
        }

        #endregion

        #region Functions :  IsValid(), Validate()

        /// <summary>
        /// Forwards to the work item's own validation of its current in-memory values. Callers can
        /// check it before Save.
        /// </summary>
        public override bool IsValid()
        {
            return _workItem.IsValid();
        }

        /// <summary>
        /// Returns the work item's list of fields that fail validation. An empty list means Save
        /// can proceed as far as field rules go.
        /// </summary>
        public override ArrayList Validate()
        {
            return _workItem.Validate();
        }

        #endregion

        #region Functions :  SyncToLatest(), IsAlreadyHaveParent(WorkItemWrapper)

        /// <summary>
        /// Syncs the item with the server at most once per instance. Passing true clears the flag
        /// and forces a new sync.
        /// </summary>
        public override void SyncToLatest(bool syncForcely = false)
        {
            if (syncForcely)
            {
                _synced = false;
            }
            if (_synced)
            {
                return;
            }
            try
            {
                // Opens the item first if it is not open, then syncs. If that throws, a plain sync
                // is tried once more and its failure is ignored, which leaves _synced false so a
                // later call tries again.
                if (!_workItem.IsOpen)
                {
                    _workItem.Open();
                }
                _workItem.SyncToLatest();
                _synced = true;
            }
            catch (Exception)
            {
                try
                {
                    _workItem.SyncToLatest();
                    _synced = true;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Checks the argument's links, not this item's links. It returns true when any
        /// LinkWrapper2012 among them has the parent link type end name from SelectedTeamProject.
        /// Links of other wrapper types are ignored.
        /// </summary>
        public override bool IsAlreadyHaveParent(WorkItemWrapper linkWorkItem)
        {
            return linkWorkItem.LinksCollection.OfType<LinkWrapper2012>().Any(link => link.LinkTypeEndName == SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.ParentLinkType));
        }

        /// <summary>
        /// Scans the given links in a linear loop. Only LinkWrapper2012 entries count, and both the
        /// related Id and the end name must match exactly, with case-sensitive names.
        /// </summary>
        public override bool IsAlreadyLinked(List<LinkWrapper> wiLinkCollection, int linkWorkItemId, string linkTypeName)
        {
            for (int i = 0; i < wiLinkCollection.Count; i++)
            {
                var link = wiLinkCollection[i] as LinkWrapper2012;
                if (link != null && (link.RelatedWorkItemId == linkWorkItemId &&
                                           link.LinkTypeEndName == linkTypeName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pass a work item id which you want to link with
        /// </summary>
        /// <param name="workItem"></param>
        /// <param name="linkingWorkItem">linkingWorkItem</param>
        public override bool IsWorkItemIsChildOfLinkWorkItem(WorkItemWrapper workItem, WorkItemWrapper linkingWorkItem)
        {
            // Looks in linkingWorkItem's links for a child-type link whose related Id is
            // workItem's Id, which shows that workItem already appears as a child of
            // linkingWorkItem.
            List<LinkWrapper> allLnkWrapper = linkingWorkItem.LinksCollection;
            for (int i = 0; i < allLnkWrapper.Count; i++)
            {
                var link = allLnkWrapper[i] as LinkWrapper2012;
                if (link != null && (link.RelatedWorkItemId == workItem.Id &&
                                           link.LinkTypeEndName == SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.ChildLinkType)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a plain related link from workItem to linkWorkItem and saves workItem. It does
        /// nothing if Links.Contains already reports the link or if IsAlreadyLinked finds a
        /// related-type link to that Id. It acts on its arguments, not on this instance.
        /// </summary>
        public override void CreateWorkItemRelatedLink(WorkItemWrapper workItem, WorkItemWrapper linkWorkItem)
        {
            var wiWrapper = workItem as WorkItemWrapper2012;
            var link = new RelatedLink(linkWorkItem.Id);
            if (wiWrapper.WorkItem.Links.Contains(link))
            {
                return;
            }

            if (IsAlreadyLinked(workItem.LinksCollection, linkWorkItem.Id,
                SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.RelatedLinkType)))
            {
                return;
            }

            wiWrapper.WorkItem.Links.Add(link);
            workItem.Save();
        }

        #endregion

        #region Functions :  CreateLink(), CreateWorkItemLink(), CreateWorkItemRelatedLink(WorkItemWrapper,int), CreateWorkItemTestsLink()

        /// <summary>
        /// Resolves the link type end by name and falls back to the parent end when the name is
        /// unknown. The new link goes on selectWi and points at currentWi. It is added and saved
        /// only when neither Contains nor IsAlreadyLinked, which checks the requested name, finds
        /// it already present.
        /// </summary>
        public override void CreateLink(WorkItemWrapper selectWi, WorkItemWrapper currentWi, string linkType)
        {
            var wiWrapper = selectWi as WorkItemWrapper2012;

            WorkItemLinkTypeEnd linkTypeEnd;
            bool success;

            if (!wiWrapper.WorkItem.Store.WorkItemLinkTypes.LinkTypeEnds.TryGetByName(linkType, out linkTypeEnd))
            {
                success = wiWrapper.WorkItem.Store.WorkItemLinkTypes.LinkTypeEnds.TryGetByName(
                    SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.ParentLinkType), out linkTypeEnd);
            }
            else
            {
                success = true;
            }

            var link = new RelatedLink(linkTypeEnd, currentWi.Id);
            if (!wiWrapper.WorkItem.Links.Contains(link))
            {
                if (IsAlreadyLinked(selectWi.LinksCollection, currentWi.Id, linkType))
                {
                    return;
                }
                wiWrapper.WorkItem.Links.Add(link);
                selectWi.Save();
            }
        }

        /// <summary>
        /// Skips when the link already exists, when a parent-type or related-type link to linkId
        /// exists, or when linkId is the item's own Id. The last check keeps an item from linking
        /// to itself. Failures to add or save are logged under TeamProject's type.
        /// </summary>
        public override void CreateWorkItemRelatedLink(WorkItemWrapper workItem, int linkId)
        {
            var wiWrapper = workItem as WorkItemWrapper2012;

            var link = new RelatedLink(linkId);
            if (wiWrapper != null && wiWrapper.WorkItem.Links.Contains(link))
            {
                return;
            }


            bool isParentAlreadyLinked = IsAlreadyLinked(wiWrapper.LinksCollection, linkId,
                       SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.ParentLinkType));

            bool isRelatedAlreadyLinked = IsAlreadyLinked(wiWrapper.LinksCollection, linkId,
                       SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.RelatedLinkType));

            if (isParentAlreadyLinked || isRelatedAlreadyLinked || wiWrapper.Id == linkId)
            {
                return;
            }

            try
            {
                if (wiWrapper != null) wiWrapper.WorkItem.Links.Add(link);
                wiWrapper.Save();
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(typeof(TeamProject), exp);
            }
        }

        /// <summary>
        /// Adds a tests-type link from workItem to linkId and saves, unless IsAlreadyLinked finds
        /// one. Failures to add or save are logged.
        /// </summary>
        public override void CreateWorkItemTestsLink(WorkItemWrapper workItem, int linkId)
        {
            var wiWrapper = workItem as WorkItemWrapper2012;

            WorkItemLinkTypeEnd linkTypeEnd;
            wiWrapper.WorkItem.Store.WorkItemLinkTypes.LinkTypeEnds.TryGetByName(SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.TestsLinkType), out linkTypeEnd);
            var link = new RelatedLink(linkTypeEnd, linkId);

            if (IsAlreadyLinked(wiWrapper.LinksCollection, linkId,
                       SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.TestsLinkType)))
            {
                return;
            }

            try
            {
                wiWrapper.WorkItem.Links.Add(link);
                wiWrapper.Save();
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(typeof(TeamProject), exp);
            }

        }

        /// <summary>
        /// Adds a child link from workItem to linkWorkItem only after four checks, each of which
        /// returns silently. The checks are: the same link already exists; workItem already links
        /// to linkWorkItem as its parent; linkWorkItem already has a parent; or workItem already
        /// appears as linkWorkItem's child. The third check keeps linkWorkItem from getting a
        /// second parent link.
        /// </summary>
        public override void CreateWorkItemChildLink(WorkItemWrapper workItem, WorkItemWrapper linkWorkItem)
        {
            var wiWrapper = workItem as WorkItemWrapper2012;
            if (wiWrapper == null)
            {
                return;
            }

            WorkItemLinkTypeEnd linkTypeEnd;
            wiWrapper.WorkItem.Store.WorkItemLinkTypes.LinkTypeEnds.TryGetByName(SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.ChildLinkType), out linkTypeEnd);
            Link link = new RelatedLink(linkTypeEnd, linkWorkItem.Id);

            if (wiWrapper.WorkItem.Links.Contains(link))
            {
                return;
            }

            if (IsAlreadyLinked(wiWrapper.LinksCollection, linkWorkItem.Id,
                SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.ParentLinkType)))
            {
                return;
            }

            if (IsAlreadyHaveParent(linkWorkItem))
            {
                return;
            }

            if (IsWorkItemIsChildOfLinkWorkItem(workItem, linkWorkItem))
            {
                return;
            }

            try
            {
                wiWrapper.WorkItem.Links.Add(link);
                wiWrapper.WorkItem.Save();
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(typeof(TeamProject), exp);
            }
        }

        /// <summary>
        /// Chooses the link action from the link type name, compared in lowercase. For a tree link
        /// type, the forward end name creates a child link and the reverse end name creates a
        /// parent link. Any other name goes through CreateLink when IsAlreadyLinked finds no link
        /// with that name.
        /// </summary>
        public override void CreateWorkItemLink(WorkItemWrapper currentWi, WorkItemWrapper selectedWi, string linkType)
        {
            var linkName = linkType.ToLower();

            bool isAlreadyInChild = currentWi.IsAlreadyLinked(currentWi.LinksCollection, selectedWi.Id, SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.ChildLinkType));
            var workItemLinkType = CheckWiLinkType(currentWi, linkName);

            if (isAlreadyInChild)
            {
                MessageBox.Show("Cyclic links are not allowed.");
            }

            if (workItemLinkType.LinkTopology == WorkItemLinkType.Topology.Tree && linkName == workItemLinkType.ForwardEnd.Name.ToLower())
            {
                // Calls CreateWorkItemChildLink(selectedWi, currentWi), which puts a child link on
                // selectedWi pointing at currentWi. It runs only while currentWi has no parent
                // yet.
                if (!currentWi.IsAlreadyHaveParent(currentWi))
                {
                    currentWi.CreateWorkItemChildLink(selectedWi, currentWi);
                }
                else
                {
                    return;
                }
            }
            else if (workItemLinkType.LinkTopology == WorkItemLinkType.Topology.Tree && linkName == workItemLinkType.ReverseEnd.Name.ToLower())
            {
                // CreateWorkItemParentLink(selectedWi, currentWi.Id) puts a parent link on
                // selectedWi pointing at currentWi. It runs only while selectedWi has no parent.
                if (!selectedWi.IsAlreadyHaveParent(selectedWi))
                {
                    currentWi.CreateWorkItemParentLink(selectedWi, currentWi.Id);
                }
                else
                {
                    return;
                }
            }
            else
            {
                if (!currentWi.IsAlreadyLinked(currentWi.LinksCollection, selectedWi.Id, linkName))
                {
                    currentWi.CreateLink(selectedWi, currentWi, linkType);
                }
            }
        }

        /// <summary>
        /// Returns the first link type in the store whose forward or reverse end name, lowercased,
        /// equals the given name. The caller passes the name already lowercased. It returns null
        /// when nothing matches or when the wrapper is not this type.
        /// </summary>
        private WorkItemLinkType CheckWiLinkType(WorkItemWrapper currentWi, string linkTypeName)
        {
            var wiWrapper = currentWi as WorkItemWrapper2012;
            WorkItemLinkType headerType = null;
            if (wiWrapper != null)
            {
                foreach (WorkItemLinkType linkType in wiWrapper.WorkItem.Store.WorkItemLinkTypes)
                {
                    if (linkTypeName == linkType.ForwardEnd.Name.ToLower() || linkTypeName == linkType.ReverseEnd.Name.ToLower())
                    {
                        headerType = linkType;
                        break;
                    }
                }
            }

            return headerType;
        }

        /// <summary>
        /// Returns false when the wrapper is of another type, when the link would point to the item
        /// itself, when the link already exists, when a child-type or parent-type link to that Id
        /// exists, or when the child already has a parent. Otherwise it adds the link, saves and
        /// returns true.
        /// </summary>
        public override bool CreateWorkItemParentLink(WorkItemWrapper childWI, int parentWIId)
        {
            var childWrapper = childWI as WorkItemWrapper2012;
            if (childWrapper == null || childWI.Id == parentWIId)
            {
                return false;
            }
            WorkItemLinkTypeEnd linkTypeEnd;
            childWrapper.WorkItem.Store.WorkItemLinkTypes.LinkTypeEnds.TryGetByName(SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.ParentLinkType), out linkTypeEnd);

            var link = new RelatedLink(linkTypeEnd, parentWIId);
            if (childWrapper.WorkItem.Links.Contains(link))
            {
                return false;
            }

            bool isParentAlreadyLinked = IsAlreadyLinked(childWrapper.LinksCollection, parentWIId,
                        SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.ParentLinkType));
            if (
                !IsAlreadyLinked(childWrapper.LinksCollection, parentWIId, SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.ChildLinkType)) &&
                !isParentAlreadyLinked && !IsAlreadyHaveParent(childWrapper))
            {
                if (childWrapper.WorkItem != null)
                    childWrapper.WorkItem.Links.Add(link);
                if (childWrapper.WorkItem != null)
                    childWrapper.WorkItem.Save();
                return true;
            }

            return false;
        }

        #endregion

        #region Functions :  SetWorkItemProperty(string, string)

        /// <summary>
        /// Sets the work item property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public override bool SetWorkItemProperty(string propertyName, string value)
        {
            // Sets a field only when the value is in that field's allowed values list, and does
            // not save. A field with no allowed values therefore always gives false. A missing
            // field or any exception also gives false, and the exception is logged.
            try
            {
                if (_workItem != null && _workItem.Fields[propertyName] != null)
                {
                    Field field = _workItem.Fields[propertyName];

                    if (IsAllowedValueInWIField(field.AllowedValues, value))
                    {
                        field.Value = value;

                        return true;
                    }
                }

                return false;
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(typeof(TeamProject), exp);

                return false;
            }
        }

        /// <summary>
        /// Requires an exact, case-sensitive match. Empty allowed values are skipped, so an empty
        /// value never matches.
        /// </summary>
        private bool IsAllowedValueInWIField(AllowedValuesCollection allowedValuesCollection, string value)
        {
            for (int i = 0; i < allowedValuesCollection.Count; i++)
            {
                string allowedValue = allowedValuesCollection[i];
                if (!string.IsNullOrEmpty(allowedValue) && allowedValue.Equals(value))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Functions :  DeleteAllLinksWith(int), DeleteSpecificTypeLinkWith(int), DeleteParentLink()

        public override void DeleteAllLinksWith(int linkId)
        {
            try
            {
                // The links are copied into a list first, so removing them does not change the
                // collection being enumerated.
                foreach (WorkItemLink worItmLink in WorkItem.WorkItemLinks.Cast<WorkItemLink>().ToList())
                {
                    // Removes only related (work item to work item) links that target linkId. Each
                    // removal is followed by its own Save.
                    if (worItmLink.BaseType == BaseLinkType.RelatedLink && worItmLink.TargetId == linkId)
                    {
                        WorkItem.WorkItemLinks.Remove(worItmLink);
                        Save();
                    }
                }
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(typeof(WorkItemWrapper2012), exp);
            }
        }

        public override void DeleteSpecificTypeLinkWith(int linkId, string linkType)
        {
            try
            {
                // Removes the first related link to linkId whose end name matches the given type,
                // then saves. The break stops the enumeration right after the collection has
                // changed.
                foreach (WorkItemLink worItmLink in WorkItem.WorkItemLinks)
                {
                    if (worItmLink.BaseType == BaseLinkType.RelatedLink && worItmLink.TargetId == linkId && worItmLink.LinkTypeEnd.Name == linkType)
                    {
                        WorkItem.WorkItemLinks.Remove(worItmLink);
                        Save();
                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(typeof(WorkItemWrapper2012), exp);
            }
        }

        public override bool DeleteParentLink()
        {
            try
            {
                // Removes the first link whose end name is the project's parent link name, saves
                // and returns true. It returns false when no such link exists or when an error is
                // logged.
                foreach (WorkItemLink worItmLink in WorkItem.WorkItemLinks)
                {
                    if (worItmLink.BaseType == BaseLinkType.RelatedLink && worItmLink.LinkTypeEnd.Name == SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.ParentLinkType))
                    {
                        WorkItem.WorkItemLinks.Remove(worItmLink);
                        Save();
                        return true;
                    }
                }
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(typeof(WorkItemWrapper2012), exp);
                return false;
            }

            return false;
        }

        #endregion

        #region Functions :  GetWorkItemLinkWrapperCollection(LinkDirection, bool)

        /// <summary>
        /// Filters the item's links by direction using IsForwardLink, and Both takes every link.
        /// With isUnique, only the first link to each target Id is kept; without it, a link is
        /// dropped only when both the target Id and the end name repeat. Example: a Parent link and
        /// a Related link to item 7 give one entry when unique and two when not.
        /// </summary>
        public override WorkItemLinkWrapperCollection GetWorkItemLinkWrapperCollection(LinkDirection linkDirection, bool isUnique)
        {
            var wiLinkWrapperCollection = new WorkItemLinkWrapperCollection2012();

            foreach (WorkItemLink wiLink in _workItem.WorkItemLinks)
            {
                if (isUnique)
                {
                    if (linkDirection == LinkDirection.Forward && wiLink.LinkTypeEnd.IsForwardLink &&
                        wiLinkWrapperCollection.Find(x => x.TargetWorkItemId == wiLink.TargetId) == null)
                    {
                        var wiLinkWrapper = new WorkItemLinkWrapper2012(wiLink, null);
                        wiLinkWrapperCollection.Add(wiLinkWrapper);
                    }
                    if (linkDirection == LinkDirection.Reverse && !wiLink.LinkTypeEnd.IsForwardLink && wiLinkWrapperCollection.Find(x => x.TargetWorkItemId == wiLink.TargetId) == null)
                    {
                        var wiLinkWrapper = new WorkItemLinkWrapper2012(wiLink, null);
                        wiLinkWrapperCollection.Add(wiLinkWrapper);
                    }
                    if (linkDirection == LinkDirection.Both && wiLinkWrapperCollection.Find(x => x.TargetWorkItemId == wiLink.TargetId) == null)
                    {
                        var wiLinkWrapper = new WorkItemLinkWrapper2012(wiLink, null);
                        wiLinkWrapperCollection.Add(wiLinkWrapper);
                    }
                }
                else
                {
                    if (linkDirection == LinkDirection.Forward && wiLink.LinkTypeEnd.IsForwardLink && wiLinkWrapperCollection.Find(x => x.TargetWorkItemId == wiLink.TargetId && x.LinkTypeEndName == wiLink.LinkTypeEnd.Name) == null)
                    {
                        var wiLinkWrapper = new WorkItemLinkWrapper2012(wiLink, null);
                        wiLinkWrapperCollection.Add(wiLinkWrapper);
                    }
                    if (linkDirection == LinkDirection.Reverse && !wiLink.LinkTypeEnd.IsForwardLink && wiLinkWrapperCollection.Find(x => x.TargetWorkItemId == wiLink.TargetId && x.LinkTypeEndName == wiLink.LinkTypeEnd.Name) == null)
                    {
                        var wiLinkWrapper = new WorkItemLinkWrapper2012(wiLink, null);
                        wiLinkWrapperCollection.Add(wiLinkWrapper);
                    }
                    if (linkDirection == LinkDirection.Both && wiLinkWrapperCollection.Find(x => x.TargetWorkItemId == wiLink.TargetId && x.LinkTypeEndName == wiLink.LinkTypeEnd.Name) == null)
                    {
                        var wiLinkWrapper = new WorkItemLinkWrapper2012(wiLink, null);
                        wiLinkWrapperCollection.Add(wiLinkWrapper);
                    }
                }
            }

            return wiLinkWrapperCollection;
        }

        #endregion


        #region Funcitons : RemoveAttachmentt

        /// <summary>
        /// Removes the first attachment whose name matches exactly, from both the work item and the
        /// cache, without saving. The break stops the enumeration after the collection has changed.
        /// </summary>
        public override void RemoveAttachment(string name)
        {
            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment attachment in WorkItem.Attachments)
            {
                if (attachment.Name.Equals(name))
                {
                    WorkItem.Attachments.Remove(attachment);

                    var att = AttachmentList.FirstOrDefault(attch => attch.Name == name);
                    if (att != null)
                    {
                        AttachmentList.Remove(att);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Copies the attachments into a separate list before removing them, so the removal does
        /// not disturb an enumeration of the same collection. The cache is then cleared. Nothing is
        /// saved here.
        /// </summary>
        public override void RemoveAllAttachments()
        {
            var attachments = WorkItem.Attachments;
            var attachmentsToRemove = new List<Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment>();
            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment attachment in attachments)
            {
                attachmentsToRemove.Add(attachment);
            }
            attachmentsToRemove.ForEach(att => attachments.Remove(att));
            AttachmentList.Clear();
        }
        #endregion

        #region  Refresh Attachments

        /// <summary>
        /// Empties the wrapper cache and asks the attachment collection to refresh. The next read
        /// of Attachments rebuilds the cache from the refreshed collection.
        /// </summary>
        public override void RefreshAttachments()
        {
            AttachmentList = new List<AttachmentWrapper>();
            WorkItem.Attachments.Refresh();
        }

        #endregion
    }
}
