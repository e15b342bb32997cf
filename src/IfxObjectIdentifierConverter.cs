#region Using directives

using System;
using IBM.Data.Tools.Provider.Common;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using IBM.Data.Tools.Utilities.Common;

#endregion

namespace IBM.Data.Tools.Provider.Informix
{
    /// <summary>
    /// Provides database identifier quoting, splitting and building functionality.
    /// </summary>

    public sealed class IfxObjectIdentifierConverter : AdoDotNetObjectIdentifierConverter
    {
        #region Initialization

        public IfxObjectIdentifierConverter(DataConnection connection) : base(connection)
        {
        }        

        #endregion
        
        #region Methods
        /// <summary>
        /// Constructs full name from the name components according to provider specific rules. 
        /// For example, build string might be in the form "name1.name2".
        /// </summary>
        /// <param name="typeName">Object type name, such as "Table", "Column", "Procedure", etc.</param>
        /// <param name="identifierParts">Object name components.</param>
        /// <param name="forDisplay">Selects between display and internal representation.</param>
        /// <returns>The built object name.</returns>
        protected override string BuildString(string typeName, string[] identifierParts, bool forDisplay)
        {
            string result = null;
             
             // Procedure names bypass quoting entirely; every other type goes through the quoting
             // branch below.
             if (String.Compare(typeName, "Procedure") == 0)
             {
                if (forDisplay)
                {
                    // Display form shows only the second part, so callers must pass at least two
                    // parts here or an IndexOutOfRangeException follows.
                    result = identifierParts[1];
                }
                else
                if (identifierParts.Length == 3)
                {
                    // A three-part procedure name records its schema and name in shared static
                    // fields so a later two-part call for the same procedure can rebuild the full
                    // "schema.name".
                    Common.ProviderCommon.SchemaNameHack = identifierParts[0];
                    Common.ProviderCommon.SpNameHack = identifierParts[1];
                    result = identifierParts[0] + "." + identifierParts[1];
                }
                else
                if ((identifierParts.Length == 2) && (String.Compare(identifierParts[0], identifierParts[1], true) == 0))
                {
                    // Matching here is case-sensitive, unlike the comparison above, so a name
                    // differing only in case falls through to returning the part alone.
                    if (identifierParts[0].Equals(Common.ProviderCommon.SchemaNameHack))
                    {
                         result=Common.ProviderCommon.SchemaNameHack + "." + Common.ProviderCommon.SpNameHack;
                    }
                    else
                    if (identifierParts[0].Equals(Common.ProviderCommon.SpNameHack))
                    {
                         result=Common.ProviderCommon.SchemaNameHack + "." + Common.ProviderCommon.SpNameHack;
                    }
                    else
                    {
                       result = identifierParts[0];
                    }
                }
                else
                if ( (identifierParts.Length == 2) && (String.Compare(identifierParts[0], Common.ProviderCommon.SpNameHack, false)==0 ))
                {    
                     result=Common.ProviderCommon.SchemaNameHack + "." + Common.ProviderCommon.SpNameHack;
                }
                else
                if (identifierParts.Length == 2)
                {
                    result=  identifierParts[0]+"."+identifierParts[1];
                }
                else
                {
                    // One part, or more than three, yields just the first part; an empty array
                    // throws IndexOutOfRangeException.
                    result = identifierParts[0];
                }
             }            
            else
            {
                 // A null array returns null; an empty array also returns null because the length
                 // check below is skipped.
                 if (identifierParts == null)
                 {
                     return result;
                 }

                if (identifierParts.Length > 0)
                {
                    // Only the first part is wrapped in double quotes. With a single part, that
                    // quoted name is the result.
                    result="\"" + identifierParts[0] + "\"";

                    // Each pass overwrites the result, so with two or more parts only the last
                    // pass counts: the base class's display string when forDisplay is true, or the
                    // unquoted last part otherwise. For example, parts {"s","t"} built for
                    // internal use give "t", not "s"."t".
                    for (int i = 1 ; i < identifierParts.Length; i++)
                    {
                        if (forDisplay)
                        {
                            result = base.BuildString(typeName, identifierParts, forDisplay);
                        }
                        else
                        {
                            result = identifierParts[i];
                        }
                    }
                }
            }            
            return result;
        }        

        /// <summary>
        /// Formats the part of the full identifier, such as catalog or owner component.
        /// </summary>
        /// <param name="typeName">Object type name, such as "Table", "Column", "Procedure", etc.</param>
        /// <param name="identifierPart">Unformatted identifier part.</param>
        /// <param name="withQuotes">True to include quotes.</param>
        /// <returns>Formatted identifier part.</returns>
        protected override string FormatPart(string typeName, object identifierPart, bool withQuotes)
        {
             string parsedPart = String.Empty;

            try
            {
                    // Quoting uses the server-specific formatter, while the unquoted form is left
                    // to the base converter.
                    if (withQuotes)
                    {
                         parsedPart = SQLIdentifierFormatter.FormatModelIdentifierIDS(identifierPart.ToString());
                    }                    
          
                    else
                    {
                        parsedPart = base.FormatPart(typeName, identifierPart, withQuotes);
                    }

              return parsedPart;
            }
            catch (Exception e)
            {
                // Rethrowing with "throw e" resets the stack trace to this method.
                throw e;
            }
        }
        

        /// <summary>
        /// Splits the identifier into identifier parts - catalog, owner name, and the object itself.
        /// </summary>
        /// <param name="typeName">Object type, such as "Table", "Column", "View", "User", "Role", "Database", etc.</param>
        /// <param name="identifier">Unformatted identifier.</param>
        /// <returns>An array of the identifier parts.</returns>
        protected override string[] SplitIntoParts(string typeName, string identifier)
        {
            return base.SplitIntoParts(typeName, identifier);
        }

        /// <summary>
        /// Builds a string from the name components.
        /// </summary>
        /// <param name="typeName">Object type, such as "Table", "Column", "View", "User", "Role", "Database", etc.</param>
        /// <param name="identifier">Object name components.</param>
        /// <param name="format">Selects display or internal representation.</param>
        /// <returns>Built string.</returns>
        public string ConvertToString(
                        string typeName, 
                        object[] identifier, 
                        DataObjectIdentifierFormat format)
        {
            string name = null;

            try
            {
                name = base.ConvertToString(typeName, identifier, format);  
            }
            catch (Exception e)
            {
                throw e;
            }            

            return name;
          }       

        
        /// <summary>
        /// Unquotes the identifier part.
        /// </summary>
        /// <param name="identifierPart">Identifier part to unquote.</param>
        /// <returns>Unquoted identifier part.</returns>
        protected override object UnformatPart(string typeName, string identifierPart)
        {
          // Quotes are removed with the server-specific rule, so parts split from quoted names
          // come back in the form this formatter produces.
          return SQLIdentifierFormatter.ParseUserIdentifier(identifierPart, FormatFlags.RemoveQuotingINF);
       
        }
        #endregion

}
    
    
}
