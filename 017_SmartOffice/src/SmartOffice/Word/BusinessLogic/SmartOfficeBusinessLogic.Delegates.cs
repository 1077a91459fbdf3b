namespace SmartOffice.Word.BusinessLogic
{
    public partial class SmartOfficeBusinessLogic
    {
        /// <summary>
        /// Shows or hides the publish and refresh buttons.
        /// </summary>
        public delegate void ShowHidePublishRefreshButtons(bool isShow);

        /// <summary>
        /// Gets the WordML of a content control by its id.
        /// </summary>
        public delegate string DlgWordlMlGetter(string controlId);
    }
}
