// Stand-in for System.Data.SqlClient (SQL Server's client): the classes and members the DAOs call,
// compiled into BLUE.Library in place of System.Data's. The work goes to PostgreSQL through Npgsql;
// the server is the one ENTERPRISE_DB names (an Npgsql connection string), never the Data Source of
// the code's connection string. T-SQL that PostgreSQL lacks is bridged by helpers.sql and by the
// rewrites of ToPostgreSql below.
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        private const string SettingName = "ENTERPRISE_DB";
        private const string DefaultServer = "Host=localhost;Username=enterprise;Password=enterprise;Database=enterprise";

        internal NpgsqlConnection Inner = new NpgsqlConnection(Environment.GetEnvironmentVariable(SettingName) ?? DefaultServer);

        /// <summary>Kept as the code sets it; the server comes from ENTERPRISE_DB.</summary>
        public string ConnectionString { get; set; }

        public void Open() { Inner.Open(); }

        public void Close() { Inner.Close(); }

        public void Dispose() { Inner.Dispose(); }

        public SqlTransaction BeginTransaction() { return new SqlTransaction(Inner.BeginTransaction()); }
    }

    public sealed class SqlTransaction : IDisposable
    {
        internal readonly NpgsqlTransaction Inner;

        internal SqlTransaction(NpgsqlTransaction iInner) { Inner = iInner; }

        public void Commit() { Inner.Commit(); }

        public void Rollback() { Inner.Rollback(); }

        public void Dispose() { Inner.Dispose(); }
    }

    public sealed class SqlException : DbException
    {
        /// <summary>SQL Server's error number: 2627 for a duplicate key, 50000 for an error the procedure raises.</summary>
        public int Number { get; }

        internal SqlException(PostgresException iInner)
            : base(iInner.Message, iInner)
        {
            Number = iInner.SqlState == PostgresErrorCodes.UniqueViolation ? 2627
                : iInner.SqlState == PostgresErrorCodes.RaiseException ? 50000 : 0;
        }
    }

    public sealed class SqlParameter
    {
        public SqlParameter(string iName, object iValue)
        {
            ParameterName = iName;
            Value = iValue;
        }

        internal SqlParameter(string iName, SqlDbType iType)
        {
            ParameterName = iName;
            Type = iType;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        internal readonly SqlDbType? Type;

        internal string Name { get { return ParameterName.TrimStart('@'); } }

        internal NpgsqlParameter ToNpgsql()
        {
            var lResult = new NpgsqlParameter(Name, ConvertValue());
            if (Type != null)
            {
                lResult.NpgsqlDbType = ToNpgsqlType(Type.Value);
            }
            return lResult;
        }

        // SQL Server converts a value to the parameter's declared type; Npgsql wants the exact type.
        private object ConvertValue()
        {
            if (Value == null || Value is DBNull)
                return DBNull.Value;
            if (Type == null)
                return Value is Enum ? Convert.ToInt32(Value) : Value;
            switch (Type.Value)
            {
                case SqlDbType.Int: return Convert.ToInt32(Value);
                case SqlDbType.SmallInt:
                case SqlDbType.TinyInt: return Convert.ToInt16(Value);
                case SqlDbType.BigInt: return Convert.ToInt64(Value);
                case SqlDbType.Bit: return Convert.ToBoolean(Value);
                case SqlDbType.Float: return Convert.ToDouble(Value);
                case SqlDbType.Money:
                case SqlDbType.Decimal: return Convert.ToDecimal(Value);
                case SqlDbType.DateTime: return Convert.ToDateTime(Value);
                case SqlDbType.NVarChar:
                case SqlDbType.VarChar:
                case SqlDbType.NText:
                case SqlDbType.Text: return Convert.ToString(Value);
                default: return Value;
            }
        }

        private static NpgsqlDbType ToNpgsqlType(SqlDbType iType)
        {
            switch (iType)
            {
                case SqlDbType.Int: return NpgsqlDbType.Integer;
                case SqlDbType.SmallInt:
                case SqlDbType.TinyInt: return NpgsqlDbType.Smallint;
                case SqlDbType.BigInt: return NpgsqlDbType.Bigint;
                case SqlDbType.Bit: return NpgsqlDbType.Boolean;
                case SqlDbType.Float: return NpgsqlDbType.Double;
                case SqlDbType.Money:
                case SqlDbType.Decimal: return NpgsqlDbType.Numeric;
                case SqlDbType.DateTime: return NpgsqlDbType.Timestamp;
                case SqlDbType.VarBinary:
                case SqlDbType.Image: return NpgsqlDbType.Bytea;
                default: return NpgsqlDbType.Text;
            }
        }
    }

    public sealed class SqlParameterCollection
    {
        internal readonly List<SqlParameter> Items = new List<SqlParameter>();

        public SqlParameter this[string iName]
        {
            get { return Items.First(p => string.Equals(p.Name, iName.TrimStart('@'), StringComparison.OrdinalIgnoreCase)); }
        }

        public SqlParameter Add(SqlParameter iParameter)
        {
            Items.Add(iParameter);
            return iParameter;
        }

        public SqlParameter Add(string iName, SqlDbType iType)
        {
            return Add(new SqlParameter(iName, iType));
        }

        public SqlParameter Add(string iName, SqlDbType iType, int iSize)
        {
            // The size only bounds the value on SQL Server; PostgreSQL's text has none.
            return Add(iName, iType);
        }

        public SqlParameter AddWithValue(string iName, object iValue)
        {
            return Add(new SqlParameter(iName, iValue));
        }
    }

    public sealed class SqlCommand : IDisposable
    {
        private const string StatementSavepoint = "tsql_statement";

        private static readonly Regex TopPattern = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);

        // CONVERT(type, x) becomes a call of helpers.sql's tsql_text or tsql_datetime on x.
        private static readonly Regex ConvertPattern = new Regex(@"\bCONVERT\s*\(\s*(N?VARCHAR|DATETIME)\s*(\(\s*(MAX|\d+)\s*\))?\s*,", RegexOptions.IgnoreCase);

        // The date part of DATEADD and DATEDIFF (day, yy) is a bare word in T-SQL; helpers.sql's functions take it as text.
        private static readonly Regex DatePartPattern = new Regex(@"\b(DATEADD|DATEDIFF)\s*\(\s*(\w+)\s*,", RegexOptions.IgnoreCase);

        // A common table expression may refer to itself without the RECURSIVE that PostgreSQL asks for.
        private static readonly Regex WithPattern = new Regex(@"^\s*WITH\s+(?!RECURSIVE\b)", RegexOptions.IgnoreCase);

        // T-SQL's DELETE may leave out the FROM before its table ("DELETE ObjectLinks WHERE ..."); PostgreSQL's may not.
        private static readonly Regex DeletePattern = new Regex(@"^\s*DELETE\s+(?!FROM\b)(?=\w+\s+WHERE\b)", RegexOptions.IgnoreCase);

        // An UPDATE's SET may give a bit column the bare number 0 or 1; quoted, PostgreSQL takes it
        // for a boolean or a number alike.
        private static readonly Regex SetListPattern = new Regex(@"\bSET\b(.*?)(?=\bWHERE\b|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex SetBitPattern = new Regex(@"(\w\s*=\s*)([01])(?=\s*(,|$))");

        // T-SQL reads a number run into a following keyword ("bill_id = 5AND org_id = 3", "code_typ = 1ORDER BY") as two
        // words; PostgreSQL refuses it.
        private static readonly Regex NumberKeywordPattern = new Regex(
            @"\b(\d+)(AND|OR|ORDER|GROUP|HAVING|UNION|EXCEPT|INTERSECT|FROM|WHERE|JOIN|INNER|LEFT|RIGHT|ON|AS|ASC|DESC|WHEN|THEN|ELSE|END|IS|NOT|IN|LIKE|BETWEEN)\b",
            RegexOptions.IgnoreCase);

        public SqlCommand() { }

        public SqlCommand(string iText, SqlConnection iConnection)
        {
            CommandText = iText;
            Connection = iConnection;
        }

        public SqlCommand(string iText, SqlConnection iConnection, SqlTransaction iTransaction)
            : this(iText, iConnection)
        {
            Transaction = iTransaction;
        }

        public string CommandText { get; set; }
        public SqlConnection Connection { get; set; }
        public SqlTransaction Transaction { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public SqlDataReader ExecuteReader()
        {
            return Run(c =>
            {
                var lReader = c.ExecuteReader();
                if (CommandType != CommandType.StoredProcedure || lReader.FieldCount != 1 || lReader.GetDataTypeName(0) != "refcursor")
                    return new SqlDataReader(lReader);
                // A procedure of several result sets returns a cursor for each (helpers.sql's
                // tsql_result_set): each cursor's rows become a result set of the reader, and the
                // cursors are closed.
                var lFetches = new StringBuilder();
                using (lReader)
                    while (lReader.Read())
                        lFetches.AppendFormat("FETCH ALL FROM \"{0}\"; CLOSE \"{0}\"; ", lReader.GetString(0));
                var lFetch = new NpgsqlCommand(lFetches.Length > 0 ? lFetches.ToString() : "SELECT WHERE false", Connection.Inner);
                return new SqlDataReader(lFetch.ExecuteReader());
            });
        }

        public int ExecuteNonQuery()
        {
            if (CommandType != CommandType.StoredProcedure)
                return Run(c => c.ExecuteNonQuery());
            // A procedure's Output and InputOutput parameters take the columns of its first row; the
            // rows it affected, which SQL Server counts, are the rows its function returns.
            return Run(c =>
            {
                using (var lReader = c.ExecuteReader())
                {
                    bool lHasRow = lReader.Read();
                    SetOutputs(lReader, lHasRow);
                    int lRows = lHasRow ? 1 : 0;
                    while (lReader.Read())
                        lRows++;
                    return lRows;
                }
            });
        }

        public object ExecuteScalar()
        {
            return Run(c =>
            {
                using (var lReader = c.ExecuteReader())
                {
                    bool lHasRow = lReader.Read();
                    if (CommandType == CommandType.StoredProcedure)
                        SetOutputs(lReader, lHasRow);
                    return lHasRow && lReader.FieldCount > 0 ? lReader.GetValue(0) : null;
                }
            });
        }

        public void Dispose() { }

        private void SetOutputs(NpgsqlDataReader iReader, bool iHasRow)
        {
            if (!iHasRow)
                return;
            for (int i = 0; i < iReader.FieldCount; i++)
            {
                var lParameter = Parameters.Items.FirstOrDefault(p => p.Direction != ParameterDirection.Input
                    && string.Equals(p.Name, iReader.GetName(i), StringComparison.OrdinalIgnoreCase));
                if (lParameter != null)
                    lParameter.Value = iReader.GetValue(i);
            }
        }

        // A procedure's Output parameters are columns of its result, not arguments.
        private IEnumerable<SqlParameter> SentParameters
        {
            get
            {
                return CommandType != CommandType.StoredProcedure ? Parameters.Items
                    : Parameters.Items.Where(p => p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput);
            }
        }

        private T Run<T>(Func<NpgsqlCommand, T> iAction)
        {
            using (var lCommand = new NpgsqlCommand(ToPostgreSql(), Connection.Inner))
            {
                foreach (var lParameter in SentParameters)
                {
                    lCommand.Parameters.Add(lParameter.ToNpgsql());
                }
                // SQL Server undoes only the statement that fails in a transaction and keeps the
                // transaction going; PostgreSQL would abort it all, so each statement gets a savepoint.
                if (Transaction != null)
                    Transaction.Inner.Save(StatementSavepoint);
                try
                {
                    return iAction(lCommand);
                }
                catch (PostgresException lErr)
                {
                    if (Transaction != null)
                        Transaction.Inner.Rollback(StatementSavepoint);
                    throw new SqlException(lErr);
                }
            }
        }

        /// <summary>
        /// A procedure becomes a call of the function of that name with its arguments by name; inline
        /// SQL keeps its @name parameters, with each SELECT TOP n turned into a LIMIT n at the end of
        /// its own query, CONVERT, DATEADD, DATEDIFF, WITH, a DELETE without FROM and a bit set to 0 or
        /// 1 put into PostgreSQL's forms, and a number run into a keyword parted from it.
        /// </summary>
        internal string ToPostgreSql()
        {
            if (CommandType == CommandType.StoredProcedure)
            {
                // Quoted, so that a parameter named as a keyword (from, to, user) stays a name.
                var lArguments = SentParameters.Select(p => "\"" + p.Name.ToLowerInvariant() + "\" => @" + p.Name);
                return "SELECT * FROM " + CommandText + "(" + string.Join(", ", lArguments) + ")";
            }
            string lSql = ConvertPattern.Replace(CommandText, m => m.Groups[1].Value.ToUpperInvariant() == "DATETIME" ? "tsql_datetime(" : "tsql_text(");
            lSql = DatePartPattern.Replace(lSql, "$1('$2',");
            lSql = WithPattern.Replace(lSql, "WITH RECURSIVE ");
            lSql = SetListPattern.Replace(lSql, m => "SET" + SetBitPattern.Replace(m.Groups[1].Value, "$1'$2'"));
            lSql = NumberKeywordPattern.Replace(lSql, "$1 $2");
            lSql = DeletePattern.Replace(lSql, "DELETE FROM ");
            var lText = new StringBuilder(lSql);
            var lMatches = TopPattern.Matches(lSql).Cast<Match>().Reverse().ToList();
            foreach (var lMatch in lMatches)
            {
                int lEnd = EndOfQuery(lText.ToString(), lMatch.Index + lMatch.Length);
                lText.Insert(lEnd, " LIMIT " + lMatch.Groups[2].Value + " ");
                lText.Remove(lMatch.Index, lMatch.Length);
                lText.Insert(lMatch.Index, "SELECT" + lMatch.Groups[1].Value);
            }
            return lText.ToString();
        }

        // The query ends at the bracket that closes the one it stands in, at a semicolon, or at the end.
        private static int EndOfQuery(string iText, int iStart)
        {
            int lDepth = 0;
            bool lInString = false;
            for (int i = iStart; i < iText.Length; i++)
            {
                char c = iText[i];
                if (c == '\'')
                    lInString = !lInString;
                else if (lInString)
                    continue;
                else if (c == '(')
                    lDepth++;
                else if (c == ')' && lDepth-- == 0)
                    return i;
                else if (c == ';' && lDepth == 0)
                    return i;
            }
            return iText.Length;
        }
    }

    public sealed class SqlDataReader : IDisposable
    {
        private readonly NpgsqlDataReader _inner;

        internal SqlDataReader(NpgsqlDataReader iInner) { _inner = iInner; }

        public object this[string iName] { get { return _inner[iName]; } }

        public bool HasRows { get { return _inner.HasRows; } }

        public int FieldCount { get { return _inner.FieldCount; } }

        public string GetName(int iOrdinal) { return _inner.GetName(iOrdinal); }

        public DataTable GetSchemaTable() { return _inner.GetSchemaTable(); }

        public bool Read() { return _inner.Read(); }

        public bool NextResult() { return _inner.NextResult(); }

        public void Close() { _inner.Close(); }

        public void Dispose() { _inner.Dispose(); }
    }
}
