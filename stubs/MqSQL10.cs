// Stand-in for MqSQL10 (Census's SQL statement builder): a SELECT from its clauses.
namespace MqSQL10
{
	public class CMqSQLStatement
	{
		public string SelectClause = "";
		public string FromClause = "";
		public string WhereClause = "";
		public string OrderByClause = "";

		public string GetSQL()
		{
			return "SELECT " + SelectClause + " FROM " + FromClause +
				(WhereClause != "" ? " WHERE " + WhereClause : "") +
				(OrderByClause != "" ? " ORDER BY " + OrderByClause : "");
		}
	}
}
