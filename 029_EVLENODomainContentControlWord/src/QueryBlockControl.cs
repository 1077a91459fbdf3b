/*
 * Tracks one Word content control that holds the output of a query block and keeps the QueryBlock
 * model in step with it. The constructor copies name, type, hierarchy and flags from the block and
 * sets a refresh prompt as placeholder text; for a new block it also writes the name into the
 * control's title. QueryString and QueryPath write through to the block. RefreshContents rebuilds
 * the list of repository controls that lie inside the gallery range, matching them by ID. The
 * range helpers and ClearContents work on the live Word range, log COM failures, and return -1 for
 * positions that cannot be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;

namespace EVLENO.Domain.ContentControl.Word
{
    public class QueryBlockControl
    {
        /// <summary>
        /// Created on first use by BaseContentControls, and replaced as a whole by
        /// PopulateBaseControls.
        /// </summary>
        private List<BaseContentControl> _baseContentControls;
        private ContentControlRepository _repository;
        private Microsoft.Office.Interop.Word.ContentControl _galleryControl;
        private QueryBlock _queryBlock;
        private string _queryPath;
        public QueryBlockControl(QueryBlock queryBlock, ContentControlRepository repository, Microsoft.Office.Interop.Word.ContentControl galleryControl, bool isNew = false)
        {
            Id = galleryControl.ID;
            _repository = repository;
            _galleryControl = galleryControl;

            _queryBlock = queryBlock;
            QueryName = queryBlock.Name;
            QueryType = queryBlock.QueryType;
            QueryPath = queryBlock.QueryHierarchy;
            IsReadOnlyProcess = queryBlock.IsReadOnlyProcess;
            FilterTeamDefaultValues = queryBlock.FilterTeamDefaultValues;
            try
            {
                galleryControl.SetPlaceholderText(null, null, "Press refresh to get result");
            }
            catch (Exception)   // deliberating catching all exception because, its just a placeholder text to display, its not critical to the the basic functionality.
            {
                // ignored
            }
            if (isNew)
            {
                // Before Office version 15 the title is cut to its first 64 characters, so a
                // 70-character name becomes 64 characters; shorter names are used unchanged.
                if (_repository.OfficeVersion < 15 && QueryName.Length >= 64)
                {
                    string capValue = QueryName.Substring(0, 64);
                    galleryControl.Title = capValue;
                }
                else
                {
                    galleryControl.Title = QueryName;
                }
            }
        }

        public string Id { get; private set; }

        public string QueryString
        {
            get { return _queryBlock.Query; }
            set { _queryBlock.Query = value; }
        }


        public string QueryName { get; private set; }

        public string QueryPath
        {
            get
            {
                // The block's hierarchy is cached on the first read whenever the cached path is
                // null or empty.
                if (string.IsNullOrEmpty(_queryPath))
                    _queryPath = _queryBlock.QueryHierarchy;
                return _queryPath;
            }
            set
            {
                _queryPath = value;
                _queryBlock.QueryHierarchy = _queryPath;
            }
        }


        public string QueryType { get; set; }

        public bool IsReadOnlyProcess { get; private set; }

        public bool FilterTeamDefaultValues { get; private set; }

        public List<BaseContentControl> BaseContentControls
        {
            get { return _baseContentControls ?? (_baseContentControls = new List<BaseContentControl>()); }
        }


        public Microsoft.Office.Interop.Word.ContentControl GalleryControl
        {
            get { return _galleryControl; }
            set { _galleryControl = value; }
        }


        /* current validation based on ID and Title check. */
        public bool IsDeleted
        {
            get
            {
                bool isDeleted = false;
                // Reading ID and Title from a control that was removed from the document throws,
                // and that exception is taken as deletion; the values read are not used.
                try
                {
                    var id = _galleryControl.ID;
                    var title = _galleryControl.Title;
                }
                catch (Exception)
                {
                    isDeleted = true;
                }
                catch
                {
                    // catch any others exception, most likly there is NO possibility other than above exception.
                }

                return isDeleted;
            }
        }

        private void PopulateBaseControls()
        {
            if ((_repository == null) || (_galleryControl == null))
                return;

            // The children are copied into a list once, so the Exists lookup reads them from
            // memory instead of going back to the COM collection.
            var childControls = _galleryControl.Range.ContentControls.Cast<Microsoft.Office.Interop.Word.ContentControl>().ToList();
            // Keeps every repository control whose Id equals a child's ID, in repository order; a
            // control that is not in the repository is left out.
            var values = _repository.BaseContentControls.FindAll(baseCc => childControls.Exists(childCc => childCc.ID == baseCc.Id));
            _baseContentControls = values;
        }

        public void RefreshContents()
        {
            PopulateBaseControls();
        }

        public int GetEndRange()
        {
            var endRange = -1;
            try
            {
                // The result is two less than the range end, so an end of 120 gives 118; if the
                // range cannot be read the error is logged and -1 is returned.
                endRange = _galleryControl.Range.End - 2;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            return endRange;
        }

        /// <summary>
        /// Gets the end of the gallery control range but attempting to remove the placeholder text first.
        /// </summary>
        /// <returns>End of range as an int</returns>
        public int GetEndRangeWithOutPlaceHolder()
        {
            var endRange = -1;
            try
            {
                // Inserting a paragraph takes the control out of placeholder state before the end
                // is read, so this getter changes the document.
                if (_galleryControl.ShowingPlaceholderText)
                {
                    _galleryControl.Range.InsertParagraph();
                }
                endRange = _galleryControl.Range.End - 2;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            return endRange;
        }

        public int GetStartRange()
        {
            var startRange = -1;
            try
            {
                // Returns -1 after logging if the control's range cannot be read, for example once
                // the control has been deleted.
                startRange = _galleryControl.Range.Start;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            return startRange;
        }

        public bool ShowingPlaceHolder
        {
            get { return _galleryControl.ShowingPlaceholderText; }
        }

        public void ClearContents()
        {
            try
            {
                // Deletion works through the selection: the range is selected so that
                // TypeBackspace removes it, and this only happens when the range is non-empty and
                // is not showing placeholder text.
                _galleryControl.Range.Select();
                try
                {
                    if (_galleryControl.Range.Start != _galleryControl.Range.End && (!_galleryControl.ShowingPlaceholderText))
                        _galleryControl.Application.Selection.TypeBackspace();

                    // Numbering on the first paragraph is removed before the general formatting
                    // pass.
                    _galleryControl.Range.Paragraphs.First.Range.ListFormat.RemoveNumbers();
                    ClearParagraphFormatting(_galleryControl.Range);
                }
                catch (Exception e)
                {
                    LoggingHelper.LogException(GetType(), e);
                }
                // The tracked child list is cleared even when the inner Word edits failed, but not
                // when selecting the range threw.
                BaseContentControls.Clear();
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
        }

        public static void ClearParagraphFormatting(Microsoft.Office.Interop.Word.Range range)
        {
            try
            {
                // A range that still holds nested content controls is left alone, unless its text
                // is only a single paragraph mark.
                if (range.Text != "\r" && range.ContentControls.Count > 0) return;

                range.Text = string.Empty;
                foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in range.Paragraphs)
                {
                    // Each paragraph is selected because ClearFormatting acts on the selection;
                    // any paragraph that is still in a list afterwards gets the default bullet.
                    paragraph.Range.Select();
                    paragraph.Range.Application.Selection.ClearFormatting();
                    if (paragraph.Range.ListFormat.ListType != Microsoft.Office.Interop.Word.WdListType.wdListNoNumbering)
                        paragraph.Range.ListFormat.ApplyBulletDefault();
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(typeof(QueryBlockControl), e);
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
                // ignored
            }
        }

    }
}
