// Stand-in for the IDE's data-tools types: the ADO.NET identifier converter, with the two public
// calls through which the IDE reaches a provider's overrides, and plain defaults for those.
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public class AdoDotNetObjectIdentifierConverter
    {
        public AdoDotNetObjectIdentifierConverter(DataConnection connection)
        {
        }

        public string ConvertToString(string typeName, object[] identifier, DataObjectIdentifierFormat format)
        {
            bool withQuotes = (format & DataObjectIdentifierFormat.WithQuotes) != 0;
            string[] parts = Array.ConvertAll(identifier, part => FormatPart(typeName, part, withQuotes));
            return BuildString(typeName, parts, (format & DataObjectIdentifierFormat.ForDisplay) != 0);
        }

        public object[] ConvertToIdentifier(string typeName, string identifier)
        {
            return Array.ConvertAll(SplitIntoParts(typeName, identifier), part => UnformatPart(typeName, part));
        }

        protected virtual string BuildString(string typeName, string[] identifierParts, bool forDisplay)
        {
            return String.Join(".", identifierParts);
        }

        protected virtual string FormatPart(string typeName, object identifierPart, bool withQuotes)
        {
            string text = identifierPart == null ? "" : identifierPart.ToString();
            return withQuotes ? "\"" + text + "\"" : text;
        }

        /// <summary>
        /// Splits at the dots that stand outside double quotes.
        /// </summary>
        protected virtual string[] SplitIntoParts(string typeName, string identifier)
        {
            List<string> parts = new List<string>();
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < identifier.Length; i++)
            {
                if (identifier[i] == '"')
                    quoted = !quoted;
                else if (identifier[i] == '.' && !quoted)
                {
                    parts.Add(identifier.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(identifier.Substring(start));
            return parts.ToArray();
        }

        protected virtual object UnformatPart(string typeName, string identifierPart)
        {
            if (identifierPart.Length > 1 && identifierPart.StartsWith("\"") && identifierPart.EndsWith("\""))
                return identifierPart.Substring(1, identifierPart.Length - 2);
            return identifierPart;
        }
    }
}
