/*
 * Shows a work item's storyboard slide attachments in an embedded browser, and lets the user add
 * slides from a PowerPoint file on a network path, remove them, or open the source presentation.
 * When the user picks a file, OnLoadFile is raised for the host, which can call LoadAndRefresh.
 * That call runs GetSlidesFromPpt to export every slide to a temporary JPEG, lets the user choose
 * slides, and attaches them with the encoded file path as the attachment comment. Refresh then
 * rebuilds the HTML from attachments whose names match the export naming pattern, decoding each
 * comment back to a path. Clicking an image runs page script that fills hidden inputs, and the
 * Remove and Open File buttons parse those inputs' outer HTML. StoryboardWorkItem is shared state,
 * and OnWorkitemRequired asks the host to supply it when it is missing.
 */
using Microsoft.Office;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using SmartOffice.TFSLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using SmartOffice.TFSComponent.Form;
using EVLENO.Utility;
using Telerik.WinControls.UI;
using SmartOffice.TFSComponent;

namespace SmartOffice.TFSComponent.UC
{
    public partial class StoryBoardBrowserUC : UserControl
    {
        /// <summary>
        /// Column names for the tables built by GetDataTableTemplate. SlideId also doubles as the
        /// id of the hidden page input that RemoveAttachmentWork looks up.
        /// </summary>
        public const string FileName = "FileName";
        public const string SlideName = "SlideName";
        public const string Image = "Image";
        public const string SlideId = "SlideId";
        public const string SlidePath = "SlidePath";

        /// <summary>
        /// Win32 shell check used to gate every load; selections such as \\server\share\deck.pptx
        /// pass, and rejected paths are silently ignored.
        /// </summary>
        [DllImport("shlwapi.dll")]
        public static extern bool PathIsNetworkPath(string pszPath);
        private String _filepath = "";
        public StoryBoardBrowserUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Renders the attachments right away but leaves StoryboardWorkItem unset, so Remove and
        /// Open File still raise OnWorkitemRequired until it is assigned.
        /// </summary>
        public StoryBoardBrowserUC(WorkItemWrapper wi)
        {
            InitializeComponent();
            Refresh(wi);
        }

        /// <summary>
        /// The setter keeps FilePathEncoded in step, so the comment written on new attachments
        /// always reflects the last path assigned here.
        /// </summary>
        public string FilePath
        {
            get
            {
                return _filepath;
            }
            set
            {
                _filepath = value;
                FilePathEncoded = EncodeForComment(value);
            }
        }
        /// <summary>
        /// Wrapped path, such as "pa@\\srv\deck.pptx@th", passed to AttachSnapshotWithSave as each
        /// slide attachment's comment.
        /// </summary>
        public string FilePathEncoded { get; set; }
        /// <summary>
        /// Target of attach, remove and open actions; set by LoadAndRefresh or by an
        /// OnWorkitemRequired subscriber.
        /// </summary>
        public WorkItemWrapper StoryboardWorkItem { get; set; }


        /// <summary>
        /// Raised after the user selects a network presentation; the subscriber decides when to
        /// load it.
        /// </summary>
        public delegate void LoadFileEventHandler(StoryBoardBrowserUC uc, string path);
        public event LoadFileEventHandler OnLoadFile;
        /// <summary>
        /// Copying the delegate to a local first means a handler removed by another thread between
        /// the null check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnOnLoadFile(StoryBoardBrowserUC uc, string path)
        {
            LoadFileEventHandler handler = OnLoadFile;
            if (handler != null)
            {
                handler(uc, path);
            }
        }

        /// <summary>
        /// Raised when an action needs StoryboardWorkItem and it is null; callers re-check the
        /// property after raising it.
        /// </summary>
        public delegate void WorkitemRequiredEventHandler(StoryBoardBrowserUC uc);
        public event WorkitemRequiredEventHandler OnWorkitemRequired;
        protected virtual void OnOnWorkitemRequired(StoryBoardBrowserUC uc)
        {
            WorkitemRequiredEventHandler handler = OnWorkitemRequired;
            if (handler != null)
            {
                handler(uc);
            }
        }

