using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Spring.Context;
using Spring.Context.Support;

namespace NTemplate
{
    /// <summary>
    /// Class that represents the Templating Engine.
    /// </summary>
    public class Engine
    {
        #region Private Fields
        private const string ObjectNameAttribute = "objectName";
        private const string NameAttribute = "name";
        private const string TemplateTagName = "template";
        private const string TemplatesTag = "templates";
        private const string ParamAttribute = "param";
        private const string ValueAttribute = "value";

        #endregion

        #region Static Fields

        private static readonly IApplicationContext Context;

        #endregion

        #region Constructor

        static Engine()
        {
            Context = ContextRegistry.GetContext();
        }

        #endregion

        #region API

        /// <summary>
        /// Get a collection of templates that are relevant for the given datacontext, based on the template definition and the type defined.
        /// </summary>
        /// <typeparam name="T">The datatype that the datacontext must be.</typeparam>
        /// <typeparam name="TT">The return type of the applied template.</typeparam>
        /// <param name="templates">The collection of <see cref="ITemplate"/> definitions.</param>
        /// <param name="datacontext">The datacontext to check for.</param>
        /// <returns>A collection of <see cref="ITemplate"/> definitions that are applicable to the given datacontext.</returns>
        public static IEnumerable<ITemplate<T, TT>> GetApplicableTemplates<T, TT>(IEnumerable<ITemplate<T, TT>> templates, T datacontext)
        {
            // Null and non-applicable templates are left out; the rest keep their order.
            // Evaluation is deferred until enumeration.
            return templates.Where(
                template => template != null && template.IsApplicable(datacontext));
        }

        /// <summary>
        /// Get a collection of templates that are relevant for the given datacontext, based on the template definition and the type defined.
        /// </summary>
        /// <typeparam name="T">The datatype that the datacontext must be.</typeparam>
        /// <typeparam name="TT">The return type of the applied template.</typeparam>
        /// <param name="templates">The collection of <see cref="ITemplate"/> definitions.</param>
        /// <param name="datacontext">The datacontext to check for.</param>
        /// <returns>A collection of <see cref="ITemplate"/> definitions that are applicable to the given datacontext.</returns>
        public static IEnumerable<ITemplate<T, TT>> GetMatchApplicableTemplates<T, TT>(IEnumerable<ITemplate<T, TT>> templates,
                                                                                    T datacontext)
        {
            // Same shape as the method above, but it tests IsMatchApplicable; non-matching entries
            // are left out.
            return templates.Where(
                template => template != null && template.IsMatchApplicable(datacontext));
        }

        /// <summary>
        /// Get all applicable templates from the given template file for the given datacontext type.
        /// </summary>
        /// <typeparam name="T">The type of datacontext to use the template definition file for.</typeparam>
        /// <typeparam name="TT">The return type of the applied template.</typeparam>
        /// <param name="path">The path to the xml template file.</param>
        /// <param name="datacontext">The datacontext to check for.</param>
        /// <returns>A collection of <see cref="ITemplate"/> definitions that are applicable to the given datacontext.</returns>
        public static IEnumerable<ITemplate<T, TT>> GetApplicableTemplates<T, TT>(string path, T datacontext)
        {
            // Null entries from loading are guarded here. A null result from LoadTemplates (no
            // "templates" root) throws when Where is called.
            return LoadTemplates<T, TT>(path).Where(template => template != null && template.IsApplicable(datacontext));
        }

        /// <summary>
        /// Get all applicable templates from the given template stream for the given datacontext type.
        /// </summary>
        /// <typeparam name="T">The type of datacontext to use the template definition file for.</typeparam>
        /// <typeparam name="TT">The return type of the applied template.</typeparam>
        /// <param name="stream">The stream to the xml template file.</param>
        /// <param name="datacontext">The datacontext to check for.</param>
        /// <returns>A collection of <see cref="ITemplate"/> definitions that are applicable to the given datacontext.</returns>
        public static IEnumerable<ITemplate<T, TT>> GetApplicableTemplates<T, TT>(Stream stream, T datacontext)
        {
            // Unlike the path overload, there is no null check here, so a null template entry
            // would throw on enumeration.
            return LoadTemplates<T, TT>(stream).Where(template => template.IsApplicable(datacontext));
        }

