/*
 * Builds the Informix catalog queries that describe functions for the VSFunc layer: a summary
 * list, per-parameter details and table-function columns. GetDbObject asks
 * RoutineIfx.BuildRoutineTable, with the 'f' kind, for the text of its FROM source, then aliases
 * the columns to the names the base class reads. Every detail path goes through BuildSqlStmt,
 * which gets its FROM source from RoutineIfx.BuildRoutineDetailsTable and appends a WHERE
 * condition. The two customize overrides run the base customization first, then add any expected
 * column the result lacks and fill it with empty strings.
 */
using System;
using System.Data;
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.Provider.Common;

namespace IBM.Data.Tools.Provider.Informix
{
	public class FunctionIfx : VSFunc
	{
		public FunctionIfx(VSConnection vsConnection) : base(vsConnection){}

		public override VSCommand GetSourceSQL(string owner, string uniqueName)
		{			
			// The condition 1 = 1 is never false, so 1 = 0 never matches: callers get an empty
			// result with one empty-string column, and no source text is fetched.
			return base.GetSQLCommand("select '' from sysroutines where 1 = 0");
		}
      		
		////////////////////////////////////////////////////////////// 
		// Summary object query
		////////////////////////////////////////////////////////////// 
		public override VSCommand GetDbObject()
		{			
			string filter = null;

			// The out value is FROM-clause text and is pasted after "from" exactly as returned.
			RoutineIfx.BuildRoutineTable(DbConnection, 'f', out filter);

			// TYPE, FENCED, NULLCALL and CONTAINS_SQL are constant empty strings, and CLASS and
			// JAR_ID both take externalname; "order by 2, 1" sorts by FUNCNAME, then FUNCSCHEMA.
			string cmdText = "select \n" +
				"    owner as \"FUNCSCHEMA\", \n" +
				"    procname as \"FUNCNAME\", \n" +
				"    specificname as \"SPECIFICNAME\", \n" +
				"    owner as \"DEFINER\", \n" +
				"    mode as \"ORIGIN\", \n" +
				"    '' as \"TYPE\", \n" +
				"    numargs as \"PARM_COUNT\", \n" +
				"    '' as  \"FENCED\", \n" +
				"    '' as  \"NULLCALL\", \n" +
				"    '' as \"CONTAINS_SQL\", \n" +
				"    langname as \"LANGUAGE\", \n" +
				"    externalname as \"CLASS\", \n" +
				"    externalname as \"JAR_ID\", \n" + 
				"    documentation as \"REMARKS\", \n" +
				"    paramstyle as \"PARM_STYLE\", \n" +
				"    numRetCols as \"RESULT_COLS\" \n" +
				"from  \n    " + filter +
                "\norder by 2, 1";
			return GetSQLCommand(cmdText);
		}

		////////////////////////////////////////////////////////////// 
		// GetDbObjectDetails
		////////////////////////////////////////////////////////////// 
		public override VSCommand GetDbObjectDetails()
		{
			string filter = null;
			if ( Filter != null)
			{
				// The filter is built over the FUNCSCHEMA and FUNCNAME names and becomes the WHERE
				// condition inside BuildSqlStmt.
				filter = Filter.GetFilterString("FUNCSCHEMA",
					"FUNCNAME");
			}
			// When no Filter is set, BuildSqlStmt receives null and every routine is taken.
			return GetSQLCommand(BuildSqlStmt(filter));
		}


		/// <summary>
		/// The condition is passed to BuildRoutineDetailsTable and is also placed after WHERE in
		/// the outer query.
		/// </summary>
		private string BuildSqlStmt(string detailsFilterString)
		{
			// A null or empty condition becomes 1 = 1 so the trailing WHERE stays complete and
			// keeps every row.
			if ( String.IsNullOrEmpty(detailsFilterString))
				detailsFilterString = " 1 = 1 \n";

			string filter = null;

			RoutineIfx.BuildRoutineDetailsTable(DbConnection, detailsFilterString, out filter);
			string cmdText = "SELECT " +
				"    owner as \"FUNCSCHEMA\", \n" +
				"    procname as \"FUNCNAME\", \n" +
				"    specificname as \"SPECIFICNAME\", \n" +
				"    parmname as \"PARMNAME\", \n" +
				"    typename as \"TYPENAME\", \n" +
				"    xtdtypes_owner AS \"UDSCHEMA\", \n" +
				"    xtdtypes_name as \"SOURCETYPE\", \n" +
				"    direction as \"ROWTYPE\", \n" +
				"    length as \"LENGTH\", \n" +
				"    scale as \"SCALE\", \n" +
				"    as_locator as \"AS_LOCATOR\", \n" +
				"    0 as \"CODEPAGE\" FROM \n" +
				"        " + filter + "\n" +
				"where " + detailsFilterString;
			return cmdText;
		}