        /// <summary>
        /// Shared schema for both slide sources: GetSlidesFromPpt fills FileName, SlideName, Image,
        /// SlideId and SlidePath, while GetAttachmentsFromWorkItem fills only SlideName, FileName
        /// and the literal "Uri" column.
        /// </summary>
        public static DataTable GetDataTableTemplate()
        {
            return new DataTable
            {
                Columns =
                {
                    {FileName,typeof(string)},
                    {SlideName,typeof(string)},
                    {Image,typeof(Bitmap)},
                    {SlideId,typeof(int)},
                    {SlidePath,typeof(string)},
                    {"Uri",typeof(Uri)}
                }

            };
        }
        /// <summary>
        /// Rebuilds the whole browser page from the work item's matching attachments, one image per
        /// slide in attachment order.
        /// </summary>
        public void Refresh(WorkItemWrapper workItem)
        {
            DataTable source = this.GetAttachmentsFromWorkItem(workItem);
            // Every box gets side and bottom borders, but only the "first" class adds a top
            // border, so stacked boxes share one line between them; "Shadow" marks the selected
            // image.
            string css = "<style>" +
              "div.first { " +
                "border-width:1px; " +
                "border-color:grey; " +
                "border-right-style:solid; " +
                "border-left-style:solid; " +
                "border-bottom-style:solid; " +
                "border-top-style:solid; " +
              "} " +
              "div.others { " +
                "border-width:1px; " +
                "border-color:grey; " +
                "border-right-style:solid; " +
                "border-left-style:solid; " +
                "border-bottom-style:solid; " +
              "}" +
               "img.Shadow {" +
                    "border-right:3px solid #9CF; " +
                    "border-bottom:3px solid #9CF;" +
                "} " +
              "img.NoShadow { " +
              "} " +
            "</style>";

            // Page-level hidden inputs that the click script fills; the buttons later read their
            // value attributes back through OuterHtml.
            string style2 = "<input id=\"SlideId\" type=\"hidden\" value=\"\" name=\"SlideName1\" /><input id=\"PptId\" type=\"hidden\" name=\"PptName1\" value=\"\"  />";
            // On image click the script clears every image's highlight, highlights the clicked
            // one, copies its name (the attachment name) into SlideId, and copies the value of the
            // companion input whose id is the image id plus "_p" into PptId.
            string js = "<script type=\"text/javascript\">" +
" function someFunction(img){ " +
" for (var i=0;i<document.images.length;i++)" +
" {" +
" document.images[i].className='NoShadow';" +
" }" +
" document.getElementById(img.id).className = 'Shadow';  " +
"document.getElementById(\"SlideId\").value = img.name;  " +
"document.getElementById(\"PptId\").value = document.getElementById(img.id+\"_p\").value; " +
"} " +
"</script >";


            // Placeholders are filled in this order: style, then script {2}, hidden inputs {1},
            // and finally the slide markup {0}.
            string html = "<html><head>{2}<style></style> </head><body>{0}{1}</body></html>";

            html = html.Replace("<style></style>", css);
            html = html.Replace("{2}", js);
            html = html.Replace("{1}", style2);
            string slides = "";
            int counter = 0;//flag to check whether first item.
            string divClassFirst = "class=\"first\"";
            foreach (DataRow row in source.Rows)
            {
                Uri uri = row["Uri"] as Uri;
                string fileName = row[FileName] as string;
                string slidename = row[SlideName] as string;

                // With three rows, row 0 keeps class "first" and rows 1 and 2 switch to "others",
                // since counter is 1 when the second row starts.
                if (counter == 1) divClassFirst = "class=\"others\"";

                // The image id is the row counter, matching its companion input id, for example
                // "2" and "2_p". Name and path text are HTML-encoded, and a null Uri yields an
                // empty src.
                slides = slides + "<div " + divClassFirst + "  ><img id = \"" + counter + "\" class=\"NoShadow\"" +
                "style=\"width:100%; height:auto;\" " +
                "onClick=\"someFunction(this);\" name=\"" + System.Net.WebUtility.HtmlEncode(slidename) + "\" src=\"" + System.Net.WebUtility.HtmlEncode(uri == null ? null : uri.AbsoluteUri) + "\"/><br/>" +
                "<input id=\"" + counter + "_p\" type=\"hidden\" name=\"PptName1\" value=\"" + System.Net.WebUtility.HtmlEncode(fileName) + "\"  />" +
                " </div>";

                counter++;
            }


            html = html.Replace("{0}", slides);

            // Blanking the browser and its document first clears the previous page before the new
            // DocumentText is assigned; errors from the write are ignored.
            this.webBrowser1.Navigate("about:blank");
            try
            {
                if (webBrowser1.Document != null)
                {
                    webBrowser1.Document.Write(String.Empty);
                }
            }
            catch (Exception exp)
            { }
            webBrowser1.DocumentText = html;


        }

