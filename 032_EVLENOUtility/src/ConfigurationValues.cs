namespace EVLENO.Utility
{
    /// <summary>
    /// The appSettings keys the add-in reads; each name is the key.
    /// </summary>
    public enum ConfigurationValues
    {
        /// <summary>
        /// Renaming a member changes the key that is looked up. Keep names as they stand, including
        /// their casing and digits.
        /// </summary>
        AllowSuggestiveTyping,
        DeepMergeDocument,
        DoProductUpgradeValidation,
        EnableDataXmlGeneration,
        EnableLicenseValidation,
        EnableLocalXMLImportAndIsAutoTag,
        FixBackwardCompatibility1913,
        GetLocalContextMenuPageSize,
        HasRichTextControlSupport,
        HelpLocation,
        IsExternalSchemasEnabled,
        IsHyperLinkEnabledForKILLSData,
        IsSDOSelected,
        KeepControlsBinding,
        LoadWorkitemOnOpenDocument,
        MaximumWI,
        PrgAnimatedControl,
        QuarkWordMLPublish,
        RegressionEnabled,
        SMARTOFFICE_VALIDATE_REGISTRYPATH,
        ServiceHostMemoryUsage,
        UpdateProcessTemplate,
        UseCustomXmlPartMapping,
        UseNewEngine,
        UseWordMlOptimization,
        WorkItemUploadCheck
    }
}
