/*
 * Sends TrackBack pings and reads the ping data a page publishes. tb_ping_do posts url, title,
 * excerpt and blog_name as a form to a ping URL and judges success from the reply's <error>
 * element. get_tb_RDF fetches a page with a detected charset and fills an 8-slot array: ping URL,
 * title, source URL, category, excerpt, author, date, charset. It fills it either from an embedded
 * RDF block or from fixed div classes. Exceptions are swallowed, so callers see false or an empty
 * array.
 */
using System;
using System.Net;
using System.IO;
using System.Collections;
using System.Text;
using System.Web;

namespace Galdenix.LIB
{
	public class TrackBack
	{
		pager PG=new pager();

		public TrackBack()
		{}

		//指定したTrackBack-Pingを送信する
		//　※新規のみ(リンクは削除しない）
		public bool tb_ping_do(string enc_name,string ping_url,string title,string source_url,string excerpt,string blog_name)
		{
			bool ret=false;
			try
			{
				//parameter
				string param="";
				Hashtable ht=new Hashtable ();
				ht["url"]=source_url;
				ht["title"]=title;
				ht["excerpt"]=excerpt;
				ht["blog_name"]=blog_name;

				//文字コード設定
				Encoding encoding=Encoding.GetEncoding(enc_name);

				//POSTするパラメーターを生成
				foreach(string key in ht.Keys)
					param += String.Format("{0}={1}&",key,HttpUtility.UrlEncode((string)ht[key],encoding));
				// Drops the trailing '&'.
				param=param.Substring(0,param.Length-1);
				
				//POSTするデータをバイト型配列に格納
				byte[] PostParam=Encoding.UTF8.GetBytes(param);

				//リクエスト生成
				HttpWebRequest request=(HttpWebRequest)WebRequest.Create(ping_url);
				request.Method="POST";
				request.ContentType="application/x-www-form-urlencoded; charset="+enc_name;
				request.ContentLength=PostParam.Length;

				//リクエスト ストリームに書き込み
				Stream pStream=request.GetRequestStream();
				pStream.Write(PostParam,0,PostParam.Length);
				pStream.Close();

				request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows XP)"; 

				//レスポンス作成と、データストリームの取り出し
				WebResponse response=request.GetResponse();
				Stream streamResponse=response.GetResponseStream();
				StreamReader streamReader=new StreamReader(streamResponse,encoding);
				ret=chk_TB_res(streamReader.ReadToEnd());

				streamReader.Close();	//StreamReader の閉塞
				streamResponse.Close();
			}
			catch(Exception)
			{}
			return ret;
		}

		//TrackBackの送信が成功したかどうか
		private bool chk_TB_res(string src)
		{
			string st="<error>";
			string ed="</error>";
			string buf=PG.get_src_buf(src,st,ed);

			// Success requires the first <error> element to hold exactly "0"; a missing element
			// gives "" and false.
			if(buf=="0")
				return true;
			return false;
		}

		//指定URLからRDFリソースを取得
		public string[] get_tb_RDF(string url, string enc_name, string U_URL)
		{
			string[] ret=new string [] {};
			try
			{
				// The page is fetched once as EUC-JP just to read its charset, then fetched again
				// in that charset.
				string chk=PG.get_enc_name(url,"EUC-JP");
				string src=PG.WebRequestResponse(url,chk);

				//自サイトのページではないことを認識
				if(src.IndexOf(U_URL)==-1)
				{
					//TrackBack-PingのURLを取得できるか
					if(src.IndexOf("RDF") > -1 && (src.IndexOf("trackback:ping=\"") > -1) ||
						src.IndexOf("rdf") > -1 && (src.IndexOf("trackback:ping=\"") > -1) )
						ret=get_RDF(src,chk);
					else
						if(src.IndexOf(@"<div class=""TrackbackURLTitle"">") > -1)
							ret=get_RDF2(src,chk);
				}
			}
			catch(Exception)
			{}
			return ret;
		}

		//<rdf,RDF>～<rdf,RDF>を取得する
		public string[] get_RDF(string src, string enc_name)
		{
			string st="<rdf:RDF";
			string ed="/rdf:RDF>";
			string buf=PG.get_src_buf(src,st,ed);
			// When no RDF block is found, all eight slots stay null.
			string[] ret=new string [8];

			if(buf!="")
			{
				ret[0]=PG.get_src_buf(buf,"trackback:ping=\"","\"");	//URL
				ret[1]=PG.get_src_buf(buf,"dc:title=\"","\"");		//title
				ret[2]=PG.get_src_buf(buf,"dc:identifier=\"","\"");	//source_url
				ret[3]=PG.get_src_buf(buf,"dc:subject=\"","\"");	//category
				ret[4]=PG.get_src_buf(buf,"dc:description=\"","\"");	//excerpt
				ret[5]=PG.get_src_buf(buf,"dc:creator=\"","\"");	//author
				ret[6]=PG.get_src_buf(buf,"dc:date=\"","\"");		//date
				ret[7]=enc_name;					//charset
			}
			return ret;
		}

		public string[] get_RDF2(string src, string enc_name)
		{
			// Tabs and newlines are removed so the div markers match across line breaks.
			src=src.Replace("\t","").Replace("\n","");
			string st="EntryBlock";
			string ed="</body>";
			string buf=PG.get_src_buf(src,st,ed);
			string[] ret=new string [8];

			if(buf!="")
			{
				// tmp is the site link from the TopTitle block, cut before its closing slash and
				// quote; it is put before the entry's href to form the source URL.
				string tmp=PG.get_src_buf(PG.get_src_buf(src,"TopTitle","</div>"),"<a href=\"","/\">");
				ret[0]=PG.get_src_buf(PG.get_src_buf(buf,"<div class=\"TrackbackURLTitle\">","</div>"),"value=\"","\"");	//URL
				ret[1]=PG.deleteTag(PG.get_src_buf(buf,"<div class=\"EntryTitle\">","</div>"));		//title
				ret[2]=tmp+PG.get_src_buf(PG.get_src_buf(buf,"<div class=\"EntryTitle\">","</div>"),"<a href=\"","\">");	//source_url
				ret[3]=PG.get_src_buf(buf,@"<div class=""right"">","</div>");			//category
				ret[4]=PG.deleteTag(PG.get_src_buf(buf,"<div class=\"EntryText\">","</div>"));	//excerpt
				// Excerpts over 255 characters are cut and end in '...'.
				if(ret[4].Length > 255)
					ret[4]=ret[4].Substring(0,255)+"...";
				ret[5]=PG.deleteTag(PG.get_src_buf(buf,"<span class=\"EntryCategory\">","</span>"));	//author
				// The date text has its 【 】 brackets removed.
				ret[6]=PG.deleteTag(PG.get_src_buf(buf,"<span class=\"EntryWriteDate\">","</span>")).Replace("【","").Replace("】","");	//date
				ret[7]=enc_name;					//charset
			}
			return ret;
		}

		/// <summary>
		/// Returns the text after the first param_name up to the next double quote, or "" when the
		/// name is absent. If no quote follows, ed is -1 and Substring throws.
		/// </summary>
		private string get_RDF_param(string src, string param_name)
		{
			string param_value="";
			int st=src.IndexOf(param_name);
			if(st!=-1)
			{
				//パラメータバリューの始まり
				st+=param_name.Length;

				//終わり
				int ed=src.IndexOf("\"",st);	//ここまでがパラメータバリュー

				param_value=src.Substring(st,ed-st);
			}
			return param_value;
		}

	}
}