        /// <summary>
        /// Full add-slides flow: export, let the user choose, attach, then redraw. Any failure
        /// outside the per-slide loop is logged rather than thrown.
        /// </summary>
        public void LoadAndRefresh(WorkItemWrapper workItem, String path)
        {
            try
            {
                if (workItem == null)
                {
                    return;
                }

                StoryboardWorkItem = workItem;

                // Non-network paths fall through with no action and no message.
                if (PathIsNetworkPath(path))
                {
                    // Setting FilePath here also refreshes FilePathEncoded, which is used as the
                    // comment for every attachment below.
                    this.FilePath = path;

                    DataTable Slides = this.GetSlidesFromPpt(path);

                    // Shows a modal dialog; nothing is attached unless the user confirms with OK.
                    StoryBoardSlideSelectorForm frm = new StoryBoardSlideSelectorForm(Slides);
                    frm.ShowDialog();
                    if (frm.DialogResult == DialogResult.OK)
                    {
                        Slides = frm.GetSelectedSlides();

                        bool ImageAsDescription = frm.GetImageAsDescription();
                        // Links the presentation to the work item once, before its slide images
                        // are attached.
                        StoryboardWorkItem.CreateWorkItemStoryboardLink(path);
                        // Each selected slide is handled on its own, so one failed attach or
                        // delete is logged and the loop moves on to the next slide.
                        foreach (var row in Slides.Rows)
                        {
                            string slidepath = (string)((DataRow)row)[SlidePath];
                            if (!String.IsNullOrEmpty(slidepath))
                            {
                                try
                                {
                                    workItem.AttachSnapshotWithSave(slidepath, FilePathEncoded);
                                    if (ImageAsDescription)
                                    {
                                        workItem.InsertSnapshotInDescriptionWithSave(slidepath);
                                    }


                                    //delete file here  

                                    if (File.Exists(slidepath))
                                    {
                                        // Removes the temporary JPEG made by GetSlidesFromPpt once
                                        // it has been attached.
                                        File.Delete(slidepath);
                                    }
                                }
                                catch (Exception exp)
                                {
                                    LoggingHelper.LogException(typeof(StoryBoardBrowserUC), exp);
                                }
                            }
                        }
                        this.Refresh(workItem);
                        this.Refresh(workItem);
                    }
                }
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(this.GetType(), exp);

            }
        }

        /// <summary>
        /// Builds display rows from work item attachments, keeping only slide images and decoding
        /// each one's source path from its comment.
        /// </summary>
        private DataTable GetAttachmentsFromWorkItem(WorkItemWrapper workItem)
        {

            AttachmentWrapper[] Attachments = workItem.Attachments;
            DataTable tb = GetDataTableTemplate();

            System.Net.WebClient Client = new System.Net.WebClient();
            Client.Credentials = System.Net.CredentialCache.DefaultCredentials;
            List<string> myList = new List<string>();
            foreach (AttachmentWrapper Attachment in Attachments)
            {
                try
                {
                    string strUri = Attachment.Uri.AbsoluteUri;
                    string strName = Attachment.Comment;
                    string tempdir = Path.GetTempPath();
                    string fileName = Path.GetFileNameWithoutExtension(Path.GetTempFileName());
                    string outputdir = Path.Combine(tempdir, fileName);
                    Directory.CreateDirectory(outputdir);
                    string pattern = @"@[A-Z0-9]+@[0-9]{1,}.jpg$";
                    if (Regex.IsMatch(Attachment.Name, pattern, RegexOptions.IgnoreCase))
                    {
                        String destinationfile = Path.Combine(outputdir, Attachment.Name);
                        myList.Add(Attachment.Uri.AbsoluteUri);
                        DataRow row = tb.Rows.Add();
                        row[SlideName] = Attachment.Name;
                        // Comments not in pa@...@th form decode to an empty file name, so Open
                        // File later finds nothing to open for that slide.
                        row[FileName] = DecodeForComment(Attachment.Comment);
                        row["Uri"] = Attachment.Uri;

                        string name = Attachment.Name;
                        Uri uri = Attachment.Uri;
                    }
                }
                catch (System.Net.WebException webexp)
                { LoggingHelper.LogException(typeof(StoryBoardBrowserUC), webexp); }
                catch (System.IO.IOException ioexp)
                {
                    LoggingHelper.LogException(typeof(StoryBoardBrowserUC), ioexp);
                }




            }

            return tb;

        }

