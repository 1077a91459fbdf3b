/*
 * A WinForms panel for one work item's discussion: a read-only rich text view shows the existing
 * comments as HTML, and a formatting editor below it lets the user write a new comment. The
 * connection, the work item id and a WorkItemWrapper fetched through the connection's
 * SelectedTeamProject are shared state for every handler. Submitting exports the editor as
 * inline-styled HTML, normalizes it, adds it to the work item, reloads the discussion and resets
 * the editor and its toggles. Callers switch items through SetProperties or SetWorkItem and blank
 * the panel through EmptyDisplay or SetEmpty; toolbar handlers apply bold, italic, underline,
 * list, indent, image and hyperlink edits to the editor.
 */
using SmartOffice.TFSComponent.Form;
using SmartOffice.TFSLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.RichTextBox;
using Telerik.WinControls.RichTextBox.FileFormats.Html;
using Telerik.WinControls.RichTextBox.FormatProviders.Html;
using Telerik.WinControls.RichTextBox.FormatProviders.Txt;
using Telerik.WinControls.RichTextBox.Lists;
using Telerik.WinControls.RichTextBox.Model;
using Telerik.WinControls.RichTextBox.Model.Styles;
using Telerik.WinControls.RichTextBox.UI;
using Telerik.WinControls.UI;
using EVLENO.Utility;

namespace SmartOffice.TFSComponent.UC
{
    public partial class DiscussionBoardUC : UserControl
    {
        #region Variables

        /// <summary>
        /// -1 means no work item is set; EmptyDisplay puts it back to -1, and the setters take any
        /// value without checking.
        /// </summary>
        int workItemId = -1;
        /// <summary>
        /// True only while InitializeUI copies the editor's current style onto the toolbar, so the
        /// toggle handlers can skip editing the document for those programmatic state changes.
        /// </summary>
        bool stylesInitializing;
        /// <summary>
        /// May be null after EmptyDisplay; any method that goes through
        /// CurrConnection.SelectedTeamProject needs it set again first.
        /// </summary>
        private ConnectionInfo currConnection;
        /// <summary>
        /// Cached wrapper for the current item; several methods fetch a fresh wrapper by id instead
        /// of reading this one.
        /// </summary>
        private SmartOffice.TFSLibrary.WorkItemWrapper workItemWrapper;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the work item identifier.
        /// </summary>
        /// <value>
        /// The work item identifier.
        /// </value>
        public int WorkItemId
        {
            // Only stores the id; setting it does not refetch the wrapper or reload the
            // discussion, unlike SetWorkItem.
            get { return workItemId; }
            set { workItemId = value; }
        }

        /// <summary>
        /// Current connection
        /// </summary>
        public ConnectionInfo CurrConnection
        {
            // Setting this alone does not refresh the cached wrapper or the comment view.
            get { return currConnection; }
            set { currConnection = value; }
        }

        /// <summary>
        /// Gets or sets the work item wrapper.
        /// </summary>
        /// <value>
        /// The work item wrapper.
        /// </value>
        public WorkItemWrapper WorkItemWrapper
        {
            // Replacing the wrapper here does not change WorkItemId, so the two can disagree until
            // SetWorkItem or SetProperties runs.
            get { return workItemWrapper; }
            set { workItemWrapper = value; }
        }
        #endregion

        #region Default

