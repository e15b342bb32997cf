/*
 * Builds Informix catalog queries over sysindexes, systables and syscolumns that describe indexes
 * for the VSIndex layer. BuildStmt yields one row per index column by matching syscolumns.colno
 * against the sixteen part slots of the index. It appends the caller's filter right after the join
 * conditions, so a filter has to start with AND, as the one in GetDbObjectDetails does.
 * GetDbObject(schema, name) returns one row per index instead and joins the column names into
 * COLNAMES. Schema and name values are quoted into the SQL with single quotes doubled.
 */
using System;
using IBM.Data.Tools.Utilities.Common;
using IBM.Data.Tools.Provider.Common;
using IBM.Data.Informix;

namespace IBM.Data.Tools.Provider.Informix
{
	public class IndexIfx : VSIndex
	{

		public IndexIfx(VSConnection vsConnection) : base(vsConnection){}

		public override VSCommand GetDbObjectDetails(string schemaName, string uniqueName)
		{
			if ((schemaName == null) || (uniqueName == null) ||
				(schemaName.Length == 0) || (uniqueName.Length == 0))
			{
				VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.PROVIDER).TraceError, "ArgumentException: GetDbObjectDetails");
				VsaiDB2Trace.FncData(VsaiDB2TraceId.Id216_IndexIfx_GetDbObjectDetails,
					TraceStatus.Error, "ArgumentException: GetDbObjectDetails");
				throw new ArgumentException("GetDbObjectDetails");
			}

			// Both values are compared with the table's owner and tabname, so uniqueName names the
			// table, not the index.
			string sql = " AND t2.owner='" + schemaName.Replace("'", "''") + "' AND t2.tabname = '" + uniqueName.Replace("'", "''") + "'";

			return GetSQLCommand(BuildStmt(sql));
		}

		//--------------------------------------------------------------------
		private string BuildStmt(string filterString)
		{
			// USER_DEFINED is 0 when the index name starts with a blank and 1 otherwise; COLSEQ
			// and COLORDER both take colno. A null filter adds nothing, so the indexes of every
			// table are listed.
			return "SELECT TRIM(t1.owner) as INDSCHEMA," +
				"t1.idxname as INDNAME, TRIM(t2.owner) as TABSCHEMA," +
				"t2.tabname as TABNAME,  t1.nunique as UNIQUERULE, t1.idxtype as INDEXTYPE, 'UNKNOWN' as IENAME , ' ' as REMARKS , " +
				"' ' as PCTFREE,' ' as MINPCTUSED, ' ' as REVERSE_SCANS,  (CASE WHEN SUBSTR(t1.idxname, 1, 1) = ' '" +
				" THEN 0  ELSE 1 END) as USER_DEFINED,  TRIM(t3.colname) as COLNAME, t3.colno as COLSEQ, t3.colno as COLORDER, " +
				"t3.coltype as TYPENAME  FROM informix.sysindexes t1, informix.systables t2, informix.syscolumns t3 " +
				"WHERE t1.tabid=t2.tabid AND t2.tabid=t3.tabid AND t3.colno " +
				" IN (part1, part2, part3, part4, part5, part6, part7, part8, part9, part10, part11, part12, part13," +
				" part14, part15, part16) " + filterString;
		}

		////////////////////////////////////////////////////////////// 
		// GetDbObject
		////////////////////////////////////////////////////////////// 
		public override VSCommand GetDbObject()
		{
			string filter = null;
			if (Filter != null)
			{
				// The filter is applied to the table owner and name, not to the index's own owner.
				filter = Filter.GetFilterString("t2.owner",
					"t2.tabname", true);
			}
			return GetSQLCommand(BuildStmt(filter));
		}


		public override VSCommand GetDbObject(string schemaName, string uniqueName)
		{
			if ((schemaName == null) || (uniqueName == null) ||
				(schemaName.Length == 0) || (uniqueName.Length == 0))
			{
				VSTrace.WriteLineIf(VSTrace.GetTraceSwitch(VSComponent.PROVIDER).TraceError, "ArgumentException: GetDbObject");
				VsaiDB2Trace.FncData(VsaiDB2TraceId.Id217_IndexIfx_GetDbObject,
					TraceStatus.Error, "ArgumentException: GetDbObject");
		
				throw new ArgumentException("GetDbObject");
			}
			string cmdText = "SELECT ";
			// The first slot uses the systables row with tabid = 1 as a one-row source for a CASE
			// that gives the trimmed column name for part1, or '' when part1 is 0.
			cmdText += "TRIM(t1.owner) as INDSCHEMA, t1.idxname as INDNAME, " +
				" TRIM(t2.owner) as TABSCHEMA, " +
				" t2.tabname as TABNAME, " +
				" " +
				" (select (CASE WHEN (part1 != 0) THEN " +
				"((select TRIM(colname) from " +
				" syscolumns where tabid  = t2.tabid and colno = part1)) " +
				"  ELSE '' END) from " +
				" systables where tabid = 1) ";

			// The schema is matched against the table owner t2.owner, as in the listing.
			string whereClause = "  t2.owner = '" + schemaName.Replace("'", "''") +
				"' AND t2.tabname = '" + uniqueName.Replace("'", "''") + "'";

			// Adds slots part2 to part16 to the expression; each one adds a space and its column
			// name when the slot is nonzero, so parts 3, 5, 0 give "c3 c5".
			int i = 2;
			while (i < 17)
			{
				cmdText = cmdText +
					" || ( select (CASE WHEN (part" +
					i + " != 0) THEN " +
					"( ' ' || (select colname from " +
					" syscolumns where tabid  = t2.tabid " +
					" and colno = part" + i + " ))  " +
					" ELSE '' END) from " +
					" informix.systables where tabid = 1) ";

				i = i + 1;
			}

			// UNIQUERULE is the constrtype of the constraint in sysconstraints that uses this
			// index on the same table; IENAME and REMARKS are single blanks.
			cmdText = cmdText + " as COLNAMES  ," +
				"(select constrtype from sysconstraints syscon " +
				" where syscon.tabid  = t2.tabid AND " +
				"  syscon.idxname = t1.idxname) " +
				" as UNIQUERULE, t1.idxtype as INDEXTYPE, " +
				" ' ' as IENAME, " +
				" ' ' as REMARKS " +
				" FROM informix.sysindexes t1, informix.systables t2 " +
				" WHERE t1.tabid=t2.tabid " +
				" AND " + whereClause;

			return GetSQLCommand(cmdText);
		}
	}
}