        void request_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
        }

        private void DownloadFileCallback2(Object sender,
            System.ComponentModel.AsyncCompletedEventArgs e)
        {
        }


        /// <summary>
        /// Swaps every list visual item for a CustomVisualItem instance.
        /// </summary>
        private void radListView1_VisualItemCreating(object sender, ListViewVisualItemCreatingEventArgs e)
        {
            e.VisualItem = new CustomVisualItem();
        }

        /// <summary>
        /// Lets the user browse for a presentation; only network paths are kept, shown in the text
        /// box and handed to OnLoadFile subscribers.
        /// </summary>
        private void btnSelectFile_Click(object sender, EventArgs e)
        {
            try
            {

                openFileDialog1.Filter = @"PowerPoint Presentations|*.pptx;*.ppt;*.pptm";
                if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    String path = openFileDialog1.FileName;
                    if (PathIsNetworkPath(path))
                    {
                        txtSelectFile.Text = path;
                        FilePath = path;
                        OnOnLoadFile(this, path);

                    }
                }
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(this.GetType(), exp);
            }
        }

        /// <summary>
        /// Wraps a path so it can be recovered from an attachment comment, for example
        /// "\\srv\deck.pptx" becomes "pa@\\srv\deck.pptx@th".
        /// </summary>
        public String EncodeForComment(String filePath)
        {
            return "pa" + "@" + filePath + "@" + "th";
        }

        public String DecodeForComment(String filePath)
        {
            String pattern = @"pa@(.*?)@th$";
            String path = "";
            if (Regex.IsMatch(filePath, pattern, RegexOptions.IgnoreCase))
            {
                // Skips the 3-character "pa@" and stops at the last "@th", so "pa@\\srv\a.pptx@th"
                // yields "\\srv\a.pptx".
                path = filePath.Substring(3, (filePath.LastIndexOf("@th")) - 3);

            }
            return path;
        }

        private void OnSelectFile(string path)
        {
            PathIsNetworkPath(path);
        }

        /// <summary>
        /// Exports each slide of the presentation to a JPEG in the temp folder and returns one row
        /// per slide. On any error the log gets the exception and the rows built so far are
        /// returned.
        /// </summary>
        internal DataTable GetSlidesFromPpt(string path)
        {
            DataTable tb = GetDataTableTemplate();
            try
            {
                String tempdir = Path.GetTempPath();
                var tmpfileName = Path.GetTempFileName();
                string filename = Path.GetFileNameWithoutExtension(path);
                Microsoft.Office.Interop.PowerPoint.Application oPPT;
                try
                {
                    // Creates the COM application object from its fixed class id; the catch makes
                    // one more attempt with the same call.
                    oPPT = (Microsoft.Office.Interop.PowerPoint.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("91493441-5A91-11CF-8700-00AA0060263B")));

                }
                catch (COMException ex)
                {
                    oPPT = (Microsoft.Office.Interop.PowerPoint.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("91493441-5A91-11CF-8700-00AA0060263B")));
                }
                // Opens the file without a window (the three flags are ReadOnly, Untitled and
                // WithWindow, all false).
                Presentation presentation = oPPT.Presentations.Open(path, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoFalse);
                presentation.EnvelopeVisible = MsoTriState.msoFalse;

                Slides _Slides = presentation.Slides;
                // PowerPoint collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (var i = 1; i <= _Slides.Count; i = i + 1)
                {

                    Slide slide = _Slides[i];

                    string destinationfile = Path.Combine(tempdir, filename + "@" + slide.Name + "@" + slide.SlideID + ".jpg");
                    // A file left from an earlier export is deleted first so the new export is not
                    // blocked; a failed delete is only logged.
                    if (File.Exists(destinationfile))
                    {
                        try
                        {
                            File.Delete(destinationfile);
                        }
                        catch (Exception exp)
                        {
                            LoggingHelper.Log(typeof(StoryBoardBrowserUC), "Unable to delete file: " + destinationfile);
                            LoggingHelper.LogException(typeof(StoryBoardBrowserUC), exp);
                        }
                    }
                    try
                    {
                        slide.Export(destinationfile, ".jpg");
                    }
                    catch
                      (Exception exp)
                    {
                        LoggingHelper.Log(this.GetType(), "File Access Problem for:" + destinationfile);
                        LoggingHelper.LogException(this.GetType(), exp);
                    }

                    DataRow row = tb.Rows.Add();
                    row[FileName] = path;
                    row[SlideName] = slide.Name;
                    // Loads the exported image as the row preview; if the export failed and no
                    // file exists, this throws and the outer catch ends the whole export.
                    row[Image] = new Bitmap(destinationfile);
                    row[SlidePath] = destinationfile;
                    row[SlideId] = slide.SlideID;
                }
                try
                {
                    // Closes PowerPoint, then forces collection so COM references held by runtime
                    // wrappers are released.
                    presentation.Application.Quit();
                }
                catch (Exception exp) { LoggingHelper.LogException(typeof(StoryBoardBrowserUC), exp); }
                CleanPowerpointComObjects();
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(this.GetType(), exp);
            }

            return tb;

        }

        /// <summary>
        /// Two collect-and-wait rounds; the second round frees objects whose finalizers ran in the
        /// first.
        /// </summary>
        public static void CleanPowerpointComObjects()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// When a presentation carrying a non-empty "sbfso4tfs" tag closes from a network path,
        /// asks the user whether to attach it to StoryboardWorkItem and then runs LoadAndRefresh.
        /// </summary>
        private void pptApp_PresentationCloseFinal(Presentation Pres)
        {
            try
            {
                String path = Pres.FullName;
                if (!String.IsNullOrEmpty(Pres.Tags["sbfso4tfs"]))
                {
                    if (PathIsNetworkPath(path))
                    {
                        // Brings this process's main window forward, maximized, so the prompt
                        // below is not hidden behind PowerPoint.
                        IntPtr p = Process.GetCurrentProcess().MainWindowHandle;
                        if (p != IntPtr.Zero)
                        {
                            const int SW_SHOWMAXIMIZED = 5;
                            SetForegroundWindow(p);
                            ShowWindow(p, SW_SHOWMAXIMIZED);
                        }
                        // A new topmost maximized form acts as owner so the message box appears in
                        // front.
                        if (MessageBox.Show(new System.Windows.Forms.Form { WindowState = FormWindowState.Maximized, TopMost = true },
                        "Do you want to link this storyboard to the following Team Foundation Server work item: " + StoryboardWorkItem.Id + "?", "Storyboarding", MessageBoxButtons.OKCancel) ==
                        DialogResult.OK)
                        {
                            LoadAndRefresh(StoryboardWorkItem, path);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(this.GetType(), exp);
            }

        }

        private void oPowerPoint_PresentationClose(Presentation Pres)
        {
        }

        [DllImport("user32.dll")]
        internal static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Clicking the Start storyboarding link runs this handler, which takes no action.
        /// </summary>
        private void lblStartStoryboarding_Click(object sender, EventArgs e)
        {
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            RemoveAttachmentWork(false);




        }

        /// <summary>
        /// Removes either every attachment or the one slide currently selected in the page, then
        /// saves and redraws.
        /// </summary>
        private void RemoveAttachmentWork(bool removeAll)
        {
            try
            {
                // Lets the host supply a work item on demand; if it is still null afterwards,
                // nothing is removed.
                if (StoryboardWorkItem == null)
                {
                    OnOnWorkitemRequired(this);
                    if (StoryboardWorkItem == null)
                        return;
                }

                if (removeAll)
                {
                    StoryboardWorkItem.RemoveAllAttachments();
                    StoryboardWorkItem.Save();
                    Refresh(StoryboardWorkItem);
                }
                else
                {
                    // Reads the hidden input the click script filled with the selected image's
                    // name, which is the attachment name.
                    HtmlElement elem = webBrowser1.Document.GetElementById(SlideId);
                    if (elem != null)
                    {
                        string filename = elem.OuterHtml;
                        if (!String.IsNullOrEmpty(filename) && filename.Contains("value="))
                        {
                            string filename1 = "";
                            try
                            {
                                // Assumes quoted markup like value="abc" name=...: +7 skips
                                // value=" and the length drops the closing quote and space. For
                                // value="abc" name, the gap between the two indexes is 12, so the
                                // length is 12 - 9 = 3, giving "abc".
                                filename1 = filename.Substring(filename.LastIndexOf("value=") + 7,
                            filename.LastIndexOf("name") - filename.LastIndexOf("value=") - 9);
                            }
                            catch (Exception exp)
                            {
                                LoggingHelper.Log(this.GetType(), "outerhtml causing problem for name1:" + filename);
                                LoggingHelper.LogException(this.GetType(), exp);
                            }

                            string filename2 = "";

                            try
                            {
                                // Covers unquoted markup like value=abc name=SlideName1> by
                                // stripping the attribute text around the value.
                                filename2 = filename.Substring(filename.LastIndexOf("value=")).Replace("value=", "").Replace("name=SlideName1>", "").Trim();
                            }
                            catch (Exception exp)
                            {
                                LoggingHelper.Log(this.GetType(), "outerhtml causing problem for name2:" + filename);
                                LoggingHelper.LogException(this.GetType(), exp);
                            }
                            // Both parsed forms are tried, so whichever one matches an attachment
                            // name gets it removed.
                            if (!String.IsNullOrEmpty(filename1))
                            {
                                StoryboardWorkItem.RemoveAttachment(filename1);
                            }

                            if (!String.IsNullOrEmpty(filename2))
                            {
                                StoryboardWorkItem.RemoveAttachment(filename2);
                            }
                            StoryboardWorkItem.Save();
                            Refresh(StoryboardWorkItem);
                        }

                    }

                }
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(this.GetType(), exp);
            }
        }

        private void btnClearAll_Click(object sender, EventArgs e)
        {
            RemoveAttachmentWork(true);
        }

        /// <summary>
        /// Opens the presentation behind the selected slide, using the path held in the PptId
        /// hidden input.
        /// </summary>
        private void btnOpenFile_Click(object sender, EventArgs e)
        {
            try
            {
                if (StoryboardWorkItem == null)
                {
                    OnOnWorkitemRequired(this);
                    if (StoryboardWorkItem == null)
                        return;
                }

                HtmlElement elem = webBrowser1.Document.GetElementById("PptId");
                if (elem != null)
                {
                    string filename = elem.OuterHtml;

                    if (!String.IsNullOrEmpty(filename) && filename.Contains("value="))
                    {
                        string filename1 = "";
                        try
                        {
                            // Same offset parsing as RemoveAttachmentWork: quoted value followed
                            // by one space, then name.
                            filename1 = filename.Substring(filename.LastIndexOf("value=") + 7,
                             filename.LastIndexOf("name") - filename.LastIndexOf("value=") - 9);

                        }
                        catch (Exception exp)
                        {
                            LoggingHelper.Log(this.GetType(), "outerhtml causing problem for OpenFile1:" + filename);
                            LoggingHelper.LogException(this.GetType(), exp);
                        }
                        string filename2 = "";
                        try
                        {
                            filename2 = filename.Substring(filename.LastIndexOf("value=")).
                            Replace("value=", "").Replace("name=PptName1>", "").Trim();
                        }
                        catch (Exception exp)
                        {
                            LoggingHelper.Log(this.GetType(), "outerhtml causing problem for OpenFile2:" + filename);
                            LoggingHelper.LogException(this.GetType(), exp);
                        }
                        // Prefers the quoted-form path when it exists on disk and falls back to
                        // the unquoted-form path.
                        if (!String.IsNullOrEmpty(filename1) && !String.IsNullOrEmpty(filename2) && filename1.Equals(filename2) && File.Exists(filename1))
                        {
                            OpenFile(filename1);
                        }
                        else if (!string.IsNullOrEmpty(filename1) && File.Exists(filename1))
                        {
                            OpenFile(filename1);
                        }
                        else if (!String.IsNullOrEmpty(filename2) && File.Exists(filename2))
                        {
                            OpenFile(filename2);
                        }

                    }

                }
            }
            catch (Exception exp)
            {
                LoggingHelper.LogException(this.GetType(), exp);
            }
        }


        /// <summary>
        /// Shell-executes the path so the OS opens it with its associated application; start errors
        /// go only to the console.
        /// </summary>
        static private void OpenFile(string openFile1)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();

            try
            {
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.FileName = openFile1;
                p.StartInfo.CreateNoWindow = false;
                p.StartInfo.RedirectStandardInput = false;
                p.StartInfo.RedirectStandardOutput = false;
                p.Start();
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }

        }
    }
}
