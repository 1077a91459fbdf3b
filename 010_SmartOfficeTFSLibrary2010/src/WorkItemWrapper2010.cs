/*
 * Wraps a Team Foundation work-item tracking WorkItem behind the shared WorkItemWrapper base.
 * Simple properties are forwarded straight to the wrapped item. On top of that it attaches
 * snapshot files, appends resized image tags to the Description, builds revision and discussion
 * histories, and creates or removes links between work items. Field and attachment wrappers are
 * cached in lazily created lists, which are filled on demand from the wrapped item and trimmed or
 * reset by the attachment methods. Revision history reads non-public members of the client library
 * through reflection and keeps that metadata in static fields shared by every instance. Several
 * operations call Save at once, while the others only change the in-memory item and leave saving
 * to the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary2010
{
    /// <summary>
    /// Holds one non-null WorkItem for its whole lifetime, together with the TeamProject it was
    /// opened through. That project supplies the link type names and the test project used by the
    /// link and test-point methods, so a wrapper built with a null project fails in those methods.
    /// </summary>
    public class WorkItemWrapper2010 : WorkItemWrapper
    {
        private readonly List<LinkWrapper> _linksCollection;
        private readonly WorkItem _workItem;
        /// <summary>
        /// Set once by the constructor. It is read for the project URI, for every link type name
        /// lookup, and for test points.
        /// </summary>
        public TeamProject SelectedTeamProject { get; private set; }
        private List<FieldWrapper> _fields;
        /// <summary>
        /// Becomes true after a successful SyncToLatest and makes later unforced syncs return at
        /// once. It stays false after a failed sync, so the next call tries again.
        /// </summary>
        private bool _synced;
        /// <summary>
        /// The static reflection handles from here down to _typeOfWorkitem are resolved lazily by
        /// GetAllRevisions and then reused by all instances. Each one is taken from the first
        /// object of its kind that the method meets.
        /// </summary>
        private static System.Reflection.FieldInfo _actionsArray;
        private static System.Reflection.FieldInfo[] _fieldInfos;
        private static System.Reflection.FieldInfo _tagField;
        private static System.Reflection.FieldInfo _cDateField;
        private static System.Reflection.FieldInfo _actionInfo;
        /// <summary>
        /// Acts as the guard for the one-time lookup of the non-public GetActionsHistory method;
        /// once it is non-null, _GetActionHistoryMethodInfo is assumed to be set.
        /// </summary>
        private static Type _typeOfWorkitem;
        private static System.Reflection.MethodInfo _GetActionHistoryMethodInfo;
        /// <summary>
        /// Holds the result of the most recent GetActionsHistory call for this instance and is
        /// overwritten on every GetAllRevisions call.
        /// </summary>
        private object _actionHistory;

        public WorkItemWrapper2010(WorkItem workItem, TeamProject selectedTeamProject)
        {
            SelectedTeamProject = selectedTeamProject;
            // Every other member dereferences _workItem without a null check, so a null work item
            // is rejected here.
            if (workItem == null)
            {
                throw new ArgumentNullException("workItem");
            }
            _workItem = workItem;
        }

        public override List<LinkWrapper> LinksCollection
        {
            get
            {
                // Builds a fresh list with new LinkWrapper2010 objects on every read, so the list
                // always reflects the item's current links. Repeated reads never return the same
                // wrapper instances, which means the link checks below pay for a rebuild each time
                // they read it.
                return _workItem.Links.Cast<Link>().Select(link => new LinkWrapper2010(link)).Cast<LinkWrapper>().ToList();
            }
        }

        private List<AttachmentWrapper> _attachmentWrappers;

        private List<AttachmentWrapper> AttachmentList
        {
            // Created on first access and recreated empty after RefreshAttachments sets it to
            // null; the Attachments getter then refills it from the item.
            get { return _attachmentWrappers ?? (_attachmentWrappers = new List<AttachmentWrapper>()); }
            set { _attachmentWrappers = value; }
        }

        /// <summary>
        /// Adds the file to the wrapped item and to the wrapper cache without saving, so the
        /// attachment only reaches the server when the item is later saved.
        /// </summary>
        public AttachmentWrapper AddAttachment(string path)
        {
            Attachment attachment = new Attachment(path);
            WorkItem.Attachments.Add(attachment);
            AttachmentWrapper2010 attachmentWrapper = new AttachmentWrapper2010(attachment);
            // ReSharper disable once ObjectCreationAsStatement
            AttachmentList.Add(attachmentWrapper);
            return attachmentWrapper;
        }

        public override AttachmentWrapper[] Attachments
        {
            get
            {
                if (WorkItem == null) return null;
                // Merges the item's attachments into the cache by Uri. Only attachments not yet
                // cached get a new wrapper, so wrappers handed out earlier are returned again.
                // Cached entries whose attachment is no longer on the item are not removed here.
                foreach (Attachment attachment in WorkItem.Attachments)
                {
                    var attachmentRef = AttachmentList.FirstOrDefault(a => a.Uri == attachment.Uri);
                    if (attachmentRef == null)
                    {
                        // ReSharper disable once ObjectCreationAsStatement
                        AttachmentList.Add(new AttachmentWrapper2010(attachment));
                    }
                }
                return AttachmentList.ToArray();
            }
        }

        public override Uri WorkItemUri
        {
            get
            {
                try
                {
                    // Asks the project collection for the web-access hyperlink service and builds
                    // the editor URL for this Id. Any exception is logged and yields null.
                    return WorkItem.Project.Store.TeamProjectCollection.GetService<TswaClientHyperlinkService>()
                        .GetWorkItemEditorUrl(Id);
                }
                catch (Exception e)
                {
                    LoggingHelper.LogException(GetType(), e);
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
                    // Joins the collection URI and the selected project name with a slash, so
                    // collection URI C and project P give "C/P". A failure, such as a missing
                    // SelectedTeamProject, is logged and yields an empty string.
                    return WorkItem.Project.Store.TeamProjectCollection.Uri + "/" +SelectedTeamProject.Name;
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
                return string.Empty;
            }
        }

        public override string CreatedBy
        {
            get
            {
                return _workItem.CreatedBy;    
            }
        }
        public override string Rating
        {
            get
            {
                // Finds the Rating field by reference name through a linear scan on every call. It
                // returns an empty string when the work item type has no such field.
                Field field = WorkItem.Fields.Cast<Field>().ToList().Find(f => f.ReferenceName == "Microsoft.VSTS.Common.Rating");
                if (field != null)
                {
                    return field.Value.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {   
                // Does nothing when the type has no Rating field; the item is not saved.
                Field field = WorkItem.Fields.Cast<Field>().ToList().Find(f => f.ReferenceName == "Microsoft.VSTS.Common.Rating");
                if (field != null)
                    field.Value = value;
            }
        }

        public override string DescriptionFieldType
        {
            get
            {
                Field field = WorkItem.Fields.Cast<Field>().ToList().Find(f => f.ReferenceName == "System.Description");
                if (field != null)
                {
                    // Returns the FieldType enum name of the Description field, for example "Html"
                    // or "PlainText", or an empty string when the type has no Description field.
                    return field.FieldDefinition.FieldType.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public override List<string> RatingAllowedValues
        {
            get
            {
                // Returns null rather than an empty list when the Rating field is absent, so
                // callers can tell a missing field from a field without allowed values.
                Field field = WorkItem.Fields.Cast<Field>().ToList().Find(f => f.ReferenceName == "Microsoft.VSTS.Common.Rating");
                if (field != null)
                {
                    List<string> allowedValues=new List<string>();
                    foreach (object allowedValue in field.AllowedValues)
                    {
                        allowedValues.Add(allowedValue.ToString());
                    }
                    return allowedValues;
                }
                else
                {
                    return null;
                }
            }   
        }

        /// <summary>
        /// Exposes the wrapped item so that the link methods, which cast other wrappers to
        /// WorkItemWrapper2010, can reach their underlying WorkItem.
        /// </summary>
        public WorkItem WorkItem
        {
            get
            {
                return _workItem;
            }
        }

        public override string TypeName
        {
            get
            {
                return _workItem.Type.Name;
            }
        }

        public override int Id
        {
            get
            {
                return _workItem.Id;
            }
        }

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

        public override bool IsDirty
        {
            get
            {
                return _workItem.IsDirty;
            }
        }

        public override string State
        {
            get
            {
                return _workItem.State;
            }
        }

        public override string Reason
        {
            get
            {
                return _workItem.Reason;
            }
        }

        public override DateTime ChangedDate
        {
            get
            {
                return _workItem.ChangedDate;
            }
        }

        public override object this[string fieldName]
        {
            get
            {
                // The Contains check makes an unknown field name return null instead of reaching
                // the collection indexer.
                if (_workItem.Fields.Contains(fieldName))
                {
                    Field field = _workItem.Fields[fieldName];
                    if (field != null) return field.Value;
                }
                return null;
            }
        }



        /// <summary>
        /// This method used to attach snapshot in Attachment work with work item and Save Modification in Work item. Work item cannot be verified without save.
        /// </summary>
        /// <param name="attachmentPath"></param>
        /// <returns></returns>
        public override string AttachSnapshotWithSave(string attachmentPath)
        {
            // Attachments are matched by file name only, ignoring the folder, with a
            // case-sensitive comparison. A match is replaced by a fresh upload of the given file
            // and a new name is added; either way the item is saved at once. For an item without
            // attachments the first branch adds and saves directly.
            if (_workItem.Attachments.Count == 0)
            {
                _workItem.Attachments.Add(new Attachment(attachmentPath));
                _workItem.Save();
            }
            else
            {
                bool attachmentExist = false;
                foreach (Attachment attachment in _workItem.Attachments)
                {
                    // The folder is stripped, so "C:\a\shot.png" and "D:\b\shot.png" both compare
                    // as "shot.png".
                    string fileName = Path.GetFileName(attachmentPath);
                    if (attachment.Name.Equals(fileName))
                    {
                        attachmentExist = true;
                        _workItem.Attachments.Remove(attachment);
                        _workItem.Attachments.Add(new Attachment(attachmentPath));
                        _workItem.Save();
                        // Leaving the loop right after Remove and Add keeps it from moving on over
                        // the collection it has just changed.
                        break;
                    }

                }
                if (!attachmentExist)
                {
                    _workItem.Attachments.Add(new Attachment(attachmentPath));
                    _workItem.Save();
                }
            }
            // Looks up the stored attachment again by file name after the save and returns the
            // path part of its URI.
            return GetAttachmentUri(attachmentPath);
        }

        /// <summary>
        /// This method used to attach snapshot in Attachment work with work item and Save Modification in Work item. Work item cannot be verified without save.
        /// </summary>
        /// <param name="attachmentPath"></param>
        public override string AttachSnapshotWithSave(string attachmentPath, string comment)
        {
            // Behaves like the overload above, but every newly created attachment, including a
            // replacement, carries the given comment.
            if (_workItem.Attachments.Count == 0)
            {
                var attachment = new Attachment(attachmentPath);
                attachment.Comment = comment;
                _workItem.Attachments.Add(attachment);
                _workItem.Save();
            }
            else
            {
                bool attachmentExist = false;
                foreach (Attachment attachment in _workItem.Attachments)
                {
                    string fileName = Path.GetFileName(attachmentPath);
                    if (attachment.Name.Equals(fileName))
                    {
                        attachmentExist = true;
                        var newAttachment = new Attachment(attachmentPath);
                        newAttachment.Comment = comment;
                        // The old attachment is removed before the new one is added, so the item
                        // never holds two attachments with the same file name from this call.
                        _workItem.Attachments.Remove(attachment);
                        _workItem.Attachments.Add(newAttachment);
                        _workItem.Save();
                        break;
                    }

                }
                if (!attachmentExist)
                {
                    var attachment = new Attachment(attachmentPath);
                    attachment.Comment = comment;
                    _workItem.Attachments.Add(attachment);
                    _workItem.Save();
                }
            }
            return GetAttachmentUri(attachmentPath);
        }

        /// <summary>
        /// Returns the AbsolutePath of the first attachment whose name equals the file name of
        /// attachmentPath. That is only the path portion of the URI, without scheme, host or query.
        /// Returns null when nothing matches.
        /// </summary>
        private string GetAttachmentUri(string attachmentPath)
        {
            foreach (Attachment attachment in _workItem.Attachments)
            {
                string fileName = Path.GetFileName(attachmentPath);
                if (attachment.Name.Equals(fileName))
                {
                    return attachment.Uri.AbsolutePath;
                }
            }
            return null;
        }

        /// <summary>
        /// This method used to attach snapshot in Attachment work with work item and prevent to save (SAVE) it ,but work item can be verify without (SAVE).
        /// </summary>
        /// <param name="attachmentPath"></param>
        public override string AttachSnapshotWithoutSave(string attachmentPath)
        {
            // Uses the same replace-or-add rule by file name as AttachSnapshotWithSave, but leaves
            // saving to the caller.
            if (_workItem.Attachments.Count == 0)
            {
                _workItem.Attachments.Add(new Attachment(attachmentPath));
            }
            else
            {
                bool attachmentExist = false;
                foreach (Attachment attachment in _workItem.Attachments)
                {
                    string fileName = Path.GetFileName(attachmentPath);
                    if (attachment.Name.Equals(fileName))
                    {
                        attachmentExist = true;
                        _workItem.Attachments.Remove(attachment);
                        _workItem.Attachments.Add(new Attachment(attachmentPath));
                        break;
                    }

                }
                if (!attachmentExist)
                {
                    _workItem.Attachments.Add(new Attachment(attachmentPath));
                }
            }
            // The item has not been saved here, so the value comes from the attachment as it
            // stands in memory.
            return GetAttachmentUri(attachmentPath);
        }

         /// <summary>
         /// Scales the image at path to fit within width by height without enlarging it. Each
         /// target is first capped at the original dimension, and each axis gets its own factor, so
         /// the aspect ratio is kept only when both factors agree. The result is drawn on white at
         /// 72 dpi and encoded in the format chosen from the file extension.
         /// </summary>
         private byte[] GetResizedImage(string path,int width, int height)
        {
            Bitmap original = new Bitmap(path);

            Double originalHeight = original.Height;

            Double originalWidth = original.Width;

            if (original.Height < height)
            {
                height = original.Height;
            }
            if (original.Width < width)
            {
                width = original.Width;
            }

            Double resizeHeight = 1;
            Double resizeWidth = 1;


            // A non-positive target leaves that axis at factor 1. Example: a 300x800 original with
            // targets 600x400 caps width to 300, which gives factor 1, and height to factor 0.5,
            // for a 300x400 result.
            if (width > 0)
                resizeWidth = (Double)width / (Double)originalWidth;
            if (height > 0)
                resizeHeight = (Double)height / (Double)originalHeight;

            MemoryStream resizedMemoryStream = new MemoryStream();
            // Create a new bitmap which will hold the previous resized bitmap
            Bitmap newBmp = new Bitmap((int)(originalWidth * resizeWidth), (int)(originalHeight * resizeHeight));
            // Set resolution of new bitmap
            newBmp.SetResolution(72.0f, 72.0f);
            // Create a graphic based on the new bitmap
            Graphics oGraphics = Graphics.FromImage(newBmp);
            oGraphics.Clear(Color.White);

            // Draw the new graphic based on the resized bitmap
            oGraphics.DrawImage(original,
            new Rectangle(0, 0, (int)(resizeWidth * originalWidth),
            (int)(resizeHeight * originalHeight)),
            new Rectangle(0, 0, (int)originalWidth, (int)originalHeight), GraphicsUnit.Pixel);

            // Save the new graphic into the memory stream
            newBmp.Save(resizedMemoryStream, GetImageFormatByPath(path));
            return resizedMemoryStream.ToArray();
        }

        private System.Drawing.Imaging.ImageFormat GetImageFormatByPath(string path)
        {
            System.Drawing.Imaging.ImageFormat imageFormat;
            var fileExt = System.IO.Path.GetExtension(path);
            // Extensions are compared exactly as written, so ".PNG" or ".jpeg" fall through to
            // Jpeg like any unknown extension.
            if (fileExt == ".bmp")
                imageFormat = System.Drawing.Imaging.ImageFormat.Bmp;
            else if (fileExt == ".gif")
                imageFormat = System.Drawing.Imaging.ImageFormat.Gif;
            else if (fileExt == ".jpg")
                imageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
            else if (fileExt == ".png")
                imageFormat = System.Drawing.Imaging.ImageFormat.Png;
            else
                imageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
            return imageFormat;
        }

        /// <summary>
        /// Appends an HTML img tag pointing at the local file to the Description, scaled down to
        /// fit a 600x400 box, and saves the item. Every exception is logged and swallowed, so the
        /// caller cannot tell whether the insert happened.
        /// </summary>
        public override void InsertSnapshotInDescriptionWithSave(string attachmentPath)
        {
            try
            {
                int percentage = 0;
                int imageWidth = 0;
                int imageHeight = 0;
                int widthSize = 600;
                int heightSize = 400;
                // The Uri constructor needs an absolute path and turns a local file path into a
                // file URI used as the img src. A relative path throws here and ends in the outer
                // catch.
                Uri uri = new Uri(attachmentPath);

                //Image resizing using system.drawing.bitmap
                using (var img = System.Drawing.Image.FromFile(attachmentPath))
                {
                    imageWidth = img.Width;
                    imageHeight = img.Height;
                    percentage = GetResizingPercentage(imageWidth, imageHeight, widthSize, heightSize);
                }

                //Relative imaging is resizing it into valid size if image size is greater then valide size.
                if (percentage > 0)
                {
                    // Example: a 1250x500 image gets 52 from GetResizingPercentage, so it keeps 48
                    // percent. Each dimension is divided by 100 before multiplying, giving
                    // 12*48=576 and 5*48=240.
                    int relativePercentage = 100 - percentage;
                    imageWidth = (imageWidth / 100) * relativePercentage;
                    imageHeight = (imageHeight / 100) * relativePercentage;
                }

                //Creating html image tag using given absoulte uri and given image height and image width.
                string imageEmbedded = GetEmbeddedUriImageHtmlTag(uri.AbsoluteUri, imageWidth, imageHeight);
                //Getting description value and appending it with the html image tag
                Description = Description + imageEmbedded;

                //Save work item
                Save();
               
                LoggingHelper.Log(typeof(WorkItemWrapper2010), "Insert snapshot with WorkItem: " + Id + " in Description");
            }
            catch(Exception ex)
            {
                LoggingHelper.LogException(typeof(WorkItemWrapper2010), ex);
            }
           
        }
        /// <summary>
        /// Returns the larger of the two percentages by which width and height exceed their limits,
        /// each measured against the original dimension and truncated to an integer. Example:
        /// 800x300 against 600x400 exceeds only in width by 200, which gives 200*100/800 = 25. An
        /// image that fits returns 0. Division happens only when a dimension exceeds its limit, so
        /// a zero dimension never reaches it.
        /// </summary>
        private int GetResizingPercentage(int imageWidth,int imageHeight,int widthResizeTo,int heightResizeTo)
        {
            int exceededWidth=0;
            int exceededHeight=0;
            int percentageWidth=0;
            int percentageHeight=0;
            if(imageWidth>widthResizeTo)
                exceededWidth = imageWidth - widthResizeTo;
            if(imageHeight>heightResizeTo)
                exceededHeight = imageHeight - heightResizeTo;
            if(exceededWidth>0)
               percentageWidth = (exceededWidth*100)/imageWidth;
            if(exceededHeight>0)
               percentageHeight = (exceededHeight*100)/imageHeight;
            if(percentageWidth<percentageHeight)
                return percentageHeight;

            else
                 return percentageWidth;
        }


        /// <summary>
        /// Removes the first attachment whose absolute URI string equals uri exactly, saves, and
        /// stops, so the loop never continues over the changed collection. Nothing happens when no
        /// URI matches.
        /// </summary>
        private void DeleteAttachmentUsingUri(string uri)
        {
            foreach (Attachment attachment in _workItem.Attachments)
            {
                if(attachment.Uri.AbsoluteUri.Equals(uri) )
                {
                    _workItem.Attachments.Remove(attachment);
                    _workItem.Save();
                    break;
                }
            }
        }

        /// <summary>
        /// Builds one img tag per path, wraps them all in a single html/body block, appends that
        /// block to the Description and saves. A failure on one path skips only that image, and a
        /// failure outside the loop is logged and swallowed.
        /// </summary>
        public override void InsertMultipleSnapshotsInDescriptionWithSave(List<string> paths)
        {
            try
            {
                string imagesString = "";
                int count = 0;
                foreach (string path in paths)
                {
                    try
                    {
                        // The running count decides the heading: only the tag built with count 0
                        // gets the "Snapshot(s):" heading.
                        imagesString = imagesString + GetImageTag(path, count);
                        LoggingHelper.Log(GetType(), "Main Loop Running First Time No Problem Count:" + count + ", imageTag:" + imagesString);
                    }
                    catch (IOException ex)
                    {
                        LoggingHelper.LogException(GetType(), ex);
                        LoggingHelper.Log(GetType(), "Main Loop First Exception");
                        string tempPath = "";
                        try
                        {
                            tempPath = GetNewTempPath(path);
                            FileInfo fi = new FileInfo(path);
                            fi.CopyTo(tempPath);
                            imagesString = imagesString + GetImageTag(tempPath, count);
                            LoggingHelper.Log(GetType(), "After changing path, everything fine imageTag=" + imagesString);
                        }
                        catch (Exception exx)
                        {
                            LoggingHelper.Log(GetType(), "After changing path exception coming again, no use in changing path");
                            LoggingHelper.LogException(GetType(), exx);
                        }
                    }
                    catch (Exception exception)
                    {
                        LoggingHelper.LogException(GetType(), exception);
                    }
                    finally
                    {
                        // The count advances even when a path fails, so if the first path fails no
                        // later image gets the heading.
                        count = count + 1;
                    }
                }
                // When every path failed or the list is empty, an empty html/body block is still
                // appended and the item is still saved.
                string snapshotString = "<html><body>{0}</body></html>";
                snapshotString = snapshotString.Replace("{0}", imagesString);
                //Getting description value and appending it with the html image tag
                Description = Description + snapshotString;

                //Save work item
                Save();

                LoggingHelper.Log(GetType(), "Insert snapshots with WorkItem: " + Id + " in Description");
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        private static string GetNewTempPath(string attachmentPath)
        {
            // Copy the snapshot into a new folder under the temp directory, keeping its file name.
            var shapShootFileName = new FileInfo(attachmentPath).Name;
            // GetTempFileName creates a uniquely named empty file in the temp directory. Its name
            // without the extension is reused as a new sibling folder, so each call gets its own
            // folder and the original file name never collides. The empty temp file itself stays
            // in place.
            string tempFilePath = System.IO.Path.GetTempFileName();
            var tempFileName = System.IO.Path.GetFileNameWithoutExtension(tempFilePath);
            var rootTempPath = System.IO.Path.GetDirectoryName(tempFilePath);
            string path = System.IO.Path.Combine(rootTempPath, tempFileName);
            Directory.CreateDirectory(path);
            // Example: a temp file "…\Temp\tmpA1.tmp" and a source "shot.png" give
            // "…\Temp\tmpA1\shot.png".
            return System.IO.Path.Combine(path, shapShootFileName);
        }

        /// <summary>
        /// Copies the file into a unique temp folder and points the tag's src at that copy's file
        /// URI, not at the original path. The size is computed from the original with the same
        /// 600x400 fit as InsertSnapshotInDescriptionWithSave. IOExceptions from the copy or the
        /// read reach the caller's retry branch.
        /// </summary>
        private string GetImageTag(string attachmentPath,int count)
        {
            string imageHtmlText = "";
            int percentage = 0;
            int imageWidth = 0;
            int imageHeight = 0;
            int widthSize = 600;
            int heightSize = 400;


            var tempPath = GetNewTempPath(attachmentPath);
            Uri uri = new Uri(tempPath);

            var fi = new FileInfo(attachmentPath);
            // The target folder was just created, so the copy without overwrite normally finds no
            // existing file.
            fi.CopyTo(tempPath);
 
            //Image resizing using system.drawing.bitmap
            using (var img = System.Drawing.Image.FromFile(attachmentPath))
            {
                imageWidth = img.Width;
                imageHeight = img.Height;
                percentage = GetResizingPercentage(imageWidth, imageHeight, widthSize, heightSize);
            }

            //Relative imaging is resizing it into valid size if image size is greater then valide size.
            if (percentage > 0)
            {
                int relativePercentage = 100 - percentage;
                imageWidth = (imageWidth / 100) * relativePercentage;
                imageHeight = (imageHeight / 100) * relativePercentage;
            }

            // The first image gets the bold "Snapshot(s):" heading; each later one is preceded by
            // two line breaks instead.
            if (count == 0)
                imageHtmlText = imageHtmlText + @"<p><strong>Snapshot(s):</strong></p></br><img width=""" + imageWidth + @""" height=""" + imageHeight + @""" src=""" + uri.AbsoluteUri + @"""/>";
            else
                imageHtmlText = imageHtmlText + @"<br /><br /><img width=""" + imageWidth + @""" height=""" + imageHeight + @""" src=""" + uri.AbsoluteUri + @"""/>";

            return imageHtmlText;
        }

        /// <summary>
        /// Wraps a single image, with a bold "Snapshot:" heading, in its own html/body block. The
        /// width and height go into the tag unchanged.
        /// </summary>
        private string GetEmbeddedUriImageHtmlTag(string absUri,int widthSize,int heightSize)
        {
            string imageHtmlText = @"<html><body>" +
                            @"<p><strong>Snapshot:</strong></p></br>" +
                            @"<img width=""" + widthSize + @""" height=""" + heightSize + @""" src=""" + absUri + @"""/>" +
                  @"</body></html>";

            return imageHtmlText;

        }

        /// <summary>
        /// Re-encodes the image in the given format into memory and returns those bytes as base64.
        /// GetAllDicussionsInfo uses it to inline images as data URIs.
        /// </summary>
        private string ImageToBase64(Image image, System.Drawing.Imaging.ImageFormat format)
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

        /// <summary>
        /// Returns the raw file bytes as base64 without decoding or re-encoding the image.
        /// </summary>
        private string FileToBase64(string path)
        {
            return Convert.ToBase64String(File.ReadAllBytes(path));
        }


        /// <summary>
        /// Returns true only when the Description field's type is Html. Any exception while reading
        /// the field is logged and treated as not rich text.
        /// </summary>
        public override bool IsDescriptionRichText()
        {
            try
            {
                //Inserted 52 for getting specific work item - Description field
                return (this._workItem.Fields[CoreField.Description].FieldDefinition.FieldType == FieldType.Html);
            }
            catch
            {
                LoggingHelper.LogError(typeof(WorkItemWrapper2010), "Issue in description field");
                return false;
            }
        }


        /// <summary>
        /// The cache of field wrappers. Only CreateField adds to it, and it is never cleared.
        /// </summary>
        private List<FieldWrapper> FieldList
        {
            get { return _fields ?? (_fields = new List<FieldWrapper>()); }
        }

        /// <summary>
        /// Adds a wrapper for every field of the item that is not cached yet, optionally limited by
        /// fieldFilterList. Fields already cached by name are skipped, so calls with different
        /// filters add up in the cache.
        /// </summary>
        public override void LoadAllFields(List<string> fieldFilterList = null)
        {
            // The early return relies on the cache count: once every field has been cached, a
            // later call skips the scan. A filtered load leaves the cache smaller, so the next
            // call scans again.
            if (_workItem.Fields.Count == FieldList.Count)
            {
                return;
            }
            foreach (Field field in _workItem.Fields)
            {
                //Containing checks if Field is already there in the filterlist. If Field not exist then only goes for adding new field. 
                var availableField = FieldList.Find(f => f.Name == field.Name);
                if (availableField == null)
                {
                    if (fieldFilterList != null)
                    {
                        // A field is kept when the filter contains its name ignoring case, or
                        // contains the name after RemoveIllegalCharacters, either as-is or
                        // lowercased. Otherwise it is skipped.
                        string isFieldFilterAvailable = fieldFilterList.FirstOrDefault(ffl => ffl.ToLower() == field.Name.ToLower());
                        if (string.IsNullOrEmpty(isFieldFilterAvailable) && !(fieldFilterList.Contains(field.Name.RemoveIllegalCharacters()) || ( fieldFilterList.Contains(field.Name.ToLower().RemoveIllegalCharacters()))))
                        {
                            continue;
                        }
                    }
                    // CreateField may return null, in which case nothing is cached and a later
                    // load tries this field again.
                    CreateField(field.Name);
                }
            }
        }


        /// <summary>
        /// Adds an external link of the registered "Storyboard" type whose URI is the vstfs
        /// storyboard prefix plus the escaped path, and saves the item. A null type lookup adds
        /// nothing, and any exception is logged.
        /// </summary>
        public override void CreateWorkItemStoryboardLink(string path)
        {
            try
            {
                RegisteredLinkType hyperlinkType = this._workItem.Store.RegisteredLinkTypes["Storyboard"];
                if (hyperlinkType != null)
                {
                    ExternalLink hyperlink = new ExternalLink(hyperlinkType,
                        "vstfs:///Requirements/Storyboard/" + Uri.EscapeUriString(path));
                    this._workItem.Links.Add(hyperlink);
                    this._workItem.Save();
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }
        
        public override List<TestPoint> GetTestCaseOutcome()
        {
            try
            {
                // Delegates to the selected test project of the current connection, passing this
                // wrapper. Any failure is logged and returns null.
                return SelectedTeamProject.ConnectionInfo.SelectedTestProject.GetTestPoint(this);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            return null;
        }

        /// <summary>
        /// Looks the field up by name and reads its Value once. If either step throws, the item is
        /// synced and the lookup is retried without reading Value. On success the wrapper is cached
        /// and returned; null means the field could not be found. This method does no duplicate
        /// check of its own, because its callers check the cache first.
        /// </summary>
        private Field2010 CreateField(string fieldName)
        {
            Field field = null;
            try
            {
                field = _workItem.Fields[fieldName];
                //try to get string format value once
                var y = field.Value;
            }
            catch (Exception)
            {
                // Without force the sync is skipped when it already succeeded once, and in that
                // case the retry is just a second lookup.
                SyncToLatest(false);
                try
                {
                    field = _workItem.Fields[fieldName];
                }
                catch
                {

                }
            }
            if (field == null) return null;
            var fieldWrapper = new Field2010(field, this);
            // ReSharper disable once ObjectCreationAsStatement
            FieldList.Add(fieldWrapper);
            return fieldWrapper;
        }

        public override IEnumerable<FieldWrapper> Fields
        {
            get
            {
                // Returns a copy of the cache, so only fields loaded so far through LoadAllFields
                // or GetField are listed.
                return FieldList.ToArray();
            }
        }

        public override FieldWrapper GetField(string fieldName)
        {
            // Searches the cache by display name or reference name. On a miss, the same string
            // goes to CreateField, where the item's field collection indexer has to resolve it.
            return FieldList.Find(f => (f.Name == fieldName || f.ReferenceName == fieldName)) ?? CreateField(fieldName);
        }

        public override void SetTestCaseSteps(string xmlText)
        {
            // A null or empty XML string leaves the steps untouched. Otherwise the steps field is
            // set without saving, and nothing happens when the type has no such field.
            if (!string.IsNullOrEmpty(xmlText))
            {
                var field = GetStepsField();
                if (field != null)
                    field.Value = xmlText;
            }
        }

        private Field GetStepsField()
        {
            // The candidate names are the list LanguagePack returns for the test-case steps entry,
            // lowercased and deduplicated. The first field of the item whose lowercased name
            // appears in it is returned, or null when none does.
            var fieldCollection =
                LanguagePack.GetList(MyField.TestCaseSteps).Select(x => x.ToLower()).Distinct().ToList();
            var field1 = WorkItem.Fields.OfType<Field>().ToList().FirstOrDefault(f => (fieldCollection.Contains(f.Name.ToLower())));
            return field1;
        }

        public override string GetTestCaseStepsXML()
        {
            var field = GetStepsField();
            if (field != null)
            {
                // Returns the stored value's string form as is; GetTestCaseStepsXML returns an
                // empty string only when the type has no steps field.
                return field.Value.ToString();
            }
            return string.Empty;
        }

        public override bool LinkToUsingLinkTypeHyperlink(string path)
        {
            // Reading Links outside the try means a failure to load the links propagates to the
            // caller instead of returning false.
            _= this._workItem.Links;
            try
            {
                Link link = new Hyperlink(path);
                this._workItem.Links.Add(link);
                this._workItem.Save();
                // Returns true only after the hyperlink was added and the item saved; any
                // exception while adding or saving returns false.
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        public override void Save()
        {
            _workItem.Save();
        }

        public override void Reset()
        {
            // Discards the wrapped item's unsaved changes. The field and attachment caches of this
            // wrapper are not touched.
            _workItem.Reset();
        }
        public override List<string> GetAllComments()
        {
            List<string> comments = new List<string>();
            // Returns the History value of every revision in the order of the Revisions
            // collection. Revisions with an empty or null History are skipped, and a missing
            // History field logs a warning and skips that revision.
            foreach (Revision revision in WorkItem.Revisions)
            {
                Field historyField = revision.Fields[CoreField.History];
                if( historyField == null)
                {
                    LoggingHelper.LogWarning(typeof(WorkItemWrapper), string.Format("History field not found in Revision: ({0}) WorkItem with ID: ({1}).", revision.WorkItem.Rev, WorkItem.Id));
                    continue;
                }
                var isHaveRealizeChange = historyField.Value != null && !string.IsNullOrEmpty(historyField.Value.ToString());
                if (!isHaveRealizeChange) continue;

                string tag = revision.GetTagLine();
                if (!string.IsNullOrEmpty(tag))
                {
                    tag = tag.Replace("Edited by ", String.Empty);
                }
                comments.Add(historyField.Value.ToString());
            }
            return comments;
        }


        /// <summary>
        /// Reads the item's action history through the non-public GetActionsHistory method and
        /// turns each entry into a revision wrapper. An entry is matched to a Revision by its
        /// changed date; a match is built by CreateRevisionWrapper, and an entry without a match
        /// gets a wrapper built from its tag line. The list is returned newest first. Any exception
        /// is logged and returns null.
        /// </summary>
        public override List<WorkItemRevisionWrapper> GetAllRevisions()
        {
            try
            {
                if (_typeOfWorkitem == null)
                {
                    _typeOfWorkitem = typeof(WorkItem);
                    _GetActionHistoryMethodInfo = _typeOfWorkitem.GetMethod("GetActionsHistory", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                }
                // The method is invoked on this work item with no arguments, and the result is
                // treated as a non-generic sequence.
                _actionHistory = _GetActionHistoryMethodInfo.Invoke(WorkItem, null);
                var enumActionHistory = _actionHistory as System.Collections.IEnumerable;
                // An empty history is requested once more and replaces the first result; an
                // exception from this second call is ignored. A result that is not a sequence
                // throws at the Count call, and the outer catch then returns null.
                if (enumActionHistory.OfType<Object>().Count() == 0)
                    try
                    {
                        _actionHistory = _GetActionHistoryMethodInfo.Invoke(WorkItem, null);
                        enumActionHistory = _actionHistory as System.Collections.IEnumerable;
                    }
                    catch (Exception)
                    {

                    }

                string tagLine = string.Empty;
                DateTime changedDate = new DateTime();
                List<WorkItemRevisionWrapper> list = new List<WorkItemRevisionWrapper>();
                List<Revision> workItems = WorkItem.Revisions.Cast<Revision>().ToList();
                Revision prevRev = null;
                if (enumActionHistory != null)
                {
                    foreach (var aih in enumActionHistory)
                    {
                        if (_actionsArray == null)
                        {
                            // The field handles are taken from the first entry's runtime type and
                            // reused for every later entry and instance. Single throws when one of
                            // the three fields is missing, and the outer catch turns that into a
                            // null result.
                            _fieldInfos = aih.GetType().GetFields();
                            _actionsArray = _fieldInfos.ToList().Single(fi => fi.Name == "Actions");
                            _tagField = _fieldInfos.ToList().Single(fi => fi.Name == "Tag");
                            _cDateField = _fieldInfos.ToList().Single(fi => fi.Name == "ChangedDate");
                        }

                        // Maps each element of the entry's Actions sequence to the string form of
                        // its Action field. The Action handle is cached from the first element
                        // ever seen, and the ToList below runs this reflection once per entry.
                        var editActions = ((_actionsArray.GetValue(aih) as System.Collections.IEnumerable).Cast<Object>().Select(ai =>
                        {
                            if (_actionInfo == null)
                            {
                                _actionInfo = ai.GetType().GetField("Action");
                            }
                            return _actionInfo.GetValue(ai).ToString();
                        }));
                        var editActionInfos = editActions.ToList();

                        if (_tagField != null)
                        {
                            // Tag is cast to string and ChangedDate to DateTime; both reads sit
                            // behind the _tagField guard.
                            tagLine = (string)_tagField.GetValue(aih);
                        }

                        if (_tagField != null)
                        {
                            changedDate = (DateTime)_cDateField.GetValue(aih);
                        }

                        // Finds the revision whose ChangedDate, converted to UTC, equals the
                        // entry's date exactly. No match yields null, which sends this entry into
                        // the tag-line branch below.
                        Revision revision = workItems.Find(rev => ((DateTime)rev.Fields[CoreField.ChangedDate].Value).ToUniversalTime() == changedDate);
                        var modifiedField = CreateRevisionWrapper(revision, editActionInfos);
                        if (modifiedField == null)
                        {
                            modifiedField = new WorkItemRevisionWrapper();
                            // Looks up the localized "added by" text for the installed UI culture,
                            // and changedBy becomes the tag line after it. With an added-by text
                            // of "added by " and the tag line "Link added by X", IndexOf gives 5,
                            // plus 9 gives 14, and changedBy is "X". A null text keeps the whole
                            // tag line.
                            string addedWord = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.AddedByText);
                            int changeByIndex = 0;
                            if (addedWord != null)
                            {
                                changeByIndex = tagLine.IndexOf(addedWord, 0, StringComparison.CurrentCultureIgnoreCase) + addedWord.Length;
                            }
                            string changedBy = tagLine.Substring(changeByIndex, tagLine.Length - changeByIndex);
                            //adding link logic
                            bool addedLink = false; bool deletedLink = false;
                            // Both flags are overwritten for every action, so only the last action
                            // in the list sets them. When it starts with neither "Add" nor "Del",
                            // the tag stays empty.
                            foreach (var editActionInfo in editActionInfos)
                            {
                                addedLink = editActionInfo.StartsWith("Add", StringComparison.CurrentCultureIgnoreCase);
                                deletedLink = editActionInfo.StartsWith("Del", StringComparison.CurrentCultureIgnoreCase);
                            }

                            string tag = string.Empty;

                            if (addedLink)
                            {
                                tag = changedBy + String.Format(" {0}", "added link");
                            }

                            if (deletedLink)
                            {
                                tag = changedBy + String.Format(" {0}", "deleted link");
                            }

                            modifiedField.TagLine = tag;
                            // The entry date is treated as UTC, as in the match above, and shown
                            // in local time.
                            modifiedField.ModifiedDate = changedDate.ToLocalTime();
                            modifiedField.ChangedBy = changedBy;
                            modifiedField.Comments = string.Empty;
                            modifiedField.ModifiedFields = new List<RevisionFieldWrapper>();
                            // An unmatched entry borrows the Rev of the last matched revision seen
                            // so far and leaves RevId unset when none has matched yet.
                            if (prevRev != null)
                            {
                                modifiedField.RevId = (int)prevRev.Fields[CoreField.Rev].Value;
                            }

                        }

                        if (revision != null)
                        {
                            // prevRev follows the history order, not the sorted order of the final
                            // list.
                            prevRev = revision;
                        }

                        list.Add(modifiedField);
                    }
                }

                // Sorting by date, newest first, is applied after all entries are built, so the
                // wrappers keep the RevId values assigned in history order.
                list = list.OrderByDescending(wi => wi.ModifiedDate).ToList();
                return list;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            return null;
        }

        private WorkItemRevisionWrapper CreateRevisionWrapper(Revision revision, List<string> editActionInfos)
        {
            // A null revision returns null, which tells GetAllRevisions to build its own wrapper
            // from the tag line.
            if (revision == null)
            {
                return null;
            }

            WorkItemRevisionWrapper workItemRevisionWrapper = new WorkItemRevisionWrapper();

            //Modified Fields
            workItemRevisionWrapper.ModifiedFields = new List<RevisionFieldWrapper>();
            // Only the fields chosen by GetModifiedFields are listed, each wrapped for display.
            foreach (Field modifiedField in GetModifiedFields(revision))
            {
                var revisionFieldWrapper = new RevisionFieldWrapper2010(modifiedField);
                workItemRevisionWrapper.ModifiedFields.Add(revisionFieldWrapper);
            }

            //Comments
            Field historyField = revision.Fields[CoreField.History];

            Field revisionIdField = revision.Fields[CoreField.Rev];

            //Modifed Date
            Field modifiedDateField = revision.Fields[CoreField.ChangedDate];

            //Modified by
            Field modifiedByField = revision.Fields[CoreField.ChangedBy];

            //Tag Line
            string tagLine = GetFormattedTagLine(revision, editActionInfos);

            // The comments come from History, the author from ChangedBy, RevId from Rev and the
            // date from ChangedDate of this same revision; the tag line is built by
            // GetFormattedTagLine.
            workItemRevisionWrapper.TagLine = tagLine;
            workItemRevisionWrapper.Comments = historyField.Value.ToString();
            workItemRevisionWrapper.ChangedBy = modifiedByField.Value.ToString();
            workItemRevisionWrapper.RevId = (int)revisionIdField.Value;
            workItemRevisionWrapper.ModifiedDate = modifiedDateField.Value;
            return workItemRevisionWrapper;
        }

        /// <summary>
        /// Builds a summary of the form "&lt;ChangedBy&gt; Created the &lt;type&gt;, added Comment,
        /// added attachment, … made field changes ", joining parts with commas. Example: a revision
        /// by "U" that created a Bug with a comment gives "U Created the Bug, added Comment".
        /// Whether the item was created or edited is read from the revision's own tag line,
        /// compared ignoring case against the localized texts.
        /// </summary>
        private string GetFormattedTagLine(Revision revision, List<string> editActionInfos)
        {
            bool isSomeAlreadyGone = false;
            string tagLine = revision.GetTagLine();
            string createdMessage = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.CreatedByText);
            string editedMessage = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.EditedByText);
            bool isCreated = createdMessage != null && tagLine.StartsWith(createdMessage, StringComparison.CurrentCultureIgnoreCase);
            bool isEdited = editedMessage != null && tagLine.StartsWith(editedMessage, StringComparison.CurrentCultureIgnoreCase);
            bool addedLink = false; bool deletedLink = false;
            // As in GetAllRevisions, only the last action decides the added and deleted flags.
            foreach(var editActionInfo in editActionInfos)
            {
                addedLink = editActionInfo.StartsWith("Add", StringComparison.CurrentCultureIgnoreCase);
                deletedLink = editActionInfo.StartsWith("Del", StringComparison.CurrentCultureIgnoreCase);
            }

            // The original tag line has already been used for the created and edited tests, so it
            // is replaced here by the ChangedBy value that starts the summary.
            tagLine = revision.Fields[CoreField.ChangedBy].Value.ToString();
            if (isCreated)
            {
                tagLine = tagLine + " Created the " + WorkItem.Type.Name;

                isSomeAlreadyGone = true;
            }

            //comments added to history
            if (!string.IsNullOrEmpty(revision.Fields[CoreField.History].Value.ToString()))
            {
                if (isSomeAlreadyGone)
                {
                    tagLine = tagLine + ",";
                }
                tagLine = tagLine + String.Format(" {0}", "added Comment");
                isSomeAlreadyGone = true;
            }

            //Added/Deleted attachments logic
            Field attachmentCountField = revision.Fields[CoreField.AttachedFileCount];
            // An attachment part is added only when the file count's current and original values
            // are both non-null and differ in string form, and the last action started with "Add"
            // or "Del".
            if (attachmentCountField.Value != null && attachmentCountField.OriginalValue != null && attachmentCountField.OriginalValue.ToString() != attachmentCountField.Value.ToString())
            {
                if (addedLink)
                {
                    if (isSomeAlreadyGone)
                    {
                        tagLine = tagLine + ",";
                    }
                    tagLine = tagLine + " added attachment";
                    isSomeAlreadyGone = true;
                }
                if (deletedLink)
                {
                    if (isSomeAlreadyGone)
                    {
                        tagLine = tagLine + ",";
                    }
                    tagLine = tagLine + " deleted attachment";
                    isSomeAlreadyGone = true;
                }
            }

            //Added/Deleted Links logic
            Field links = revision.Fields[CoreField.RelatedLinkCount];
            // Links follow the same rule as attachments, using the related-link count; when both
            // counts changed, both parts use the same flag.
            if (links.Value != null && links.OriginalValue != null && links.OriginalValue.ToString() != links.Value.ToString())
            {
                if (addedLink)
                {
                    if (isSomeAlreadyGone)
                    {
                        tagLine = tagLine + ",";
                    }
                    tagLine = tagLine + " added link";
                    isSomeAlreadyGone = true;
                }
                if (deletedLink)
                {
                    if (isSomeAlreadyGone)
                    {
                        tagLine = tagLine + ",";
                    }
                    tagLine = tagLine + " deleted link";
                    isSomeAlreadyGone = true;
                }
            }

            if (isEdited)
            {
                if (isSomeAlreadyGone)
                {
                    tagLine = tagLine + ",";
                }


                // The edited phrase keeps a trailing space.
                tagLine = tagLine + " made field changes ";
            }
            isSomeAlreadyGone = false;
            return tagLine;
        }

        
        /// <summary>
        /// Collects the fields flagged as changed in this revision through the non-public
        /// Field.IsChangedInRevision property and removes bookkeeping fields. The result lists
        /// cloneable fields first, then Rev, then the rest, without duplicates.
        /// </summary>
        private List<Field> GetModifiedFields(Revision revision)
        {
            var modifiedFields = new List<Field>();
            var clonedFields = new List<Field>();
            foreach (Field field in revision.Fields)
            {
                // The property is looked up again for every field. If it cannot be found, no field
                // counts as changed and the method returns an empty list.
                var isChangedInRevision = typeof(Field).GetProperty("IsChangedInRevision", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                var revisionChanged = (isChangedInRevision != null) && ((bool)isChangedInRevision.GetValue(field, null));
                if (revisionChanged) 
                {
                    modifiedFields.Add(field);
                }
            }
            foreach (Field modifiedField in modifiedFields)
            {
                var fieldDefinition = modifiedField.FieldDefinition;
                var isCloneable = typeof(FieldDefinition).GetProperty("IsCloneable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // Fields whose definition reports the non-public IsCloneable flag are set aside
                // and later put back at the front of the result, so they escape the filters below.
                var isFieldCloneable = (isCloneable != null) && ((bool)isCloneable.GetValue(fieldDefinition, null));
                if (isFieldCloneable)
                {
                    clonedFields.Add(modifiedField);
                }
            }

            var nodeNameField = revision.Fields[CoreField.NodeName];
            // Whether NodeName changed is recorded before the cloneable fields are removed, so
            // NodeName can be added back later even if it was set aside.
            var isNodeNameChanged = modifiedFields.Contains(nodeNameField);

            foreach (var clonedField in clonedFields)
            {
                modifiedFields.Remove(clonedField);
            }

            // Rev is taken from the full changed list here, before integer fields are filtered
            // out, so it survives the filter that follows.
            var revFields =
                modifiedFields.FindAll(ri => ri.Name == revision.Fields[CoreField.Rev].Name);

            // Integer-typed fields are dropped, followed by ChangedBy, ChangedDate, AuthorizedAs,
            // AuthorizedDate (matched by reference name), History and RevisedDate.
            var fieldsWithoutIntegers =
                modifiedFields.FindAll(ri => ri.FieldDefinition.FieldType != FieldType.Integer);

            var afterRemoveListWithoutChangedBy = fieldsWithoutIntegers.FindAll(ri => ri.Name != revision.Fields[CoreField.ChangedBy].Name);

            var afterRemove =  afterRemoveListWithoutChangedBy.FindAll(ri => ri.Name != revision.Fields[CoreField.ChangedDate].Name);

            var afterRemoveList =  afterRemove.FindAll(ri => ri.Name != revision.Fields[CoreField.AuthorizedAs].Name);

            var afterRemoveListWithoutAuthorized = afterRemoveList.FindAll(ri => ri.ReferenceName.ToLower() != "system.authorizeddate");

            var afterRemoveListWithoutHistory = afterRemoveListWithoutAuthorized.FindAll(ri => ri.Name != revision.Fields[CoreField.History].Name);

            var afterRemoveListWithoutRevisedDate = afterRemoveListWithoutHistory.FindAll(ri => ri.Name != revision.Fields[CoreField.RevisedDate].Name);

            if(isNodeNameChanged)
                afterRemoveListWithoutRevisedDate.Add(nodeNameField);



            var tempFields = new List<Field>();
            tempFields.AddRange(clonedFields);
            tempFields.AddRange(revFields);
            tempFields.AddRange(afterRemoveListWithoutRevisedDate);

            // Distinct removes repeats, such as NodeName appearing both among the cloneable fields
            // and through the re-add above.
            return tempFields.Select(sf => sf).Distinct().ToList();

        }

        /// <summary>
        /// Turns each revision with a non-empty History into a DiscussionInfo2010. The English
        /// "Edited by " and "Created by " prefixes are stripped from its tag line. Image sources
        /// are inlined as base64 data URIs, and text without the XHTML doctype is wrapped in a full
        /// XHTML document. The date is the revision's ChangedDate.
        /// </summary>
        public override List<DiscussionInfo> GetAllDicussionsInfo(Func<Uri, string> getSecureLocationImage)
        {
            List<DiscussionInfo> discussionInfos = new List<DiscussionInfo>();
            foreach (Revision revision in WorkItem.Revisions)
            {
                Field historyField = revision.Fields[CoreField.History];
                if (historyField == null)
                {
                    LoggingHelper.LogWarning(typeof(WorkItemWrapper), string.Format("History field not found in Revision: ({0}) WorkItem with ID: ({1}).", revision.WorkItem.Rev, WorkItem.Id));
                    continue;
                }
                var isHaveRealizeChange = historyField.Value != null && !string.IsNullOrEmpty(historyField.Value.ToString());
                if (!isHaveRealizeChange) continue;

                string tag = revision.GetTagLine();
                if (!string.IsNullOrEmpty(tag))
                {
                    tag = tag.Replace("Edited by ", String.Empty);
                    tag = tag.Replace("Created by ", string.Empty);
                }
                string richtextDesc=historyField.Value.ToString();
                // The check covers the whole comment: if any inline base64 image is present, none
                // of its image sources are rewritten.
                if (!IsBase64Value(richtextDesc))
                {
                    const System.Text.RegularExpressions.RegexOptions options = System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline;
                    // The regex captures an img tag's src value up to the first quote, space or
                    // closing bracket. For <img src="X" alt=""> group 1 is X.
                    var regex = new System.Text.RegularExpressions.Regex("<img[^>]*?src\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>", options);
                    var match = regex.Matches(richtextDesc);
                    foreach (System.Text.RegularExpressions.Match m in match)
                    {
                        if (m.Success)
                        {
                            var imgLink = m.Groups[1].Value;
                            // Each src must be an absolute URI. A relative one throws here, and
                            // the exception leaves this method, since it has no catch.
                            Uri imgUri = new Uri(imgLink); 
                            // The callback turns the image URI into a location that
                            // DocumentUtility loads as an image; a null image leaves the data URI
                            // without bytes.
                            var image = DocumentUtility.GetImageFromFilePath(getSecureLocationImage.Invoke(imgUri));
                            var base64img = string.Empty;
                            var mimeType = string.Empty;
                            if (image != null)
                            {
                                var format = image.RawFormat;
                                //get the respective codec
                                var codec = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders().First(c => c.FormatID == format.Guid);
                                //get the mimetype
                                mimeType = codec.MimeType;
                                // Removing six characters strips the "image/" prefix of the MIME
                                // type before the result goes to GetImageFormat.
                                base64img = ImageToBase64(image, GetImageFormat(mimeType.Remove(0, 6)));
                            }

                            // Only the double-quoted form src="…" is replaced, so single-quoted or
                            // unquoted sources found by the regex stay as they are.
                            richtextDesc = richtextDesc.Replace("src=\"" + imgLink + "\"", "src=\"data:" + mimeType + ";base64," + base64img + "\"");

                        }
                    }
                } 
                
                if(!IsHaveHTML(richtextDesc))
                {
                    // IsHaveHTML looks for the same doctype that AppendHTML writes, so a comment
                    // is wrapped at most once.
                    richtextDesc= AppendHTML(richtextDesc);

                }
                // The date goes through its string form and DateTime.Parse, so both steps use the
                // current culture.
                DiscussionInfo discussionInfo = new DiscussionInfo2010(tag, richtextDesc, DateTime.Parse(revision.Fields[CoreField.ChangedDate].Value.ToString()));
                discussionInfos.Add(discussionInfo);
            }
            return discussionInfos;
        }

        private string AppendHTML(string richtextDesc)
        {
            return @"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd""><html xmlns=""http://www.w3.org/1999/xhtml""><head></head><body><p>" + richtextDesc + @"</p></body></html>";
        }
        private bool IsHaveHTML(string richtextDesc)
        {
            if (richtextDesc.Contains("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">"))
                return true;
            else
                return false;
        }

        private System.Drawing.Imaging.ImageFormat GetImageFormat(string imageExt)
        {
            // Matching is case-sensitive, and any other string falls back to Png.
            switch (imageExt)
            {
                case "Bmp":
                    return System.Drawing.Imaging.ImageFormat.Bmp;
                case "Gif":
                    return System.Drawing.Imaging.ImageFormat.Gif;
                case "Icon":
                    return System.Drawing.Imaging.ImageFormat.Icon;
                case "Jpeg":
                    return System.Drawing.Imaging.ImageFormat.Jpeg;
                case "Jpg":
                    return System.Drawing.Imaging.ImageFormat.Jpeg;
                case "Tiff":
                    return System.Drawing.Imaging.ImageFormat.Tiff;
                default:
                    //default to png
                    return System.Drawing.Imaging.ImageFormat.Png;

            }
        }

        private bool IsBase64Value(string richtextDesc)
        {
            // Both markers may occur anywhere in the text; they do not have to belong to the same
            // tag.
            if (richtextDesc.Contains("base64") && richtextDesc.Contains("src=\"data:image/"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Fetches the URI with the current user's default credentials and decodes the response
        /// body into an Image. Any failure is logged and returns null.
        /// </summary>
        public static Image GetUriStream(Uri uri)
        {

            try
            {
                WebRequest wrGETURL;
                wrGETURL = WebRequest.Create(uri.AbsoluteUri);

                wrGETURL.UseDefaultCredentials = true;

                Stream objStream = wrGETURL.GetResponse().GetResponseStream();
                if (objStream != null)
                    return GetUriImage(objStream);
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(typeof(DocumentUtility), e);
            }
            return null;
        }

        public static Image GetUriImage( System.IO.Stream stream)
        {
            // Decodes the image straight from the stream it is given.
            return Image.FromStream(stream);
        }

        public override void AddComment(string commentStr)
        {
            // History holds the comment for the next revision, so setting it and saving records
            // commentStr as a new comment. A missing field logs a warning and skips the save.
            Field historyField = WorkItem.Fields[CoreField.History];
            if (historyField == null)
            {
                LoggingHelper.LogWarning(typeof(WorkItemWrapper), string.Format("History field not found in WorkItem with ID: ({0}).", WorkItem.Id));
                return;
            }

            historyField.Value = commentStr;
            WorkItem.Save();
        }

        public override bool IsValid()
        {
            return _workItem.IsValid();
        }

        public override System.Collections.ArrayList Validate()
        {
            // Forwards to the wrapped item's own validation and returns its list unchanged.
            return _workItem.Validate();
        }



        public override void SyncToLatest(bool syncForcely = false)
        {
            // Forcing clears the flag so the sync runs again; otherwise a sync that already
            // succeeded makes this a no-op.
            if (syncForcely) _synced = false;
            if (_synced) return;
            try
            {
                // The item is opened if needed before syncing. If opening or syncing throws, a
                // bare sync is tried once more, and a second failure is swallowed with _synced
                // still false.
                if (!_workItem.IsOpen)
                {
                    _workItem.Open();
                }
                _workItem.SyncToLatest();
                _synced = true;
            }
            catch (Exception )
            {
                try
                {
                    _workItem.SyncToLatest();
                    _synced = true;
                }
                catch (Exception)
                {
                }
            }
        }

        public override bool IsAlreadyHaveParent(WorkItemWrapper linkWorkItem)
        {
            // Checks the given work item, not this one, for any link whose end name equals the
            // project's Parent link type name. Only LinkWrapper2010 links are considered.
            return linkWorkItem.LinksCollection.OfType<LinkWrapper2010>().Any(link => (link.LinkTypeEndName == SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Parent)));
        }

        public override bool IsAlreadyLinked(List<LinkWrapper> wiLinkCollection, int linkWorkItemId, string linkTypeName)
        {
            var wiLinks = wiLinkCollection;
            foreach (LinkWrapper2010 link in from link in wiLinks
                                             where link is LinkWrapper2010
                                             select link as LinkWrapper2010)
            {
                // Returns true on the first link to that id whose end name equals linkTypeName
                // exactly; links to other ids or with other end names are passed over.
                if (link.RelatedWorkItemId == linkWorkItemId)
                {
                    if (link.LinkTypeEndName==linkTypeName)
                        return true;
                    else
                        continue;
                }
            }
            return false;
        }

        public override bool IsWorkItemIsChildOfLinkWorkItem(WorkItemWrapper workItem,WorkItemWrapper linkingWorkItem)
        {
            List<LinkWrapper> wiLinkCollection = linkingWorkItem.LinksCollection;
            foreach (LinkWrapper2010 link in from link in wiLinkCollection
                                             where link is LinkWrapper2010
                                             select link as LinkWrapper2010)
            {
                // Returns true when linkingWorkItem holds a link to workItem's Id whose end name
                // equals the project's Parent link type name.
                if (link.RelatedWorkItemId == workItem.Id)
                {
                    if (link.LinkTypeEndName == SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Parent))
                        return true;
                    else
                        continue;
                }
            }
            return false;
        }


        public override void CreateWorkItemRelatedLink(WorkItemWrapper workItem, WorkItemWrapper linkWorkItem)
        {
            var wi = workItem as WorkItemWrapper2010;

            RelatedLink wiLink = new RelatedLink(linkWorkItem.Id);
            // The link is added only when the item does not already contain an equal link and has
            // no link to that id under the project's Related name. Then workItem is saved through
            // its own wrapper.
            if (!wi.WorkItem.Links.Contains(wiLink) && !IsAlreadyLinked(workItem.LinksCollection, linkWorkItem.Id, SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Related)))
            {
                wi.WorkItem.Links.Add(wiLink);
                workItem.Save();
            }
        }
        //Adding Links using TypeName
        public override void CreateLink(WorkItemWrapper selectWi, WorkItemWrapper currentWi, string linkType)
        {
            var wi = selectWi as WorkItemWrapper2010;
            WorkItemLinkTypeEnd linkTypeEnd;
            // The end named by linkType is used for the new link and for the duplicate check.
            wi.WorkItem.Store.WorkItemLinkTypes.LinkTypeEnds.TryGetByName(linkType, out linkTypeEnd);
            Microsoft.TeamFoundation.WorkItemTracking.Client.Link wiLink = new RelatedLink(linkTypeEnd, currentWi.Id);
            // Both checks use the named end, and only selectWi is saved.
            if (!wi.WorkItem.Links.Contains(wiLink) && !IsAlreadyLinked(selectWi.LinksCollection, currentWi.Id, linkType))
            {
                wi.WorkItem.Links.Add(wiLink);
                selectWi.Save();
            }
        }

        public override void CreateWorkItemRelatedLink(WorkItemWrapper workItem, int linkId)
        {
            var wi = workItem as WorkItemWrapper2010;
            Microsoft.TeamFoundation.WorkItemTracking.Client.Link wiLink = new RelatedLink(linkId);
            // Returns without changes when an equal link exists, when the item already links to
            // linkId under the Created or Related name, or when linkId is the item's own Id. A
            // save failure is logged.
            if (wi.WorkItem.Links.Contains(wiLink))
            {
                return;
            }

            bool isCreated = IsAlreadyLinked(wi.LinksCollection, linkId, SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Created));
            bool isRelated = IsAlreadyLinked(wi.LinksCollection, linkId, SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Related));
            if (isCreated || isRelated || wi.Id == linkId)
            {
                return;
            }

            try
            {
                wi.WorkItem.Links.Add(wiLink);
                wi.Save();
            }
            catch (Exception ex)
            {

                EVLENO.Utility.LoggingHelper.LogException(typeof(TeamProject), ex);
            }
            
        }

        public override void CreateWorkItemTestsLink(WorkItemWrapper workItem, int linkId)
        {
            var wi = workItem as WorkItemWrapper2010;
            WorkItemLinkTypeEnd linkTypeEnd;
            wi.WorkItem.Store.WorkItemLinkTypes.LinkTypeEnds.TryGetByName(SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Tested), out linkTypeEnd);
            Microsoft.TeamFoundation.WorkItemTracking.Client.Link wiLink = new RelatedLink(linkTypeEnd, linkId);
            // Only the Tested-name check guards this link; there is no self-link test. A save
            // failure is logged.
            if (!IsAlreadyLinked(wi.LinksCollection, linkId, SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Tested)))
            {
                try
                {
                    wi.WorkItem.Links.Add(wiLink);
                    wi.Save();
                }
                catch (Exception ex)
                {
                    EVLENO.Utility.LoggingHelper.LogException(typeof(TeamProject), ex);
                }

            }
        }

        public override void CreateWorkItemChildLink(WorkItemWrapper workItem, WorkItemWrapper linkWorkItem)
        {
            var wi = workItem as WorkItemWrapper2010;

            // Wrappers of other types are ignored.
            if (wi != null)
            {
                var linkTypeEnd = default(WorkItemLinkTypeEnd);
                wi.WorkItem.Store.WorkItemLinkTypes.LinkTypeEnds.TryGetByName(SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Parent), out linkTypeEnd);

                // The link is added from workItem to linkWorkItem with the project's Parent end.
                // Four checks stop it first: an equal link on workItem, an existing Parent-named
                // link to that id, any Parent-named link on linkWorkItem, or a Parent-named link
                // from linkWorkItem back to workItem.
                Microsoft.TeamFoundation.WorkItemTracking.Client.Link wiLink = new RelatedLink(linkTypeEnd, linkWorkItem.Id);
                if (wi.WorkItem.Links.Contains(wiLink))
                {
                    return;
                }
                if (IsAlreadyLinked(wi.LinksCollection, linkWorkItem.Id, SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Parent)))
                {
                    return;
                }

                if (IsAlreadyHaveParent(linkWorkItem))
                {
                    return;
                }

                if (IsWorkItemIsChildOfLinkWorkItem(workItem,linkWorkItem))
                {
                    return;
                }

                try
                {
                    wi.WorkItem.Links.Add(wiLink);
                    wi.WorkItem.Save();
                }
                catch (Exception ex)
                {
                    EVLENO.Utility.LoggingHelper.LogException(typeof(TeamProject), ex);
                }

            }
        }

        public override void CreateWorkItemLink(WorkItemWrapper currentWi, WorkItemWrapper selectedWi, string linkType)
        {
            // The link type name is lowercased for the topology lookup and the tree checks below.
            // The link created in the last branch keeps the caller's casing.
            string linkTypeName = linkType.ToLower();
            bool addingLinkToCurrentWi = currentWi.IsAlreadyLinked(currentWi.LinksCollection, selectedWi.Id, linkTypeName) || currentWi.IsAlreadyLinked(currentWi.LinksCollection, selectedWi.Id, SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Parent)); // Check for already added link
            // Finds the store link type whose forward or reverse end name matches, ignoring case.
            WorkItemLinkType caLinkTopologyType = CheckWiLinkType(currentWi, linkTypeName);
            if (addingLinkToCurrentWi)
            {
                MessageBox.Show("Cyclic links are not allowed.");
            }
            // For a tree type named by its forward end, a Parent-end link is added on selectedWi
            // to currentWi, but only while currentWi has no Parent-named link.
            if (caLinkTopologyType.LinkTopology == WorkItemLinkType.Topology.Tree && linkTypeName == caLinkTopologyType.ForwardEnd.Name.ToLower())
            {
                if (!currentWi.IsAlreadyHaveParent(currentWi))
                {
                    currentWi.CreateWorkItemChildLink(selectedWi, currentWi);
                }
            }
            else if (caLinkTopologyType.LinkTopology == WorkItemLinkType.Topology.Tree && linkTypeName == caLinkTopologyType.ReverseEnd.Name.ToLower())
            {
                // For a tree type named by its reverse end, selectedWi gets a Parent-end link to
                // currentWi's Id, but only while selectedWi has no Parent-named link.
                if (!selectedWi.IsAlreadyHaveParent(selectedWi))
                {
                    currentWi.CreateWorkItemParentLink(selectedWi, currentWi.Id);
                }
            }
            else
            {
                // Every other link type goes through CreateLink on selectedWi, unless currentWi
                // already links to selectedWi under that name.
                if (!currentWi.IsAlreadyLinked(currentWi.LinksCollection, selectedWi.Id, linkTypeName))
                {
                    currentWi.CreateLink(selectedWi, currentWi, linkType);
                }
            }
        }

        /// <summary>
        /// Returns the first link type in the store whose forward or reverse end name, lowercased,
        /// equals linkTypeName. Returns null when nothing matches or the wrapper is of another
        /// type.
        /// </summary>
        private WorkItemLinkType CheckWiLinkType(WorkItemWrapper currentWi,string linkTypeName)
        {
            var wi = currentWi as WorkItemWrapper2010;
            WorkItemLinkType linkTopologyCA = null;
            if (wi != null)
            {
                foreach (WorkItemLinkType catoe in wi.WorkItem.Store.WorkItemLinkTypes)
                {
                    if (linkTypeName == catoe.ForwardEnd.Name.ToLower() || linkTypeName == catoe.ReverseEnd.Name.ToLower())
                    {
                        linkTopologyCA = catoe;
                        break;
                    }
                }
            }
            return linkTopologyCA;
        }

        public override bool CreateWorkItemParentLink(WorkItemWrapper childWI, int parentWIId)
        {

            var wi = childWI as WorkItemWrapper2010;
            // Returns true only after adding and saving a Parent-end link from the child to
            // parentWIId. It returns false for a wrapper of another type, a self link, or an equal
            // existing link. It also returns false when the child already links to that id under
            // the Created or Parent name, or already has any Parent-named link. A save exception
            // reaches the caller.
            if ((wi != null) && childWI.Id != parentWIId)
            {
                WorkItemLinkTypeEnd linkTypeEnd;
                wi.WorkItem.Store.WorkItemLinkTypes.LinkTypeEnds.TryGetByName(SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Parent), out linkTypeEnd);

                Microsoft.TeamFoundation.WorkItemTracking.Client.Link wiLink = new RelatedLink(linkTypeEnd, parentWIId);


                if (wi.WorkItem.Links.Contains(wiLink))
                {
                    return false;
                }
                bool isCreated = IsAlreadyLinked(wi.LinksCollection, parentWIId, SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Created));
                bool isRelated = IsAlreadyLinked(wi.LinksCollection, parentWIId, SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Parent));
                bool isParent = IsAlreadyHaveParent((WorkItemWrapper) wi);
                if (!(isCreated || isRelated || isParent))
                {
                    wi.WorkItem.Links.Add(wiLink);
                    wi.WorkItem.Save();
                    return true;
                }
            }
            return false;
        }
        public override bool SetWorkItemProperty(string propertyName, string value)
        {
            try
            {
                // The value is set only when it appears in the field's allowed values, and the
                // item is not saved. A field without an allowed-values list therefore rejects
                // every value, and any exception is logged and returns false.
                if (_workItem.Fields[propertyName] != null)
                {
                    Field field = _workItem.Fields[propertyName];
                    if (IsAllowedValueInWIField(field.AllowedValues, value))
                    {
                        field.Value = value;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TeamProject), ex);
                return false;
            }
        }

        private bool IsAllowedValueInWIField(AllowedValuesCollection allowedValuesCollection, string value)
        {
            // The match is exact and case-sensitive. Empty allowed entries are skipped, so an
            // empty value never matches.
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

        public override void DeleteAllLinksWith(int linkId)
        {
            try
            {
                // Removes every related link to linkId and saves after each removal. The links
                // are copied into a list first, so removing them does not change the collection
                // being enumerated.
                foreach (WorkItemLink wiLink in WorkItem.WorkItemLinks.Cast<WorkItemLink>().ToList())
                {
                    // Only links whose BaseType is RelatedLink are considered. Matching is on
                    // TargetId alone, so links of every type to linkId are removed. If an
                    // exception occurs, the removals already saved stay saved and the remaining
                    // ones are skipped.
                    if (wiLink.BaseType == BaseLinkType.RelatedLink)
                    {
                        if (wiLink.TargetId == linkId)
                        {
                            WorkItem.WorkItemLinks.Remove(wiLink);
                            Save();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(WorkItemWrapper2010), ex);
            }
        }

        public override void DeleteSpecificTypeLinkWith(int linkId,string linkType)
        {
            try
            {
                foreach (WorkItemLink wiLink in WorkItem.WorkItemLinks)
                {
                    if (wiLink.BaseType == BaseLinkType.RelatedLink)
                    {
                        // Only the first link matching both the target and the end name is removed
                        // and saved; leaving the loop right after the removal keeps it from
                        // continuing over the changed collection.
                        if ((wiLink.TargetId == linkId )&& (wiLink.LinkTypeEnd.Name == linkType))
                        {
                            WorkItem.WorkItemLinks.Remove(wiLink);
                            Save();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(WorkItemWrapper2010), ex);
            }
        }

        public override bool DeleteParentLink()
        {
            try
            {
                foreach (WorkItemLink wiLink in WorkItem.WorkItemLinks)
                {
                    if (wiLink.BaseType == BaseLinkType.RelatedLink)
                    {
                        // Removes and saves only the first Parent-named link and returns true.
                        // Returns false when there is none or when removing or saving fails.
                        if (wiLink.LinkTypeEnd.Name == SelectedTeamProject.GetWorkItemLinkTypeName(LinkType.Parent))
                        {
                            WorkItem.WorkItemLinks.Remove(wiLink);
                            Save();
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(WorkItemWrapper2010), ex);
                return false;
            }
            return false;
        }


        public override WorkItemLinkWrapperCollection GetWorkItemLinkWrapperCollection(LinkDirection linkDirection, bool isUnique)
        {
            WorkItemLinkWrapperCollection2010 wiLinkCollection = new WorkItemLinkWrapperCollection2010();
            // Forward keeps forward ends, Reverse keeps reverse ends and None keeps all ends. In
            // each case a link is added only when no entry with the same target id and end name is
            // already collected.
            foreach (WorkItemLink wiLink in _workItem.WorkItemLinks)
            {
                if (linkDirection == LinkDirection.Forward && wiLink.LinkTypeEnd.IsForwardLink)
                {
                    if (wiLinkCollection.Find(x => x.TargetWorkItemId == wiLink.TargetId && x.LinkTypeEndName == wiLink.LinkTypeEnd.Name) == null)
                    {
                        WorkItemLinkWrapper2010 wiLinkWrapper = new WorkItemLinkWrapper2010(wiLink);
                        wiLinkCollection.Add(wiLinkWrapper);
                    }
                }
                if (linkDirection == LinkDirection.Reverse && !(wiLink.LinkTypeEnd.IsForwardLink))
                {
                    if (wiLinkCollection.Find(x => x.TargetWorkItemId == wiLink.TargetId && x.LinkTypeEndName == wiLink.LinkTypeEnd.Name) == null)
                    {
                        WorkItemLinkWrapper2010 wiLinkWrapper = new WorkItemLinkWrapper2010(wiLink);
                        wiLinkCollection.Add(wiLinkWrapper);
                    }
                }
                if (linkDirection == LinkDirection.None)
                {
                    if (wiLinkCollection.Find(x => x.TargetWorkItemId == wiLink.TargetId && x.LinkTypeEndName == wiLink.LinkTypeEnd.Name) == null)
                    {
                        WorkItemLinkWrapper2010 wiLinkWrapper = new WorkItemLinkWrapper2010(wiLink);
                        wiLinkCollection.Add(wiLinkWrapper);
                    }
                }
            }
            return wiLinkCollection;
        }

        public override void RemoveAttachment(string name)
        {
            foreach (Attachment attachment in WorkItem.Attachments)
            {
                // Removes only the first attachment with exactly this name from the item, and the
                // cached wrapper with the same name if one exists. Nothing is saved, and the loop
                // stops right after the removal.
                if (attachment.Name.Equals(name))
                {
                    WorkItem.Attachments.Remove(attachment);
                    var attachmentRef = AttachmentList.FirstOrDefault(att => att.Name == name);
                    if (attachmentRef == null)
                    {
                        break;
                    }
                    AttachmentList.Remove(attachmentRef);
                    break;
                }
            }
        }

        public override void RemoveAllAttachments()
        {
            AttachmentCollection attachments = WorkItem.Attachments;
            // The attachments are copied into a list first, so removing them does not change the
            // collection being enumerated. The cache is then cleared, and nothing is saved.
            List<Attachment> list = new List<Attachment>();
            foreach (Attachment attachment in attachments)
            {
                list.Add(attachment);
            }
            list.ForEach(att => attachments.Remove(att));
            AttachmentList.Clear();
        }

        public override void RefreshAttachments()
        {
            // Dropping the cache makes the next access start from an empty list, which the
            // Attachments getter rebuilds from the item with new wrapper objects.
            AttachmentList = null;
        }
    }
}
