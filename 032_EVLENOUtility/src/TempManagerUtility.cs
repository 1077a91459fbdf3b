using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace EVLENO.Utility
{
    /// <summary>
    /// A Static class that provides utility functions for managing temp files used in the application.
    /// </summary>
    public static class TempManagerUtility
    {
        private static string _htmlFilePath;
        /// <summary>
        /// The stack is created lazily through TempResources, so code must use that property and
        /// not this field.
        /// </summary>
        private static Stack<string> _tempResources;
        const bool DeleteTempResources = true;
        private static string _containerDocumentPath;

        /// <summary>
        /// Gets the temporary file resources.
        /// </summary>
        /// <value>The temporary file resources.</value>
        /// <returns>returns the temporary file resources.</returns>
        public static Stack<string> TempResources
        {
            get
            {
                // The stack is created without any lock, so first use from several threads at once
                // could create two stacks.
                return _tempResources ?? (_tempResources = new Stack<string>());
            }
        }

        /// <summary>
        /// Gets the html output file path.
        /// </summary>
        /// <value>Html output file path.</value>
        /// <returns>returns the current html output file path.</returns>
        public static string HtmlFilePath
        {
            get
            {
                // The first read creates and registers a temp file; later reads return the same
                // path, even after ReleaseTemporaryResources has deleted that file.
                return _htmlFilePath ?? (_htmlFilePath = TempManagerUtility.GetTempFileName());
            }
        }

        /// <summary>
        /// Gets the container document path.
        /// </summary>
        /// <value>The container document path.</value>
        /// <returns>returns the current container document path.</returns>
        public static string ContainerDocumentPath
        {
            get
            {
                // Same lazy pattern as HtmlFilePath: one path is fixed for the process on first
                // access.
                return _containerDocumentPath ?? (_containerDocumentPath = TempManagerUtility.GetTempFileName());
            }
        }

        /// <summary>
        /// Releases the temporary resources that has been used in the application.
        /// </summary>
        public static void ReleaseTemporaryResources()
        {
            // Files are deleted in reverse order of creation. Each failed delete is ignored and
            // that path is still popped, so it is not retried.
            while (TempResources.Count > 0)
            {
                try
                {
                    File.Delete(TempResources.Pop());
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Gets the temporary file name.
        /// </summary>
        /// <value>The temporary file path.</value>
        public static string GetTempFileName()
        {
            // Path.GetTempFileName creates an empty file on disk, and it is registered for
            // deletion.
            String fname = System.IO.Path.GetTempFileName();
            TempResources.Push(fname);
            return fname;
        }

        /// <summary>
        /// Gets the temporary file path using the specified extension
        /// </summary>
        /// <param name="extension">extension for the temporary file.</param>
        public static string GetTempFileName(string extension)
        {
            string path = System.IO.Path.GetTempPath();
            // Unlike the overload without arguments, this only builds a name and does not create
            // the file. The extension is appended directly, so it should include its dot, for
            // example ".html", which gives "<guid>.html".
            string fileName = Guid.NewGuid().ToString() + extension;
            string fullPath = Path.Combine(path, fileName);
            TempResources.Push(fullPath);
            return fullPath;
        }

        /// <summary>
        /// Determines whether the specified control value is html.
        /// </summary>
        /// <param name="controlValue">The control value.</param>
        /// <returns>true if the control value is html; otherwise, false.</returns>
        public static bool IsHtml(string controlValue)
        {
            // Any text containing a '<' followed later by a '>' counts as HTML, such as "a<b>c". A
            // null argument makes Regex.IsMatch throw.
            return Regex.IsMatch(controlValue, @"<(.|\n)*?>");
        }
    }


}
