using System;
using System.IO;
using System.Net;
using System.Web;
using System.Text;
using RENMENO.WebBox.RPC.Forms;

namespace RENMENO.WebBox.RPC
{
	/// <summary>
	/// Summary description for HttpConnection.
	/// </summary>
	public class HttpConnection : Connection
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public HttpConnection()
		{
		}

		public override bool Open()
		{
			string parameter = InputForm.Input("Connect via HTTP", "Enter IP-Adress:", _parameter);
			if (parameter != String.Empty) return Open(parameter);
			else return false;
		}

		protected override string PerformRequest(string request)
		{
			// Process-wide setting: the body is sent at once instead of waiting for a 100-Continue
			// reply.
			ServicePointManager.Expect100Continue = false;
			// Form-encoded body "RPC=<url-encoded JSON>".
			string rpc = String.Format("RPC={0}", HttpUtility.UrlEncode(request));
			Uri requestUri = new Uri(String.Format("http://{0}/rpc", _parameter));
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(requestUri);
			webRequest.Method = "POST";
			webRequest.ContentType = "application/x-www-form-urlencoded";
			// UrlEncode leaves only ASCII, so the character count equals the UTF-8 byte count
			// written below.
			webRequest.ContentLength = rpc.Length;
			Stream requestStream = webRequest.GetRequestStream();
			byte[] sendArray = Encoding.UTF8.GetBytes(rpc);
			try
			{
				requestStream.Write(sendArray, 0, sendArray.Length);
			}
			finally
			{
				requestStream.Close();
			}
			HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
			Stream responseStream = webResponse.GetResponseStream();
			StreamReader reader = new StreamReader(responseStream, Encoding.UTF8);
			// The reply is read as UTF-8. Closing the reader and the response, even when reading
			// fails, frees the connection for the next request.
			try
			{
				return reader.ReadToEnd();
			}
			finally
			{
				reader.Close();
				webResponse.Close();
			}
		}

	}
}
