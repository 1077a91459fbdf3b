using System.Linq;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;

namespace TalleFen
{
    /// <summary>
    /// Moves a document onto a new work item schema: the repository takes the new schema and every smart part is
    /// bound to the new schema's element of its own path.
    /// </summary>
    public class BaseSchemaUpdateBusinessLogic
    {
        private readonly BaseSmartWordAddin _smartWordAddin;
        private readonly ContentControlRepository _repository;

        public delegate void ProgressUpdate(string message);

        /// <summary>
        /// Reports each step of the update.
        /// </summary>
        public event ProgressUpdate UpdateProgressbar;

        public BaseSchemaUpdateBusinessLogic(BaseSmartWordAddin smartWordAddin, ContentControlRepository repository)
        {
            _smartWordAddin = smartWordAddin;
            _repository = repository;
        }

        /// <summary>
        /// The name of the process template the new schema comes from.
        /// </summary>
        public string ProcessTemplateName { get; set; }

        /// <summary>
        /// Puts the new schema into the repository and the document (in place of its schema part) and binds the
        /// smart parts to it; the document is marked changed so the new schema is saved with it.
        /// </summary>
        public void ReplaceSchema(Schema newSchema, bool updateProcessTemplateFlag)
        {
            if (_repository == null || newSchema == null)
                return;
            UpdateProgressbar?.Invoke(updateProcessTemplateFlag
                ? "updating the document to process template " + ProcessTemplateName + "."
                : "updating the document schema.");
            _repository.EvlenoSchema = newSchema;
            UpdateElementsAndTags(_repository, newSchema);
            if (_smartWordAddin.ActiveDocument != null)
            {
                _smartWordAddin.ActiveDocument.EmbedUniqueXml(newSchema.GetSchemaXml(), DocumentUtility.XmlSchema, DocumentUtility.XmlSchema);
                _smartWordAddin.ActiveDocument.Saved = false;
            }
        }

        /// <summary>
        /// Binds each smart part of the repository to the schema's element of its path.
        /// </summary>
        public void UpdateElementsAndTags(ContentControlRepository repository, Schema schema)
        {
            if (repository == null || schema == null)
                return;
            UpdateProgressbar?.Invoke("updating smart parts.");
            DocumentHelper.SetElementOfBaseContentControls(repository.BaseContentControls.ToList(), schema, _smartWordAddin);
        }
    }
}
