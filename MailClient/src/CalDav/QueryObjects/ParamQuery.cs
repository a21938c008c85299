using MailClient.Storage.Query;

namespace MailClient.CalDav.QueryObjects
{
	/// <summary>
	/// Query condition that applies an inner condition to one named property parameter; both values are fixed
	/// at construction and never checked for null.
	/// </summary>
	public class ParamQuery : QueryCondition
	{
		private QueryCondition innerQuery;
		private string name;

		public QueryCondition InnerQuery
		{
			get
			{
				return innerQuery;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public ParamQuery(QueryCondition innerQuery, string name)
		{
			this.innerQuery = innerQuery;
			this.name = name;
		}
	}
}
