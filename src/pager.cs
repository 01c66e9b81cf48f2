/*
 * Shared helpers for fetching pages and cutting text out of them. WebRequestResponse downloads a
 * URL with a 10-second timeout and returns the body decoded in the given encoding, or the text
 * "ERROR" on any failure, which callers test for. The remaining methods are substring scans that
 * cut text between markers, pull a tag around a word or strip tags. Most return "" when a marker
 * is missing.
 */
using System;
using System.Net;
using System.IO;

namespace Galdenix.LIB
{
	public class pager
	{
		public pager()
		{
		}

		//パラメータ　　URL,文字コード
		public string WebRequestResponse(string url,string enc_name)
		{
			string ret="";
			try
			{
				//文字コード設定
				if(enc_name=="UTF_8")
					enc_name="UTF-8";
				System.Text.Encoding encoding=System.Text.Encoding.GetEncoding(enc_name);

				HttpWebRequest request=(HttpWebRequest)HttpWebRequest.Create(url);
				request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows XP)"; 
				// Timeout is in milliseconds, so 10000 is 10 seconds.
				request.Timeout = 10000;
				HttpWebResponse response=(HttpWebResponse)request.GetResponse();
				Stream streamResponse=response.GetResponseStream();
				StreamReader streamReader=new StreamReader(streamResponse,encoding);
				ret=streamReader.ReadToEnd();

				streamReader.Close();	//WebResponse の線形リソースを解放
				streamResponse.Close();
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				ret="ERROR";
			}
			return ret;
		}

		/// <summary>
		/// Picks EUC-JP or UTF-8 from the charset text, or otherwise from the whole page, and falls
		/// back to Shift_JIS. A page with no closing head tag is searched whole.
		/// </summary>
		public string get_enc_name(string url, string enc_name)	//ページの文字コードを取得
		{
			string src=WebRequestResponse(url,enc_name);	//エラーチェックしていません
			string chk="";
			string ret="";
			if(src.IndexOf("</head>") > -1)
				chk=src.Substring(0,src.IndexOf("</head>"));
			else if(src.IndexOf("</HEAD>") > -1)
				chk=src.Substring(0,src.IndexOf("</HEAD>"));
			try
			{
				if(chk.IndexOf("charset=") > -1)            //タグ内に記述されている
				{
					string st="charset=";
					string ed="\"";
					// The scan covers all of src, but chk is a prefix of it, so the first charset=
					// found is the one in the head; e.g. charset=euc-jp" gives "euc-jp" and so
					// EUC-JP.
					ret=get_src_buf(src,st,ed);
					if(ret.IndexOf("EUC-JP") > -1)
						return "EUC-JP";
					else if(ret.IndexOf("euc-jp") > -1)
						return "EUC-JP";
					else if(ret.IndexOf("UTF-8") > -1)
						return "UTF-8";
					else if(ret.IndexOf("utf-8") > -1)
						return "UTF-8";
					else if(ret.IndexOf("UTF_8") > -1)
						return "UTF-8";
					else
						return "Shift_JIS";
				}
				else                                        //されていない
				{
					if(src.IndexOf("EUC-JP") > -1)
						return "EUC-JP";
					else if(src.IndexOf("euc-jp") > -1)
						return "EUC-JP";
					else if(src.IndexOf("UTF-8") > -1)
						return "UTF-8";
					else if(src.IndexOf("utf-8") > -1)
						return "UTF-8";
					else if(src.IndexOf("UTF_8") > -1)
						return "UTF-8";
					else
						return "Shift_JIS";
				}
			}
			catch(Exception)
			{
				return "";
			}
		}

		public string get_src_buf(string src, string s_str,string e_str)	//文字列を抜き出す
		{
			int s=0;
			int e=0;
			string ret="";
			// s lands just past s_str, so s >= s_str.Length exactly when s_str was found. For
			// "a[b]c" with "[" and "]", s=2 and e=3, which returns "b".
			s=src.IndexOf(s_str)+s_str.Length;
			if(s >= s_str.Length)
				e=src.IndexOf(e_str,s);
			if(s >= s_str.Length && e > -1)
				ret=src.Substring(s,e-s);

			return ret;
		}
		
		//文字列を抜き出す（START文字を含んで取得する）
		public string get_src_buf2(string src, string s_str,string e_str)
		{
			try	//エラー時はとりあえず空白
			{
				int s=0;
				int e=0;
				string ret="";
				// A missing s_str leaves s at -1, IndexOf then throws, and the catch returns "".
				s=src.IndexOf(s_str);
				e=src.IndexOf(e_str,s);
				if(e > -1)
					ret=src.Substring(s,e-s);
				return ret;
			}
			catch(Exception)
			{
				return "";
			}
		}

		public string getTag(string src, string word)	//タグを抜き出す
		{
			try	//エラー時はとりあえず空白
			{
				int s=0;
				int e=0;
				int f=0;
				string ret="";
				// Returns the text from the '<' before word up to, but not including, the first
				// '>' after it. A missing word makes LastIndexOf throw and gives "".
				s=src.IndexOf(word);
				e=src.LastIndexOf("<",s);
				f=src.IndexOf(">",s);
				if(f > -1)
					ret=src.Substring(e,f-e);
				return ret;
			}
			catch(Exception)
			{
				return "";
			}
		}

		public string deleteTag(string src)	//タグを削除する
		{
			while(src.IndexOf("<") > -1)
			{
				// Rebuilds the first tag from the text between '<' and '>' and removes every copy
				// of it. If that rebuilt tag is not in src, e.g. a '<' with no later '>' giving
				// "<>", the loop stops.
				string tag="<"+get_src_buf(src,"<",">")+">";
				if(src.IndexOf(tag) < 0)
					break;
				src=src.Replace(tag,"");
			}
			return src;
		}


	}			//pagerクラスの括弧
} 				//プロジェクトの括弧