        /// <summary>
        /// Initializes a new instance of the <see cref="DiscussionBoardUC" /> class.
        /// </summary>
        /// <param name="cn">The cn.</param>
        /// <param name="id">The identifier.</param>
        public DiscussionBoardUC(ConnectionInfo cn, int id)
        {
            // Controls must exist before anything else touches them, so the designer setup runs
            // first.
            InitializeComponent();
            currConnection = cn;
            workItemId = id;
            // The wrapper is fetched eagerly, so cn and its SelectedTeamProject must be non-null
            // when the control is constructed.
            workItemWrapper = CurrConnection.SelectedTeamProject.GetWorkItemById(WorkItemId);
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        private void OnLoad()
        {
            // Builds the data source for the font dropdown from the fonts installed on the
            // machine.
            InstalledFontCollection installedFontCollection = new InstalledFontCollection();
            List<string> allFonts = new List<string>();
            foreach (FontFamily item in installedFontCollection.Families)
            {
                // Only families with regular, italic and bold faces are listed, so the Bold and
                // Italic toggles can render in any font the user picks.
                if (item.IsStyleAvailable(FontStyle.Regular) && item.IsStyleAvailable(FontStyle.Italic) && item.IsStyleAvailable(FontStyle.Bold))
                {
                    allFonts.Add(item.Name);
                }
            }
            this.radDropDownListFont.DataSource = allFonts;
            // The dropdown is filled before InitializeUI so that setting SelectedValue to the
            // editor's font family can find a matching entry.
            this.InitializeUI();
        }

        /// <summary>
        /// Initializes the UI.
        /// </summary>
        private void InitializeUI()
        {
            // The flag is raised around both initializers so that setting ToggleState below raises
            // the toggle handlers without their document edits running.
            this.stylesInitializing = true;
            StyleDefinition styleDefinition = this.txtDescription.CurrentEditingStyle;
            this.InitializeCurrentFontStyles(styleDefinition);
            this.InitializeCurrentParagraphStyles(styleDefinition);
            this.stylesInitializing = false;
        }

        /// <summary>
        /// Initializes the current font styles.
        /// </summary>
        /// <param name="styleDefinition">The style definition.</param>
        private void InitializeCurrentFontStyles(StyleDefinition styleDefinition)
        {
            // Any underline type other than None turns the Underline toggle on.
            UnderlineType underlineType = (UnderlineType)styleDefinition.GetPropertyValue(Span.UnderlineTypeProperty);
            this.radBtnUnderlineStyle.ToggleState = underlineType == UnderlineType.None ? ToggleState.Off : ToggleState.On;

            string fontFamily = (string)styleDefinition.GetPropertyValue(Span.FontFamilyProperty);
            this.radDropDownListFont.Text = fontFamily;
            this.radDropDownListFont.SelectedValue = fontFamily;

            float fontSize = (float)styleDefinition.GetPropertyValue(Span.FontSizeProperty);
            // The editor stores sizes in device-independent pixels while the dropdown lists
            // points; for example 16 DIP becomes 12 pt, rounded to one decimal.
            fontSize = (float)Math.Round(Unit.DipToPoint(fontSize), 1);
            // ToString uses the current culture, so a fractional size may be written with a comma
            // and then fail to match a listed item.
            this.EnsureFontSize(fontSize.ToString());

            TextStyle currentTextStyle = (TextStyle)styleDefinition.GetPropertyValue(Span.FontStyleProperty);
            // HasFlag lets a Bold|Italic style turn both toggles on.
            this.radBtnBoldStyle.ToggleState = currentTextStyle.HasFlag(TextStyle.Bold) ? ToggleState.On : ToggleState.Off;
            this.radBtnItalicStyle.ToggleState = currentTextStyle.HasFlag(TextStyle.Italic) ? ToggleState.On : ToggleState.Off;
        }

        /// <summary>
        /// Initializes the current paragraph styles.
        /// </summary>
        /// <param name="styleDefinition">The style definition.</param>
        private void InitializeCurrentParagraphStyles(StyleDefinition styleDefinition)
        {
            // Reads the paragraph under the caret; for list paragraphs the numbering format comes
            // from the list style's Levels indexed by the paragraph's ListLevel.
            Paragraph paragraph = this.txtDescription.Document.CaretPosition.GetCurrentParagraphBox().AssociatedParagraph;
            var horizontalAlignment = paragraph.TextAlignment;
            
            if (paragraph.IsInList)
            {
                var format = paragraph.ListItemInfo.List.Style.Levels[paragraph.ListItemInfo.ListLevel].NumberingFormat;
            }
        }

        /// <summary>
        /// Ensures the size of the font.
        /// </summary>
        /// <param name="fontSize">Size of the font.</param>
        private void EnsureFontSize(string fontSize)
        {
            // Matches by item text, so "12" selects the fifth item (index 4) of the list 8, 9, 10,
            // 11, 12, 14, ...
            foreach (RadListDataItem item in this.radDropDownListFontSize.Items)
            {
                if (string.Compare(item.Text, fontSize) == 0)
                {
                    // Both index and text are set so the box shows the matched item exactly as
                    // listed.
                    this.radDropDownListFontSize.SelectedIndex = item.RowIndex;
                    this.radDropDownListFontSize.Text = item.Text;
                    return;
                }
            }
            // No match, for example "10.5": the size is still shown as text and the selection is
            // cleared; the size handler ignores the resulting null SelectedItem.
            this.radDropDownListFontSize.Text = fontSize;
            this.radDropDownListFontSize.SelectedIndex = -1;
        }

        /// <summary>
        /// Loads the work item all discussion.
        /// </summary>
        private void LoadWIAllDiscussion()
        {
            // A fresh wrapper is fetched by id instead of using the cached field, so comments
            // added elsewhere are picked up.
            WorkItemWrapper wi = CurrConnection.SelectedTeamProject.GetWorkItemById(WorkItemId);
            StringBuilder sb = new StringBuilder();
            List<string> lstComments = wi.GetAllComments();
            // Walks the comment list from its last entry backwards, so later entries in the list
            // are shown first.
            for (int i = lstComments.Count - 1; i > 0; i--)
            {
                sb.Append(lstComments[i]);
            }

            HtmlFormatProvider formatProvider = new HtmlFormatProvider();
            // Each comment is an HTML fragment; the joined text has the title element removed
            // before import, and the imported document replaces the whole view.
            rchtxtAllComments.Document = formatProvider.Import(sb.ToString().Replace("<title>Untitled</title>", ""));
        }

        /// <summary>
        /// Makes the proper HTML.
        /// </summary>
        /// <param name="properHtml">The proper HTML.</param>
        /// <returns></returns>
        private string MakeProperHtml(string properHtml)
        {
            // Wraps a body fragment in an XHTML 1.0 Transitional document with a UTF-8 content
            // type, so the importer receives a complete page.
            return "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body>" + properHtml + "</body></html>";
        }

        /// <summary>
        /// Determines whether [is well formed HTML] [the specified HTML text].
        /// </summary>
        /// <param name="htmlText">The HTML text.</param>
        /// <param name="ht">The ht.</param>
        /// <returns>
        ///   <c>true</c> if [is well formed HTML] [the specified HTML text]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsWellFormedHtml(string htmlText, HtmlFormatProvider ht)
        {
            // Well-formed here means only that the provider can import the text; any exception,
            // whatever its cause, yields false.
            try
            {
                ht.Import(htmlText);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Gets the image format.
        /// </summary>
        /// <param name="imageExt">The image ext.</param>
        /// <returns></returns>
        private ImageFormat GetImageFormat(string imageExt)
        {
            // Matching is case-sensitive and expects names without a dot: "Jpg" gives Jpeg, while
            // "jpg", ".png" or any unknown value fall through to Png.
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
                default:
                    return ImageFormat.Png;
            }
        }

        /// <summary>
        /// Images to base64.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        private string ImageToBase64(System.Drawing.Image image, ImageFormat format)
        {
            // The image is encoded into memory in the given format and the whole byte array
            // becomes one Base64 string; the using block disposes the stream.
            using (MemoryStream ms = new MemoryStream())
            {
                // Convert Image to byte[]
                image.Save(ms, format);

                // Convert byte[] to Base64 String
                string base64String = Convert.ToBase64String(ms.ToArray());
                return base64String;
            }
        }

        #endregion

        #region Add Comment Event

        /// <summary>
        /// Handles the Click event of the OnbtnAdd control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnbtnAdd_Click(object sender, EventArgs e)
        {
            // Blank submits are not sent; any leftover content the text export did not count is
            // cleared and focus returns to the editor.
            if (IsRichTextEmpty(txtDescription))
            {
                txtDescription.Document.Selection.SelectAll();
                txtDescription.Document.Delete(false);
                txtDescription.Focus();
                return;
            }
            // Fetched by id at submit time rather than taken from the cached field.
            WorkItemWrapper workItemWrapper = CurrConnection.SelectedTeamProject.GetWorkItemById(WorkItemId);

            var html = new HtmlFormatProvider();
            html.ExportSettings = new HtmlExportSettings();
            // Inline styles put formatting on each element, so the stored comment does not depend
            // on a separate style block.
            html.ExportSettings.StylesExportMode = StylesExportMode.Inline;
            string xhtmlString = html.Export(txtDescription.Document);

            // The normalized HTML has its title element stripped, the same one the discussion
            // loader removes before import.
            xhtmlString = currConnection.SelectedTeamProject.NormalizedHtml(xhtmlString).Replace("<title>Untitled</title>", "");
            xhtmlString = EVLENO.Utility.HtmlUtility.ValidateHtmlTableStructure(xhtmlString);

            // The comment is stored before the editor is cleared, so a failure while adding leaves
            // the user's text in place.
            workItemWrapper.AddComment(xhtmlString);
            // Reloads the discussion view so the new comment appears right after submit.
            LoadWIAllDiscussionInfo();

            txtDescription.Document.Selection.SelectAll();
            // If deleting the selection throws, the editor gets a new empty document instead, so
            // it is always cleared after a successful add.
            try
            {
                txtDescription.Document.Delete(false);
            }
            catch (Exception)
            {
                txtDescription.Document = new RadDocument();
            }            
            txtDescription.Focus();
            // Resets toggles and indents so the next comment starts unformatted.
            this.RefreshRichTextEditorControls();
        }

        /// <summary>
        /// Sets every style and list toggle Off and both paragraph indents to 0; used after submit,
        /// when switching items and when blanking the panel.
        /// </summary>
        private void RefreshRichTextEditorControls()
        {
            radBtnBoldStyle.ToggleState = ToggleState.Off;
            radBtnItalicStyle.ToggleState = ToggleState.Off;
            radBtnUnderlineStyle.ToggleState = ToggleState.Off;
            this.radBtnBulletList.ToggleState = ToggleState.Off;
            this.radBtnNumberingList.ToggleState = ToggleState.Off;
            txtDescription.ChangeParagraphLeftIndent(0);
            txtDescription.ChangeParagraphRightIndent(0);
        }

        /// <summary>
        /// Determines whether  [is rich text box empty] [the specified text box].
        /// </summary>
        /// <param name="txtDescription">Text Description</param>
        /// <returns>
        ///   <c>true</c> if [is rich text box empty] [the specified text box]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsRichTextEmpty(RadRichTextBox txtDescription)
        {
            // Exports only plain text, so a document with formatting but no characters counts as
            // empty, while whitespace-only text counts as not empty.
            TxtFormatProvider txtFormatProvider = new TxtFormatProvider();
            string x = txtFormatProvider.Export(txtDescription.Document);
            if (string.IsNullOrEmpty(x))
                return true;
            else
                return false;
        }
        #endregion

        #region Image
        /// <summary>
        /// Handles the Click event of the tlStrpBtnInsertImage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void tlStrpBtnInsertImage_Click(object sender, EventArgs e)
        {
            // Opens the chosen file and passes the stream straight to the editor, with a fixed
            // list of JPEG, PNG, JPG and GIF filters.
            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "JPEG Files (*.jpeg)|*.jpeg|PNG Files (*.png)|*.png|JPG Files (*.jpg)|*.jpg|GIF Files (*.gif)|*.gif";
                DialogResult dialogResult = openFileDialog.ShowDialog(this);

                if (dialogResult == DialogResult.OK)
                {
                    // The stream from OpenFile is passed on without a using block here.
                    txtDescription.InsertImage(openFileDialog.OpenFile());
                }

                txtDescription.Focus();
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Handles the Load event of the DiscussionBoardUC control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DiscussionBoardUC_Load(object sender, EventArgs e)
        {
            // Resets both editors to Calibri 12 on each load; SetWorkItem calls this handler
            // directly to reload the view.
            txtDescription.ChangeFontFamily("Calibri");
            txtDescription.ChangeFontSize(12);
            rchtxtAllComments.ChangeFontFamily("Calibri");
            rchtxtAllComments.ChangeFontSize(12);
            // Calls LoadWIAllDiscussionInfo to fill the discussion view for the current work item.
            LoadWIAllDiscussionInfo();
        }
        #endregion
        #region Custom Functions for Telerik
        /// <summary>
        /// Handler for the Bold toggle, wired in the designer despite its name.
        /// </summary>
        private void radToggleButton1_ToggleStateChanged(object sender, Telerik.WinControls.UI.StateChangedEventArgs args)
        {
            // The fill color flips on every state change, so it tracks the toggle's state as long
            // as it starts in step with it.
            if (this.radBtnBoldStyle.ButtonElement.ButtonFillElement.BackColor != SystemColors.ButtonHighlight)
            {
                this.radBtnBoldStyle.ButtonElement.ButtonFillElement.BackColor = SystemColors.ButtonHighlight;
            }
            else
            {
                this.radBtnBoldStyle.ButtonElement.ButtonFillElement.BackColor = SystemColors.ControlLight;
            }
            // Unlike the other style toggles there is no stylesInitializing check here, so bold is
            // toggled on every state change.
            txtDescription.ToggleBold();
            txtDescription.Focus();
        }
        #endregion

        #region Image
        private void radBtnInsertImage_Click(object sender, EventArgs e)
        {
            using (var openFileDialog = new OpenFileDialog())
            {
                // The dialog's filter is built from the image encoders installed on the machine.
                ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
                string separator = "|";

                openFileDialog.Filter = "All files (*.*)|*.*";
                foreach (ImageCodecInfo encoder in encoders)
                {
                    // Built-in codec names look like "Built-in BMP Codec": dropping the first 8
                    // characters and replacing "Codec" gives "BMP Files".
                    string encoderTypeName = encoder.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                    // Each pass appends "|Name (extensions)|extensions" to the filter, for example
                    // "All files (*.*)|*.*|BMP Files (*.BMP;*.DIB)|*.BMP;*.DIB".
                    openFileDialog.Filter = string.Format("{0}{1}{2} ({3})|{3}", openFileDialog.Filter, separator, encoderTypeName, encoder.FilenameExtension);
                    separator = "|";
                }
                DialogResult dialogResult = openFileDialog.ShowDialog(this);

                if (dialogResult == DialogResult.OK)
                {
                    string extension = Path.GetExtension(openFileDialog.SafeFileName);
                    // The bitmap is built from the stream of the file the user picked.
                    Bitmap bitmap = new Bitmap(openFileDialog.OpenFile());
                    
                    Bitmap my_bitmap = DocumentUtility.ResizeImage(bitmap, bitmap.Size) as Bitmap;

                    // When the image's string form reaches 60000 characters, the image from
                    // ResizeEmbeddedImageForTelerikRichs replaces the one from ResizeImage before
                    // insertion.
                    if (ResourceReaderUtility.GetImageString(bitmap).Length >= 60000)
                    {
                        System.Drawing.Image outputImg = ResourceReaderUtility.ResizeEmbeddedImageForTelerikRichs(bitmap);
                        my_bitmap = null;
                        my_bitmap = outputImg as Bitmap;
                    }

                    // The chosen bitmap is inserted at the caret of the comment editor.
                    txtDescription.InsertImage(my_bitmap);

                }

                txtDescription.Focus();
            }
        }
        #endregion

        #region Font
        /// <summary>
        /// Handles the SelectedIndexChanged event of the radDropDownListFont control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.WinControls.UI.Data.PositionChangedEventArgs"/> instance containing the event data.</param>
        private void radDropDownListFont_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            // SelectedValue is a font name from the installed-font list; Convert.ToString turns
            // null into an empty string.
            txtDescription.ChangeFontFamily(Convert.ToString(radDropDownListFont.SelectedValue));
            radDropDownListFont.CloseDropDown();
            txtDescription.Focus();
        }
        #endregion

        #region Font Size
        /// <summary>
        /// Handles the SelectedIndexChanged event of the radDropDownListFontSize control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.WinControls.UI.Data.PositionChangedEventArgs"/> instance containing the event data.</param>
        private void radDropDownListFontSize_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            // EnsureFontSize sets SelectedIndex to -1 for unlisted sizes, which fires this handler
            // with no selected item, so nothing is applied then.
            if (radDropDownListFontSize.SelectedItem != null)
            {
                // Parsed with a US culture so "10" or "10.5" read the same on any machine; then
                // converted back to DIP, for example 12 pt becomes 16.
                float fontSize = float.Parse(radDropDownListFontSize.SelectedItem.Text, System.Globalization.NumberStyles.Number, DocumentUtility.CultureUs);
                fontSize = (float)Math.Round(Unit.PointToDip(fontSize), 1);
                txtDescription.ChangeFontSize(fontSize);
                radDropDownListFontSize.CloseDropDown();
                txtDescription.Focus();
            }
        }
        #endregion

        #region Indent
        /// <summary>
        /// Handles the Click event of the radBtnIncreaseIndent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void radBtnIncreaseIndent_Click(object sender, EventArgs e)
        {
            // Indenting works on the paragraph under the caret; focus goes back to the editor so
            // typing continues.
            txtDescription.IncrementParagraphLeftIndent();
            txtDescription.Focus();
        }

        /// <summary>
        /// Handles the Click event of the radBtnDecreaseIndent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void radBtnDecreaseIndent_Click(object sender, EventArgs e)
        {
            // Same as the increase handler, in the other direction.
            txtDescription.DecrementParagraphLeftIndent();
            txtDescription.Focus();
        }
        #endregion

        #region List
        /// <summary>
        /// Handles the ToggleStateChanged event of the radBtnBulletList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="Telerik.WinControls.UI.StateChangedEventArgs"/> instance containing the event data.</param>
        private void radBtnBulletList_ToggleStateChanged(object sender, Telerik.WinControls.UI.StateChangedEventArgs args)
        {
            // The fill color flips on every change, including programmatic ones, before the
            // initializing check, so the color stays in step with the toggle.
            if (this.radBtnBulletList.ButtonElement.ButtonFillElement.BackColor != SystemColors.ButtonHighlight)
            {
                this.radBtnBulletList.ButtonElement.ButtonFillElement.BackColor = SystemColors.ButtonHighlight;
            }
            else
            {
                this.radBtnBulletList.ButtonElement.ButtonFillElement.BackColor = SystemColors.ControlLight;
            }

            if (stylesInitializing)
            {
                return;
            }
            // Turning the toggle off applies the None style, which removes the paragraph from its
            // list.
            ListStyle listStyle = DefaultListStyles.None;
            if (args.ToggleState == ToggleState.On)
            {
                listStyle = DefaultListStyles.Bulleted;
            }
            // Bullets and numbering are exclusive: switching numbering off raises its handler with
            // Off, which applies None before the Bulleted style below.
            if (this.radBtnNumberingList.ToggleState == ToggleState.On && args.ToggleState == ToggleState.On)
            {
                this.radBtnNumberingList.ToggleState = ToggleState.Off;
            }
            // The style applies to the paragraphs under the caret or selection.
            txtDescription.ChangeListStyle(listStyle);
            txtDescription.Focus();
        }

        /// <summary>
        /// Handles the ToggleStateChanged event of the radBtnNumberingList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="Telerik.WinControls.UI.StateChangedEventArgs"/> instance containing the event data.</param>
        private void radBtnNumberingList_ToggleStateChanged(object sender, Telerik.WinControls.UI.StateChangedEventArgs args)
        {
            if (this.radBtnNumberingList.ButtonElement.ButtonFillElement.BackColor != SystemColors.ButtonHighlight)
            {
                this.radBtnNumberingList.ButtonElement.ButtonFillElement.BackColor = SystemColors.ButtonHighlight;
            }
            else
            {
                this.radBtnNumberingList.ButtonElement.ButtonFillElement.BackColor = SystemColors.ControlLight;
            }

            if (stylesInitializing)
            {
                return;
            }
            // Mirrors the bullet handler: On applies Numbered, Off applies None.
            ListStyle listStyle = DefaultListStyles.None;
            if (args.ToggleState == ToggleState.On)
            {
                listStyle = DefaultListStyles.Numbered;
            }
            // Turning numbering on switches bullets off, which runs the bullet handler before the
            // Numbered style is applied here.
            if (this.radBtnBulletList.ToggleState == ToggleState.On && args.ToggleState == ToggleState.On)
            {
                this.radBtnBulletList.ToggleState = ToggleState.Off;
            }
            txtDescription.ChangeListStyle(listStyle);
            txtDescription.Focus();
        }
        #endregion

        #region Hyperlink
        /// <summary>
        /// Handles the Click event of the radBtnInsertHyperlink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void radBtnInsertHyperlink_Click(object sender, EventArgs e)
        {
            // The form receives the editor itself, so it inserts the link into the editor
            // directly.
            AddHyperlinkForm addHyperlinkForm = new AddHyperlinkForm(txtDescription);

            // Focus returns to the editor only when the dialog is not confirmed with OK.
            if (addHyperlinkForm.ShowDialog() != DialogResult.OK)
            {
                txtDescription.Focus();
            }
        }
        #endregion

        #region ItalicStyle
        /// <summary>
        /// Handles the ToggleStateChanged event of the radBtnItalicStyle control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="Telerik.WinControls.UI.StateChangedEventArgs"/> instance containing the event data.</param>
        private void radBtnItalicStyle_ToggleStateChanged(object sender, Telerik.WinControls.UI.StateChangedEventArgs args)
        {
            // Flips the fill color as the other toggles do, even during initialization.
            if (this.radBtnItalicStyle.ButtonElement.ButtonFillElement.BackColor != SystemColors.ButtonHighlight)
            {
                this.radBtnItalicStyle.ButtonElement.ButtonFillElement.BackColor = SystemColors.ButtonHighlight;
            }
            else
            {
                this.radBtnItalicStyle.ButtonElement.ButtonFillElement.BackColor = SystemColors.ControlLight;
            }

            // Skips the document edit when InitializeUI set the state from the current style.
            if (stylesInitializing)
            {
                return;
            }
            // Toggles italic in the editor on every user-driven state change.
            txtDescription.ToggleItalic();
            txtDescription.Focus();
        }
        #endregion

        #region UnderlineStyle
        /// <summary>
        /// Handles the ToggleStateChanged event of the radBtnUnderlineStyle control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="Telerik.WinControls.UI.StateChangedEventArgs"/> instance containing the event data.</param>
        private void radBtnUnderlineStyle_ToggleStateChanged(object sender, Telerik.WinControls.UI.StateChangedEventArgs args)
        {
            // Same color flip as the other style toggles.
            if (this.radBtnUnderlineStyle.ButtonElement.ButtonFillElement.BackColor != SystemColors.ButtonHighlight)
            {
                this.radBtnUnderlineStyle.ButtonElement.ButtonFillElement.BackColor = SystemColors.ButtonHighlight;
            }
            else
            {
                this.radBtnUnderlineStyle.ButtonElement.ButtonFillElement.BackColor = SystemColors.ControlLight;
            }

            if (stylesInitializing)
            {
                return;
            }
            // Toggles underline in the editor on every user-driven state change.
            txtDescription.ToggleUnderline();
            txtDescription.Focus();
        }
        #endregion

        #region Hover

        #region Hover-Bold

        /// <summary>
        /// The designer attaches these MouseHover and MouseLeave handlers; removing one means
        /// removing its subscription in InitializeComponent too.
        /// </summary>
        private void radBtnBoldStyle_MouseHover(object sender, EventArgs e)
        {
        }

        private void radBtnBoldStyle_MouseLeave(object sender, EventArgs e)
        {
        }
        #endregion

        #region Hover-Italic

        private void radBtnItalicStyle_MouseHover(object sender, EventArgs e)
        {
        }

        private void radBtnItalicStyle_MouseLeave(object sender, EventArgs e)
        {
        }
        #endregion

        #region Hover-Underline

        private void radBtnUnderlineStyle_MouseHover(object sender, EventArgs e)
        {
        }

        private void radBtnUnderlineStyle_MouseLeave(object sender, EventArgs e)
        {
        }
        #endregion

        #region Hover-InsertHyperlink
        private void radBtnInsertHyperlink_MouseHover(object sender, EventArgs e)
        {

        }

        private void radBtnInsertHyperlink_MouseLeave(object sender, EventArgs e)
        {
        }
        #endregion

        #region Hover-InsertImage

        private void radBtnInsertImage_MouseHover(object sender, EventArgs e)
        {

        }

        private void radBtnInsertImage_MouseLeave(object sender, EventArgs e)
        {
        }
        #endregion

        #region Hover-RadBtnBulletList

        private void radBtnBulletList_MouseHover(object sender, EventArgs e)
        {
        }

        private void radBtnBulletList_MouseLeave(object sender, EventArgs e)
        {
        }
        #endregion

        #region Hover-RadBtnNumberingList

        private void radBtnNumberingList_MouseHover(object sender, EventArgs e)
        {
        }

        private void radBtnNumberingList_MouseLeave(object sender, EventArgs e)
        {
        }
        #endregion

        #region Hover-DecreaseIndent

        private void radBtnDecreaseIndent_MouseHover(object sender, EventArgs e)
        {
        }

        private void radBtnDecreaseIndent_MouseLeave(object sender, EventArgs e)
        {
        }
        #endregion

        #region Hover-IncreaseIndent

        private void radBtnIncreaseIndent_MouseHover(object sender, EventArgs e)
        {
        }

        private void radBtnIncreaseIndent_MouseLeave(object sender, EventArgs e)
        {
        }
        #endregion

        #endregion

        #region Refresh Info

        /// <summary>
        /// Lets the user reload the discussion on demand, for example to see comments added
        /// elsewhere.
        /// </summary>
        private void radBtnRefresh_Click(object sender, EventArgs e)
        {
            LoadWIAllDiscussionInfo();
        }


        /// <summary>
        /// Attached in the designer to the Refresh button's MouseLeave event.
        /// </summary>
        private void radBtnRefresh_MouseLeave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Attached in the designer to the Refresh button's MouseHover event.
        /// </summary>
        private void radBtnRefresh_MouseHover(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Clears the label and the comment view but leaves the connection and id set; any
        /// exception during clearing is swallowed.
        /// </summary>
        public void SetEmpty()
        {
            try
            {
                lblWorkItemInfo.Text = string.Empty;
                rchtxtAllComments.Document.Selection.SelectAll();
                
                // The delete runs through both the view and the document on the same selection.
                rchtxtAllComments.DocumentView.Delete(false);
                rchtxtAllComments.Document.Delete(false);
            }
            catch
            {
                
            }
        }

        #region Public void
        /// <summary>
        /// Empties the display.
        /// </summary>
        public void EmptyDisplay()
        {
            // After this runs CurrConnection is null, so SetProperties must run before
            // SetWorkItem, whose lookup goes through the connection.
            EVLENO.Utility.LoggingHelper.LogDebug(typeof(DiscussionBoardUC), "EmptyDisplay: Start");
            this.currConnection = null;
            this.workItemId = -1;
            // The control is hidden; SetProperties is what shows it again.
            this.Visible = false;
            this.RefreshRichTextEditorControls();
            EVLENO.Utility.LoggingHelper.LogDebug(typeof(DiscussionBoardUC), "EmptyDisplay: End");
        }

        /// <summary>
        /// Sets the work item.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void SetWorkItem(int id)
        {
            // Needs CurrConnection already set, since the wrapper is looked up through it.
            workItemId = id;
            workItemWrapper = CurrConnection.SelectedTeamProject.GetWorkItemById(WorkItemId);

            // Reuses the Load handler with null arguments to reset the fonts and reload the
            // discussion.
            DiscussionBoardUC_Load(null, null);
        }

        /// <summary>
        /// Sets the properties.
        /// </summary>
        /// <param name="cn">The cn.</param>
        /// <param name="id">The identifier.</param>
        public void SetProperties(ConnectionInfo cn, int id)
        {
            // Switches the panel to a new connection and item without reloading the discussion
            // view.
            EVLENO.Utility.LoggingHelper.LogDebug(typeof(DiscussionBoardUC), "SetProperties: Start");
            // Toggles are reset before the new item is set, so the old item's formatting state
            // does not carry over.
            this.RefreshRichTextEditorControls();
            currConnection = cn;
            workItemId = id;
            // cn must be non-null with a selected team project, or this lookup fails.
            workItemWrapper = CurrConnection.SelectedTeamProject.GetWorkItemById(WorkItemId);
            // Any unsent draft from the previous item is discarded.
            txtDescription.Document.Selection.SelectAll();
            txtDescription.Document.Delete(false);
            // Undoes the hiding done by EmptyDisplay.
            this.Visible = true;

            EVLENO.Utility.LoggingHelper.LogDebug(typeof(DiscussionBoardUC), "SetProperties: End");
        }
        #endregion
    }
}
