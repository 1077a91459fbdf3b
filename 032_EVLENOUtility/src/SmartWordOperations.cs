namespace EVLENO.Utility
{
    /// <summary>
    /// The user operations whose usage LoggingHelper.TelemeteryLogOperationEnd records.
    /// </summary>
    public enum SmartWordOperations
    {
        AutoTagButtonClick,
        BtnConvertToTextClick,
        ConnectToTfs,
        CreateSelectionBasedSmartPart,
        CreateSmartPart,
        EnableRibbonForExistingDoc,
        ExecForPublish,
        ExternalInvocator_ExecuteQuery,
        ExternalInvocator_GetWorkItem,
        ExternalInvocator_RefreshDocument,
        Feedback,
        FrownFeedBackButtonClick,
        LoadProcessTemplateFromServer,
        Mapping,
        MethodIndent,
        MethodOutdent,
        ModifySynement,
        Publish,
        PublishComment,
        PublishSelection,
        QueryResults,
        RefreshDocument,
        RefreshSelectedTemplate,
        SW_LoadProcessTemplate,
        SW_TeamProjectConnection_SOL,
        ShowDiscussionBoard,
        ShowDoc,
        SmartpartInsert,
        SmileFeedBackButtonClick,
        WordShowAllLinks
    }

    /// <summary>
    /// Marker values of ContentControlRepository.CachedRange: RibbonButton means no range is cached.
    /// </summary>
    public enum RepositoryMaintain
    {
        RibbonButton = -1
    }

    /// <summary>
    /// Word's major version numbers, compared with the int office version.
    /// </summary>
    public enum OfficeVersion
    {
        Ver14 = 14
    }
}
