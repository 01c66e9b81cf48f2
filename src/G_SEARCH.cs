/*
 * Runs a Google web search for a word and collects the http: links found on the result pages.
 * Search fetches the first page through pager and reads from it the links to further result pages.
 * It fetches each of those pages and appends their links, then parses the first page and merges
 * everything into URL_LIST. chk_URL_LIST then drops repeats in place. URL_LIST is rebuilt by each
 * Search.
 */
using System;

namespace Galdenix.LIB
{
	public class G_SEARCH
	{
		private string enc_name;
		private pager PG;
		public string[] URL_LIST;
		public string[] NEXT_URL_LIST;

		public G_SEARCH()
		{
			enc_name="UTF-8";
			PG=new pager();
			URL_LIST=new string[]{};
			NEXT_URL_LIST=new string[]{};
		}

		//解析開始
		public bool Search(string word)
		{
			bool ret=false;
			// The word is URL-encoded as UTF-8 so Japanese text survives the query string; a space
			// becomes '+'.
			word = System.Web.HttpUtility.UrlEncode(word,System.Text.Encoding.UTF8);
			// num=100 asks for 100 results per page, which is why get_NextURLList steps its start
			// offset by 100.
			string url="http://www.google.co.jp/search?num=100&hl=ja&lr=lang_ja&q="+word;
			// adder collects the '!'-prefixed link strings of the later pages; get_URLLIST puts
			// them after the first page's links.
			string adder="";
			try
			{
				//検索結果の１ページ目を取得
				string buf=PG.WebRequestResponse(url,enc_name);

				//次ページがあるときには、URLリストを取得
				NEXT_URL_LIST=get_NextURLList(buf);

				if(NEXT_URL_LIST.Length > 0)
				{
					for(int i=0;i<NEXT_URL_LIST.Length;i++)
						adder += get_URLLIST_from_NEXT(NEXT_URL_LIST[i]);
				}

				URL_LIST=get_URLLIST(buf,adder);
				// pager returns the text "ERROR" on a failed fetch, so that sentinel decides the
				// result. Scanning "ERROR" finds no http: link and gives an empty list.
				ret=buf!="ERROR";
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				URL_LIST=new string[]{};
			}
			// Search returns false when the first page can't be fetched or a step throws; URL_LIST
			// is then empty.
			chk_URL_LIST();	//重複チェック
			return ret;
		}

		private void chk_URL_LIST()
		{
			// Blanks every later copy of an entry, then rebuilds the array without blanks; e.g.
			// [a,b,a] becomes [a,b,""] and then [a,b].
			for(int i=0;i<URL_LIST.Length;i++)
			{
				if(URL_LIST[i] != "")
					for(int j=i+1;j<URL_LIST.Length;j++)
						if(URL_LIST[i]==URL_LIST[j])
							URL_LIST[j]="";
			}

			string buf="";
			for(int i=0;i<URL_LIST.Length;i++)
				if(URL_LIST[i] != "")
					buf=buf+"!"+URL_LIST[i];

			// If every entry was blank, buf stays "" and URL_LIST keeps its blank entries.
			if(buf != "")
				URL_LIST=buf.Substring(1).Split('!');
		}

		/// <summary>
		/// Looks for result-page links whose query ends in start=100, then start=200 and so on, and
		/// stops at the first offset that is not found. For each hit, e is the end of that marker
		/// and s is just past the nearest '&lt;a href=' before it. The href between them is kept
		/// with quotes and spaces removed and the host prefixed.
		/// </summary>
		private string[] get_NextURLList(string src)
		{
			string[] buf=new string [] {};
			char[] arr=new char[]{'!'};
			int s=0,e=0,i=100;
			string links="",st,start,result="";
			while(e>-1)
			{
				st="<a href=";
				start="&num=100&hl=ja&lr=lang_ja&start="+i.ToString()+"&sa=N";
				if(src.IndexOf(start,s+st.Length)>-1)
				{
					e=src.IndexOf(start,s+st.Length)+start.Length;
					s=src.LastIndexOf(st,e)+st.Length;
					if(e>-1)
					{
						result=src.Substring(s,e-s);
						// The link must contain /search?q= after its first character.
						if(result.IndexOf("/search?q=")>0)
							links=links+"!http://www.google.co.jp"+result.Replace("\"","").Replace(" ","");
					}
					i=i+100;
				}
				else
					e=-1;
			}
			if(links != "")
				buf=links.Substring(1).Split(arr);
			return buf;
		}

		private string[] get_URLLIST(string src, string adder)
		{
			string[] urlArray=new string [] {};
			try
			{
				string stag="http:";
				string etag="\"";
				string buf="";
				string ret="dummy";

				while(ret != "")
				{
					ret=PG.get_src_buf2(src,stag,etag);
					if(ret.IndexOf("<") > -1)
						ret=ret.Substring(0,ret.IndexOf("<"));

					if(ret.IndexOf(" ") > -1)
						ret=ret.Substring(0,ret.IndexOf(" "));

					if(ret.IndexOf("'") > -1)
						ret=ret.Substring(0,ret.IndexOf("'"));

					if(ret!="" && ret.IndexOf("search")<0 && ret.IndexOf("google")<0 && ret != "http://")
						buf=buf+"!"+ret;

					int s=src.IndexOf(ret);
					if(src.Length > s+ret.Length)
						src=src.Substring(s+ret.Length);
				}

				if(buf != "")
				{
					if(adder !="")
						buf=buf+adder;
					urlArray=buf.Substring(1).Split('!');
				}
				return urlArray;
			}
			catch(Exception)
			{
				return urlArray;
			}
		}

		public string get_URLLIST_from_NEXT(string url_NEXT)
		{
			string src=PG.WebRequestResponse(url_NEXT,enc_name);
			string U_Result="";
			try
			{
				string stag="http:";
				string etag="\"";
				string ret="dummy";

				while(ret != "")
				{
					ret=PG.get_src_buf2(src,stag,etag);
					if(ret.IndexOf("<") > -1)
						ret=ret.Substring(0,ret.IndexOf("<"));

					if(ret.IndexOf(" ") > -1)
						ret=ret.Substring(0,ret.IndexOf(" "));

					if(ret.IndexOf("'") > -1)
						ret=ret.Substring(0,ret.IndexOf("'"));

					if(ret!="" && ret.IndexOf("search")<0 && ret.IndexOf("google")<0 && ret != "http://")
						U_Result=U_Result+"!"+ret;

					int s=src.IndexOf(ret);
					if(src.Length > s+ret.Length)
						src=src.Substring(s+ret.Length);
				}
				return U_Result;
			}
			catch(Exception)
			{
				return U_Result;
			}
		}
	}
}
