/*
 * Builds, once in the static constructor, the regular-expression fragments that RoutineIfx uses to
 * parse the header of an Informix CREATE PROCEDURE or CREATE FUNCTION statement. Each fragment is
 * concatenated from fragments assigned earlier, so assignment order matters: a field read before
 * it is set adds nothing, since a null string concatenates as empty. RoutinePattern is the full
 * header, and BinaryTextTypePattern, ParameterPattern, ReturnColumnPattern and
 * DatetimeOrIntervalPattern are also matched alone. Callers look up groups such as DBOName,
 * Parameter, ParameterType, Precision, Scale, ReturnColumn and ColumnName by name, and an unknown
 * name yields an unsuccessful, empty group rather than an error.
 */
using System;

namespace IBM.Data.Tools.Provider.Informix
{
    class SqlPatterns
    {
        // Defines for parsing stored procedures and functions
        internal static string WhitespaceOptional;
        internal static string WhitespaceRequired;
        internal static string OpenParenPattern;
        internal static string CloseParenPattern;
        internal static string GobbleRemainderPattern;
        internal static string CreateKeywordPattern;
        internal static string DbaOptionalPattern;
        internal static string ProcedureKeywordPattern;
        internal static string FunctionKeywordPattern;
        internal static string RoutineKeywordPattern;
        internal static string DboNamePattern;
        internal static string OutKeywordPattern;
        internal static string InOutKeywordPattern;
        internal static string ParamDirectionPattern;
        internal static string IdentifierPattern;
        internal static string DateTypePattern;
        internal static string CharTypePattern;
        internal static string NumericTypePattern;
        internal static string BlobClobTypePattern;
        internal static string BinaryTextTypePattern;
        internal static string LargeObjectTypePattern;
        internal static string PrecisionGroupPattern;
        internal static string ScaleGroupPattern;
        internal static string PrecisionSpecPattern;
        internal static string ScaleSpecPattern;
        internal static string PrecisionScaleSpecPattern;
        internal static string OptionalPrecisionSpecPattern;
        internal static string OptionalScaleSpecPattern;
        internal static string OptionalLengthSpecPattern;
        internal static string DateTimeFieldPattern;
        internal static string IntervalPattern;
        internal static string DatetimeOrIntervalPattern;
        internal static string DatetimePattern;
        internal static string SingleUnitTypePattern;
        internal static string TypeGroupPattern;
        internal static string ParameterTypePattern;
        internal static string ParameterNamePattern;
        internal static string ParameterPattern;
        internal static string RoutineParameterListPattern;
        internal static string ReturnClauseKeywordPattern;
        internal static string ReturnsKeywordPattern;
        internal static string ReturningKeywordPattern;
        internal static string ColumnNamePattern;
        internal static string ColumnTypePattern;
        internal static string ColumnAliasPattern;
        internal static string ReturnColumnPattern;
        internal static string ReturnColumnListPattern;
        internal static string ReturnClausePattern;
        internal static string RoutinePattern;