        /// <summary>
        /// Get all applicable templates from the given template xmldocument for the given datacontext type.
        /// </summary>
        /// <typeparam name="T">The type of datacontext to use the template definition file for.</typeparam>
        /// <typeparam name="TT">The return type of the applied template.</typeparam>
        /// <param name="xmlNode">The xml document containing the template definitions.</param>
        /// <param name="datacontext">The datacontext to check for.</param>
        /// <returns>A collection of <see cref="ITemplate"/> definitions that are applicable to the given datacontext.</returns>
        public static IEnumerable<ITemplate<T, TT>> GetApplicableTemplates<T, TT>(XmlNode xmlNode, T datacontext)
        {
            return LoadTemplates<T, TT>(xmlNode).Where(template => template.IsApplicable(datacontext));
        }

        /// <summary>
        /// Get all applicable templates from the given template xmldocument for the given datacontext type.
        /// </summary>
        /// <typeparam name="T">The type of datacontext to use the template definition file for.</typeparam>
        /// <typeparam name="TT">The return type of the applied template.</typeparam>
        /// <param name="xmlNode">The document containing the template definitions.</param>
        /// <param name="datacontext">The datacontext to check for.</param>
        /// <returns>A collection of <see cref="ITemplate"/> definitions that are applicable to the given datacontext.</returns>
        public static IEnumerable<ITemplate<T, TT>> GetApplicableTemplates<T, TT>(XContainer xmlNode, T datacontext)
        {
            return LoadTemplates<T, TT>(xmlNode).Where(template => template.IsApplicable(datacontext));
        }

        /// <summary>
        /// Create the collection of <see cref="ITemplate"/>s from the given template file.
        /// </summary>
        /// <param name="path">The path to the xml template file.</param>
        /// <returns>Returns a collection of <see cref="ITemplate"/> definitions.</returns>
        public static IEnumerable<ITemplate<T, TT>> LoadTemplates<T, TT>(string path)
        {
            // The whole document is read by XDocument.Load before the stream is disposed, and the
            // returned list is already built, so disposing here does not cut off the result.
            using (var stream = File.OpenRead(path))
            {
                return LoadTemplates<T, TT>(stream);
            }
        }

        /// <summary>
        /// Creates the collection of <see cref="ITemplate"/>s from the given template file within the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly to read the file from.</param>
        /// <param name="resourceFilePath">The relative path to the resource file within the assembly.</param>
        /// <returns>Returns a collection of <see cref="ITemplate"/> definitions.</returns>
        public static IEnumerable<ITemplate<T, TT>> LoadTemplates<T, TT>(Assembly assembly, string resourceFilePath)
        {
            var stream = assembly.GetManifestResourceStream(resourceFilePath);
            // A missing resource gives null instead of an exception. The resource stream is left
            // open after loading.
            return stream == null ? null : LoadTemplates<T, TT>(stream);
        }

        /// <summary>
        /// Create the collection of <see cref="ITemplate"/>s from the given template file.
        /// </summary>
        /// <param name="templateFileStream">The stream to the xml template file.</param>
        /// <returns>Returns a collection of <see cref="ITemplate"/> definitions.</returns>
        public static IEnumerable<ITemplate<T, TT>> LoadTemplates<T, TT>(Stream templateFileStream)
        {
            return LoadTemplates<T, TT>(XDocument.Load(templateFileStream));
        }

        /// <summary>
        /// Create the collection of <see cref="ITemplate"/>s from the given template document.
        /// </summary>
        /// <param name="templateDocument">The instance of the template xml document.</param>
        /// <returns>Returns a collection of <see cref="ITemplate"/> definitions.</returns>
        public static IEnumerable<ITemplate<T, TT>> LoadTemplates<T, TT>(XmlNode templateDocument)
        {
            // XmlNodeReader lets the same LINQ to XML path handle an XmlNode or an XmlDocument.
            return LoadTemplates<T, TT>(XDocument.Load(new XmlNodeReader(templateDocument)));
        }

