/*
 * Holds an HTTP request together with a manual flag as one state object.
 */
using System.Net;

namespace MetatOGGer
{
	internal class RequestStateVersion
	{
		public HttpWebRequest request;
		public bool manual;
		
		public RequestStateVersion(HttpWebRequest request, bool manual)
		{
			this.request = request;
			this.manual = manual;
		}
	}}
