using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Alririo.CareCenter.GeneralUpdate
{
	class WebService
	{
		/// <summary>
		/// Set on each failure and never cleared, so after a later success it still holds the
		/// earlier exception.
		/// </summary>
		public Exception m_ErrorInformation;

		public bool ConnectionHttp(string strURL ,string strRequestMethod,out string Content)
		{

			try
			{
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(strURL);
				request.Method = strRequestMethod;
				string strAnswer = "";
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					Stream stream1 = response.GetResponseStream();
					StreamReader sr1 = new StreamReader(stream1);
					strAnswer = sr1.ReadToEnd();
					sr1.Close();
					stream1.Close();
				}

                Content = strAnswer;
				return true;


			}
			catch (Exception ie)
			{
				m_ErrorInformation = ie;
				Content ="";
				return false;
			}
		}

		public string UnicodeCovert(string str)
		{
			Regex regex = new Regex(@"(?i)\\u([0-9a-f]{4})");  
			str = regex.Replace(str, m1 =>  
			{  
				string hexi=m1.Groups[1].Value;  
				int i_result=Convert.ToInt32(hexi,16);  
				return ((char)i_result).ToString();  
			});  
			return str;  
		}
	}
}
