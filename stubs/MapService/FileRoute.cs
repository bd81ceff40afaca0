// Stand-in map service: maps a request path and its query parameters to a file in the data folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace MapService
{
    /// <summary>
    /// A request path (exact, or a prefix when it ends with '/') answered from a file whose relative path is a template:
    /// {name} is the query parameter of that name, {path} is the rest of the path after a prefix, and {&amp;rest} is
    /// every other query parameter (except the ignored ones) as "&amp;name=value" in request order.
    /// Backslashes in values become folder separators; values that climb out of the folder ("..") find no file.
    /// </summary>
    public sealed class FileRoute
    {
        private readonly string path;
        private readonly string fileTemplate;
        private readonly HashSet<string> ignored;

        public FileRoute(string path, string fileTemplate, string contentType, params string[] ignoredParameters)
        {
            this.path = path;
            this.fileTemplate = fileTemplate;
            ContentType = contentType;
            ignored = new HashSet<string>(ignoredParameters);
        }

        public string ContentType { get; }

        public bool Matches(string requestPath)
        {
            return path.EndsWith("/", StringComparison.Ordinal)
                ? requestPath.StartsWith(path, StringComparison.Ordinal) && requestPath.Length > path.Length
                : requestPath == path;
        }

        /// <summary> The file for the request, or null when a parameter the template names is missing. </summary>
        public string FilePath(string requestPath, NameValueCollection query)
        {
            var used = new HashSet<string>(ignored);
            var result = new StringBuilder();
            int restAt = -1;
            int i = 0;
            while (i < fileTemplate.Length)
            {
                int open = fileTemplate.IndexOf('{', i);
                if (open < 0)
                {
                    result.Append(fileTemplate, i, fileTemplate.Length - i);
                    break;
                }

                int close = fileTemplate.IndexOf('}', open);
                result.Append(fileTemplate, i, open - i);
                string name = fileTemplate.Substring(open + 1, close - open - 1);
                i = close + 1;

                if (name == "&rest")
                {
                    restAt = result.Length;
                    continue;
                }

                string value = name == "path" ? Uri.UnescapeDataString(requestPath.Substring(path.Length)) : query[name];
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }

                used.Add(name);
                result.Append(value);
            }

            if (restAt >= 0)
            {
                result.Insert(restAt, string.Concat(query.AllKeys.Where(k => k != null && !used.Contains(k)).Select(k => "&" + k + "=" + query[k])));
            }

            return result.ToString().Replace('\\', '/');
        }
    }
}
