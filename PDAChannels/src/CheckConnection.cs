using System;
using System.Net;
namespace PDAChannels
{
	/// <summary>
	/// Summary description for CheckConnection.
	/// </summary>
	public class CheckConnection
	{
		
		/// <summary>
		/// Returns true only when a request to targetAddress answers HTTP 200. Any exception,
		/// including a bad address, yields false.
		/// </summary>
		public static bool Once(string targetAddress)
		{
			bool bIsConnected = false;
			HttpWebRequest request = null;
			HttpWebResponse response = null;
			try 
			{
				request = (HttpWebRequest) WebRequest.Create(targetAddress);
				response =(HttpWebResponse) request.GetResponse();
				request.Abort();
				if (response.StatusCode == HttpStatusCode.OK)
					bIsConnected=true; 
				response.GetResponseStream().Close();
			}
			catch(WebException Excpt)
			{
				string strMsg = Excpt.Message;   
				bIsConnected=false;
			}
			catch(Exception Excpt) 
			{
				string strMsg = Excpt.Message;  
				bIsConnected=false;
			}
			finally
			{
				request = null;
				response = null;   
			}
            
			return bIsConnected;   
		}  //Once

		/// <summary>
		/// Stops at the first success. A timesToCheck of zero or less makes no request and returns
		/// false.
		/// </summary>
		public static bool Multiple(string targetAddress, int timesToCheck)
		{
			//Used to check multiple times
			for(int intCtr=0;intCtr < timesToCheck;intCtr++)
			{
				if(Once(targetAddress)==true) 
					return true;
			}
			return false;
		}  //Multiple
		
	} //endof class
} //endof namespace