        static SqlPatterns()
        {
            WhitespaceOptional = @"[\s]*";
            WhitespaceRequired = @"[\s]+";
            OpenParenPattern = WhitespaceOptional + @"\(";
            CloseParenPattern = WhitespaceOptional + @"\)";
            GobbleRemainderPattern = @"(?<Gobble>)[.\n]*";

            // (?i) makes the rest of the enclosing group case-insensitive, so CREATE, create and
            // Create all match.
            CreateKeywordPattern = @"(?i)create" + WhitespaceRequired;
            DbaOptionalPattern = @"((?i)dba" + WhitespaceRequired + "){0,1}";

            ProcedureKeywordPattern = @"(?i)procedure" + WhitespaceRequired;
            FunctionKeywordPattern = @"(?i)function" + WhitespaceRequired;
            RoutineKeywordPattern = @"(?:" + ProcedureKeywordPattern + "|" + FunctionKeywordPattern + ")";

            DboNamePattern = @"(?<DBOName>[\S]+)";
            
            // Parameters
            OutKeywordPattern = @"((?i)out)";
            InOutKeywordPattern = @"((?i)inout)";
            // The direction is optional: OUT followed by at least one whitespace character, or
            // INOUT followed by exactly one. That whitespace is part of the ParamDirection
            // capture.
            ParamDirectionPattern = WhitespaceOptional + @"(?<ParamDirection>" + OutKeywordPattern + WhitespaceRequired + "|" + InOutKeywordPattern + @"[\s]){0,1}";
            // An identifier is a letter or underscore, followed by letters, digits, underscores or
            // dollar signs.
            IdentifierPattern = @"[_a-zA-Z][_a-zA-Z0-9\$]*";
            DateTypePattern = "DATE";
            // The type names are joined with bare | and no group of their own, so they become
            // alternatives of whatever group encloses them, here the one built in
            // SingleUnitTypePattern. CHARACTER VARYING is a single alternative.
            CharTypePattern = "CHAR|CHARACTER" + WhitespaceRequired + "VARYING|CHAR|LVARCHAR|NCHAR|NVARCHAR|VARCHAR";
            NumericTypePattern = "DECIMAL|DEC|NUMERIC|MONEY|SMALLINT|INTEGER|INT8|INT|SERIAL|SERIAL8|FLOAT|DOUBLE" + WhitespaceRequired + "PRECISION|SMALLFLOAT|REAL";
            BlobClobTypePattern = "BLOB|CLOB";
            // Matches REFERENCES BYTE or REFERENCES TEXT in any case; RoutineIfx also uses it
            // alone to cut such types down to BYTE or TEXT.
            BinaryTextTypePattern = @"(?i)REFERENCES" + WhitespaceRequired + @"BYTE|REFERENCES" + WhitespaceRequired + @"TEXT";
            LargeObjectTypePattern = BlobClobTypePattern + "|" + BinaryTextTypePattern;
            PrecisionGroupPattern = @"(?<Precision>\d+)";
            ScaleGroupPattern = @"(?<Scale>\d+)";
            PrecisionSpecPattern = OpenParenPattern + WhitespaceOptional + PrecisionGroupPattern + WhitespaceOptional + CloseParenPattern;
            ScaleSpecPattern = OpenParenPattern + WhitespaceOptional + ScaleGroupPattern + WhitespaceOptional + CloseParenPattern;
            // Matches a precision-and-scale spec such as "(12,2)", giving Precision 12 and Scale
            // 2.
            PrecisionScaleSpecPattern = OpenParenPattern + WhitespaceOptional + PrecisionGroupPattern + WhitespaceOptional + "," + WhitespaceOptional + ScaleGroupPattern + CloseParenPattern;
            OptionalPrecisionSpecPattern = "(" + PrecisionSpecPattern + "){0,1}";
            OptionalScaleSpecPattern = @"(?:" + ScaleSpecPattern + "){0,1}";
            // Matches whitespace then "(n)", or "(n,m)", or nothing at all.
            OptionalLengthSpecPattern = @"(?:" + WhitespaceOptional + PrecisionSpecPattern + "|" + PrecisionScaleSpecPattern + "){0,1}";

            DateTimeFieldPattern = "(?:YEAR|MONTH|DAY|HOUR|MINUTE|SECOND|FRACTION)";
            // For example, "DATETIME YEAR TO FRACTION(3)" matches with Scale 3; without the "(n)"
            // the Scale group stays empty.
            DatetimePattern = "(?i)(datetime" + WhitespaceRequired + DateTimeFieldPattern + WhitespaceRequired + "TO" + WhitespaceRequired + DateTimeFieldPattern + WhitespaceOptional + OptionalScaleSpecPattern + ")";
            // "INTERVAL DAY(3) TO SECOND" matches with Precision 3, taken from the spec after the
            // first field, and an empty Scale.
            IntervalPattern = "(?i)(interval" + WhitespaceRequired + DateTimeFieldPattern + WhitespaceOptional + OptionalPrecisionSpecPattern + WhitespaceOptional + "TO" + WhitespaceRequired + DateTimeFieldPattern + WhitespaceOptional + OptionalScaleSpecPattern + ")";
            DatetimeOrIntervalPattern = @"(?:" + DatetimePattern + "|" + IntervalPattern + ")";

            SingleUnitTypePattern = @"(?<SingleUnitType>(?i)(:" + CharTypePattern + "|" + NumericTypePattern + "|" + LargeObjectTypePattern + "|" + DateTypePattern + "|BOOLEAN))";
            TypeGroupPattern = "(?<Type>" + SingleUnitTypePattern + OptionalLengthSpecPattern + ")";

            ParameterNamePattern = WhitespaceOptional + "(?<ParameterName>" + IdentifierPattern + ")";
            // The ParameterType group holds the type name or the whole DATETIME/INTERVAL spelling.
            // A length spec after a plain type falls outside it, which is why RoutineIfx
            // re-matches the whole parameter to find Precision and Scale.
            ParameterTypePattern = WhitespaceRequired + @"(?i)(?<ParameterType>" + DatetimeOrIntervalPattern + "|" + SingleUnitTypePattern + ")" + OptionalLengthSpecPattern;
            // The Parameter capture spans direction, name, type and length spec, so its text can
            // be matched against ParameterPattern alone.
            ParameterPattern = "(?<Parameter>" + ParamDirectionPattern + ParameterNamePattern + ParameterTypePattern + ")";
            // The list as a whole may repeat zero times, so an empty pair of parentheses still
            // matches.
            RoutineParameterListPattern = "(?<RoutineParameterList>" + ParameterPattern + "(" + WhitespaceOptional + "," + WhitespaceOptional + ParameterPattern + ")*)*";

            ReturnsKeywordPattern = "(?i)returns";
            ReturningKeywordPattern = "(?i)returning";
            ReturnClauseKeywordPattern = WhitespaceOptional + @"(?:" + ReturnsKeywordPattern + "|" + ReturningKeywordPattern + ")" + WhitespaceRequired;
            ColumnNamePattern = @"(?<ColumnName>" + IdentifierPattern + ")";
            ColumnTypePattern = @"(?i)(?<ColumnType>" + DatetimeOrIntervalPattern + "|" + SingleUnitTypePattern + ")" + OptionalLengthSpecPattern;
            // An optional "AS name" alias after a return type; its identifier becomes the
            // ColumnName group.
            ColumnAliasPattern = "(" + WhitespaceRequired + "(?i)as" + WhitespaceRequired + ColumnNamePattern + "){0,1}";
            ReturnColumnPattern = "(?<ReturnColumn>" + ColumnTypePattern + ColumnAliasPattern + ")";
            ReturnColumnListPattern = "(?<ReturnColumnList>" + ReturnColumnPattern + WhitespaceOptional + "(," + WhitespaceOptional + ReturnColumnPattern + WhitespaceOptional + ")*)*";
            // The whole RETURNS/RETURNING clause is optional, so routines without one still match.
            ReturnClausePattern = "(?<ReturnClause>" + ReturnClauseKeywordPattern + ReturnColumnListPattern + "){0,1}";

            // Nothing anchors the end, so the routine body after the header is never examined.
            RoutinePattern = CreateKeywordPattern + DbaOptionalPattern + RoutineKeywordPattern + DboNamePattern + OpenParenPattern + RoutineParameterListPattern + CloseParenPattern + ReturnClausePattern;
        }
    }
}
