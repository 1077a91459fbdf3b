/*
 * Binds a Word picture content control to an image stored as a Base64 string. While the repository
 * is recording, SetValue only stores the string and marks it pending through TempValue. A later
 * SetValue outside recording decodes that argument with GetImageFromString and passes it to
 * SetImage, with the control unlocked around the change. SetImage draws the picture through a VSTO
 * picture wrapper and sizes it. ResetValue deletes the first inline shape, and text editing is
 * refused. The constructors that take an existing Word control throw for any type other than
 * picture.
 */
using System.Drawing;
using System.IO;
using EVLENO.Utility;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Domain.ContentControl.Utils;
using System;
using XmlContentControl = EVLENO.Domain.ContentControl.Xml.ContentControl;

namespace EVLENO.Domain.ContentControl.Word
{
    /// <summary>
    ///     Represents PictureContentControl.
    /// </summary>
    public class PictureContentControl : BaseContentControl
    {
        public PictureContentControl(Range range) : base(range, WdContentControlType.wdContentControlPicture)
        {
        }

        public PictureContentControl(Microsoft.Office.Interop.Word.ContentControl control, DataContextTag dataContextTag)
            : base(control, dataContextTag)
        {
            if (control.Type != WdContentControlType.wdContentControlPicture)
                throw new Exception("Invalid control type");
        }

        public PictureContentControl(DataContextTag datacontexttag)
            : base(datacontexttag, WdContentControlType.wdContentControlPicture)
        {
        }

        public PictureContentControl(Microsoft.Office.Interop.Word.ContentControl contentControl,
            XmlContentControl xmlContentControl, ContentControlRepository contentControlRepository)
            : base(contentControl, xmlContentControl, contentControlRepository)
        {
            if (contentControl.Type != WdContentControlType.wdContentControlPicture)
                throw new Exception("Invalid control type");
        }

        public override void SetValue(string value)
        {
            // In recording mode the document is not touched; the string waits in Value for a call
            // made outside recording.
            if (Repository.RecordingControls)
            {
                Value = value;
                TempValue = true;
                return;
            }

            // Outside recording the call does nothing unless a recorded value is pending, so a
            // control that was never recorded keeps its picture.
            if (!TempValue) return;
            // The lock state from before unlocking is handed back to LockControl once the image
            // has been set.
            var wasLocked = UnLockControl();


            // An empty value leaves the current picture in place, yet the pending flag is still
            // cleared below.
            if (!string.IsNullOrEmpty(value))
            {
                var imageFromString = GetImageFromString(value);
                SetImage(Control,imageFromString);
            }

            LockControl(wasLocked);
            TempValue = false;
        }

        public override string GetValue()
        {
            return Control.ShowingPlaceholderText ? string.Empty : base.GetValue();
        }

        public override bool EditValue(string text)
        {
            // don't support editing image content using text
            return false;
        }

        public override void ResetValue(bool considerCurrentValue = false)
        {
            // When default values are kept and the caller asks to respect the current value, the
            // picture stays as it is.
            if (Repository.KeepDefaultValues && considerCurrentValue)
                return;

            try
            {
                // Only the first inline shape is deleted; any failure, such as a control that no
                // longer exists, is swallowed.
                if ((Control != null) && (Control.Range.InlineShapes.Count > 0))
                    Control.Range.InlineShapes[1].Delete();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns null for a null or empty string and for Base64 that decodes to zero bytes;
        /// malformed Base64 makes Convert.FromBase64String throw, and bytes that are not an image
        /// make Image.FromStream throw.
        /// </summary>
        public static Image GetImageFromString(string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
            {
                return null;
            }
            var binaryData = Convert.FromBase64String(base64String);
            Image image;
            if (binaryData.Length > 0)
            {
                using (var ms = new MemoryStream(binaryData))
                {
                    // The image is copied into a Bitmap before the stream is disposed.
                    using (var loaded = Image.FromStream(ms))
                    {
                        image = new Bitmap(loaded);
                    }
                }
            }
            else
            {
                return null;
            }
            return image;
        }

        public override string ClassName => "PictureContentControl";

        public override string ToString()
        {
            return "Picture";
        }

        public void SetImage(Microsoft.Office.Interop.Word.ContentControl contentControl, Image setImage)
        {
            // The data-context control is the only route to the active VSTO document, so without
            // it nothing is drawn.
            if (Datacontextcontrol == null) return;
            try
            {
                var document = Datacontextcontrol.WordSmartApplication.ActiveVstoDocument;
                if (document == null || document.Controls == null)
                    return;

                // Reuses the VSTO wrapper registered under the Word control's ID, or registers a
                // new picture wrapper under that same ID so that later calls find it.
                var vstoControl = document.Controls.Contains(contentControl.ID)
                    ? document.Controls[contentControl.ID]
                    : document.Controls.AddPictureContentControl(contentControl, contentControl.ID);

                if (vstoControl == null) return;
                var vstoPictureControl = vstoControl as Microsoft.Office.Tools.Word.PictureContentControl;

                if (vstoPictureControl == null) return;
                try
                {
                    if (setImage != null)
                    {
                        // The control receives its own Bitmap copy rather than the caller's Image
                        // object.
                        var destinationImage = new Bitmap(setImage);
                        vstoPictureControl.Image = destinationImage;
                        if (vstoPictureControl.Range.InlineShapes.Count > 0)
                        {
                            // The first inline shape gets its height and its width computed
                            // separately by ContentControlImageDimension, each from the bitmap's
                            // pixel width and height.
                            vstoPictureControl.Range.InlineShapes[1].Height = ContentControlImageDimension.GetTargetHeight(destinationImage.Width,destinationImage.Height);
                            vstoPictureControl.Range.InlineShapes[1].Width = ContentControlImageDimension.GetTargetWidth(destinationImage.Width, destinationImage.Height);
                        }
                    }
                }
                catch (Exception)
                {
                    //Ignored
                }
            }
            catch
            {
                //Ignored
            }
        }
    }
}
