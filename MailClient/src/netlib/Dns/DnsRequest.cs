using System.Collections.Generic;
using DnsClient;
using DnsClient.Protocol;

namespace netlib.Dns
{
	/// <summary>
	/// Looks up the records of a name with the name servers of the system (DnsClient).
	/// </summary>
	public class DnsRequest
	{
		private static readonly LookupClient client = new LookupClient();

		private readonly string name;

		public DnsRequest(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Asks for the records of the type. A name without such records gives empty lists.
		/// </summary>
		/// <exception cref="DnsException">No name server answered, or the answer was an error
		/// other than "no such name".</exception>
		public DnsResponse GetResponse(DnsRecordType type)
		{
			IDnsQueryResponse response;
			try
			{
				response = client.Query(name, type == DnsRecordType.MX ? QueryType.MX : QueryType.SRV);
			}
			catch (DnsResponseException ex)
			{
				throw new DnsException(ex.Message, ex);
			}

			if (response.HasError && response.Header.ResponseCode != DnsHeaderResponseCode.NotExistentDomain)
				throw new DnsException(response.ErrorMessage, null);

			List<MXRecord> mxRecords = new List<MXRecord>();
			List<SRVRecord> srvRecords = new List<SRVRecord>();
			foreach (DnsResourceRecord record in response.Answers)
			{
				MxRecord mx = record as MxRecord;
				if (mx != null)
					mxRecords.Add(new MXRecord(mx.Preference, mx.Exchange.Value.TrimEnd('.')));
				SrvRecord srv = record as SrvRecord;
				if (srv != null)
					srvRecords.Add(new SRVRecord(srv.Target.Value.TrimEnd('.'), srv.Port));
			}
			return new DnsResponse(mxRecords.ToArray(), srvRecords.ToArray());
		}
	}
}