		public override VSCommand GetDbObjectDetails(string schemaName, string uniqueName)
		{
			// Null or empty names are written to both trace channels and then rejected with
			// ArgumentException.
			if ((schemaName == null) || (uniqueName == null) ||
				(schemaName.Length == 0) || (uniqueName.Length == 0))
			{
				VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.PROVIDER).TraceError, "ArgumentException: GetDbObjectDetails");
				VsaiDB2Trace.FncData(VsaiDB2TraceId.Id214_FunctionIfx_GetDbObjectDetails,
					TraceStatus.Error, "ArgumentException: GetDbObjectDetails");
				throw new ArgumentException("GetDbObjectDetails");
			}

			// Single quotes are doubled to keep each value inside its SQL literal, so O'Neil
			// becomes O''Neil; trailing blanks are trimmed from the owner, and the name is matched
			// against specificname, or against procname when specificname is null.
			string filterString =
				"    trim(trailing ' ' from owner) = '" + schemaName.Replace("'", "''") +
				"' \n    and trim(trailing ' ' from nvl(specificname, procname)) = '" +
				uniqueName.Replace("'", "''") + "' \n";

			return GetSQLCommand(BuildSqlStmt(filterString));
		}

		////////////////////////////////////////////////////////////// 
		// GetTableFunctionColumns
		////////////////////////////////////////////////////////////// 
		public override VSCommand GetTableFunctionColumns(string schemaName, string uniqueName)
		{
			if ((schemaName == null) || (uniqueName == null) ||
				(schemaName.Length == 0) || (uniqueName.Length == 0))
			{
				VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.PROVIDER).TraceError, "ArgumentException: GetTableFunctionColumns");
				VsaiDB2Trace.FncData(VsaiDB2TraceId.Id215_FunctionIfx_GetTableFunctionColumns,
					TraceStatus.Error, "ArgumentException: GetTableFunctionColumns");
				throw new ArgumentException("GetTableFunctionColumns");
			}

			// 0 = 1 matches no row, so this returns an empty details result; the arguments are
			// only validated.
			string filterString =
				" 0 = 1";

			return GetSQLCommand(BuildSqlStmt(filterString));
		}


		/// <summary>
		/// After the base customization, CLASS, JAR_ID and REMARKS are each added only when
		/// missing, with every existing row set to "", so readers always find these columns filled.
		/// </summary>
		protected override void customizeVSDataTable(ref DataTable dt)
		{
			if (dt == null)
				throw new ArgumentException("customizeVSDataTable");

			base.customizeVSDataTable(ref dt);
			if (dt.Columns["CLASS"] == null)
			{
				dt.Columns.Add("CLASS");
				foreach (DataRow dr in dt.Rows)
				{
					dr["CLASS"] = "";
				}
			}

			if (dt.Columns["JAR_ID"] == null)
			{
				dt.Columns.Add("JAR_ID");
				foreach (DataRow dr in dt.Rows)
				{
					dr["JAR_ID"] = "";
				}
			}

			if (dt.Columns["REMARKS"] == null)
			{
				dt.Columns.Add("REMARKS");
				foreach (DataRow dr in dt.Rows)
				{
					dr["REMARKS"] = "";
				}
			}
		}

		/// <summary>
		/// SOURCETYPE is added only when missing, with every row set to "" in the same way as in
		/// customizeVSDataTable.
		/// </summary>
		protected override void customizeVSDataTableDetails(ref DataTable dt)
		{
			if (dt == null)
				throw new ArgumentException("customizeVSDataTable");

			base.customizeVSDataTableDetails(ref dt);
			if (dt.Columns["SOURCETYPE"] == null)
			{
				dt.Columns.Add("SOURCETYPE");
				foreach (DataRow dr in dt.Rows)
				{
					dr["SOURCETYPE"] = "";
				}
			}
		}
	}
}
