/*
 * Runs a Google blog search for a word and gathers the links on every result page. Search fetches
 * page one, and getPageList collects the URLs of the numbered result pages into PAGE_LIST.
 * get_URLLIST then fetches each page and extracts its links, and chk_URL_LIST drops repeats.
 * PAGE_BUF, URL_BUF and URL_LIST are reset at the start of each Search.
 */
using System;

namespace Galdenix.LIB
{
	public class G_SEARCH_BR
	{
		private string enc_name;
		private pager PG;
		public string URL_BUF;
		public string[] URL_LIST;
		public string PAGE_BUF;
		public string[] PAGE_LIST;

		public G_SEARCH_BR()
		{
			enc_name="UTF-8";
			PG=new pager();
			URL_BUF="";
			URL_LIST=new string[]{};
			PAGE_BUF="";
			PAGE_LIST=new string[]{};
		}

		private void init()
		{
			URL_BUF="";
			URL_LIST=new string[]{};
			PAGE_BUF="";
		}

		//解析開始
		public bool Search(string word)
		{
			init();
			bool ret=false;
			word = System.Web.HttpUtility.UrlEncode(word,System.Text.Encoding.UTF8);
			string url="http://blogsearch.google.co.jp/blogsearch?hl=ja&num=100&c2coff=1&ie=UTF-8&lr=lang_ja&sa=N&start=0&q="+word;
			// Page one's URL goes into PAGE_BUF first, so it becomes PAGE_LIST[0] and links back
			// to it are skipped.
			PAGE_BUF=PAGE_BUF+"!"+url;
			try
			{
				string buf=PG.WebRequestResponse(url,enc_name);
				// Only the first fetch decides the result; later pages that fail do not make
				// Search return false.
				ret=buf!="ERROR";

				//URLリスト取得
				getPageList(buf);

				for(int i=0;i<PAGE_LIST.Length;i++)
					URL_BUF+=get_URLLIST(PAGE_LIST[i]);
				// Every chunk starts with '!', so Substring(1) only drops the leading separator.
				// If no page gave anything, the throw is caught and URL_LIST stays empty.
				URL_LIST=URL_BUF.Substring(1).Split('!');
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
			}
			chk_URL_LIST();	//重複チェック
			return ret;
		}

		/// <summary>
		/// Limits src to the block between the result-pages label and the next &lt;/table&gt;. It
		/// then repeatedly takes the tag around the next "blogsearch", pulls its href and removes
		/// that URL from src so the next round finds another. The loop ends when no tag or href is
		/// left.
		/// </summary>
		private void getPageList(string src)
		{
			//検索結果１ページ分
			src=PG.get_src_buf(src,"検索結果ページ","</table>");

			//URリストを作成
			string Ret="!!!!";
			while(Ret != "")
			{
				Ret=PG.getTag(src,"blogsearch");
				if(Ret != "")
				{
					Ret=PG.get_src_buf(Ret,"<a href=\"","\"");		//URL取り出し
					// The check is by substring, so a URL contained in one already stored is
					// skipped.
					if(PAGE_BUF.IndexOf(Ret) < 0)
						PAGE_BUF=PAGE_BUF+"!"+Ret;
					if(Ret != "")
						src=src.Replace(Ret,"");
				}
			}
			PAGE_LIST=PAGE_BUF.Substring(1).Split('!');
		}

		private void chk_URL_LIST()
		{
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

			if(buf != "")
				URL_LIST=buf.Substring(1).Split('!');
		}

		/// <summary>
		/// Fetches one result page and keeps the text between the date-order label and the
		/// result-pages label. It takes each anchor tag in turn, removes it from src and adds its
		/// href. Wrapping both sides in '!' makes the repeat check an exact match. A failure
		/// returns the links found so far.
		/// </summary>
		private string get_URLLIST(string page_url)
		{
			string ret="";
			try
			{
				string src=PG.WebRequestResponse(page_url,enc_name);
				src=PG.get_src_buf(src,"日付順","検索結果ページ");

				//URリストを作成
				string Ptag="!!!!";
				while(Ptag != "")
				{
					Ptag=PG.getTag(src,"a href");
					if(Ptag != "")
						src=src.Replace(Ptag,"");
					Ptag=PG.get_src_buf(Ptag,"<a href=\"","\"");		//URL取り出し
					if(Ptag != "" && (ret+"!").IndexOf("!"+Ptag+"!") < 0)
						ret=ret+"!"+Ptag;
				}
			}
			catch(Exception)
			{}
			return ret;
		}
	}
}