        /// <summary>
        /// Create the collection of <see cref="ITemplate"/>s from the given template document.
        /// </summary>
        /// <param name="templateDocument">The instance of the template xml document.</param>
        /// <returns>Returns a collection of <see cref="ITemplate"/> definitions.</returns>
        public static IEnumerable<ITemplate<T, TT>> LoadTemplates<T, TT>(XContainer templateDocument)
        {
            // Only a direct child named "templates" is used; if it is absent, the result is null
            // rather than empty.
            var templatesNode = templateDocument.Element(TemplatesTag);
            return CreateTemplateStructure<T, TT>(templatesNode);
        }

        #endregion

        #region Private methods

        private static IEnumerable<ITemplate<T, TT>> CreateTemplateStructure<T, TT>(XContainer templateDocument)
        {
            // A null container means there is no "templates" root, and this is reached only from
            // LoadTemplates.
            if (templateDocument == null)
                return null;

            List<ITemplate<T, TT>> templates = null;
            foreach (XElement templateNode in templateDocument.Elements())
            {
                // The list is created on the first child element of any kind. So a node with no
                // child elements gives null, while a node with only param children gives an empty
                // list. Children of leaf templates are therefore null.
                if (templates == null)
                    templates = new List<ITemplate<T, TT>>();
                if (templateNode.Name != TemplateTagName)
                    continue;
                
                // Both objectName and name must be present, or the element is skipped without an
                // error.
                XAttribute templateObjectAttribute = templateNode.Attributes().FirstOrDefault(xatt => xatt.Name == ObjectNameAttribute);
                if (templateObjectAttribute == null)
                    continue;
                XAttribute templateNameAttribute = templateNode.Attributes().FirstOrDefault(xatt => xatt.Name == NameAttribute);
                if (templateNameAttribute == null)
                    continue;

                // Each template is a new object taken from the Spring context by object name; an
                // unknown name throws from the container and stops the whole load.
                var ob = Context.CreateObject(templateObjectAttribute.Value, null, null);

                var t = ob as ITemplate<T, TT>;
                // Objects that do not implement ITemplate for these exact T and TT are skipped.
                if (t == null)
                    continue;
                // Create param dictionary
                CreateParameters<T, TT>(templateNode, t);

                // Recursion over this template element picks up nested template elements as
                // children. Param elements are ignored at this level because they are not named
                // "template".
                var childTemplates = CreateTemplateStructure<T, TT>(templateNode);
                // Name and Children are set after parameters, so a template's SetParamValue
                // override cannot rely on them yet.
                t.Name = templateNameAttribute.Value;
                t.Children = childTemplates;
                templates.Add(t);
            }
            return templates;
        }

        private static void CreateParameters<T, TT>(XElement templateNode, ITemplate<T, TT> template)
        {
            // The match is on local name, so "param" elements in any namespace count, unlike the
            // template and attribute checks, which compare full names.
            var templateParams = templateNode.Elements().ToList().FindAll(elem => elem.Name.LocalName == ParamAttribute);
            templateParams.ForEach(templateParam =>
            {
                var paramNameAttrib = templateParam.Attributes().FirstOrDefault(attr => attr.Name.LocalName == NameAttribute);
                var paramLength = templateParam.Attributes().FirstOrDefault(attr => attr.Name.LocalName == ValueAttribute);
                // A param without a name attribute is dropped. A missing value attribute gives an
                // empty string.
                if (paramNameAttrib == null)
                    return;
                var value = paramLength == null ? string.Empty : paramLength.Value;
                // The value is passed twice: in the parameter and as the separate argument.
                // BaseTemplate stores only the argument.
                var opP = new SingleValueParameter(paramNameAttrib.Value, value);
                template.SetParamValue(opP, value);
            });
        }
        #endregion
    }
}
