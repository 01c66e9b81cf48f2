using System;
using System.Web;

namespace Galdenix.LIB
{
	/// <summary>
	/// Finds a page's feed and fills an 8-slot array from the first post not newer than now: 1
	/// title, 2 link, 3 category, 4 excerpt, 5 author, 6 date, with 0 empty. Each getRSS call
	/// starts from empty slots.
	/// </summary>
	public class RSS
	{
		pager pg=new pager();
		date dt=new date();

		//格納先
		string[] RDF=new string [8];

		public RSS()
		{}

		//RSSのタイプ判別
		public string[] getRSS(string src,DateTime now)
		{
			//<link>タグからRSSのタイプを判別する
			//　--RSS2.0
			//　--RSS
			//　--RDF
			RDF=new string [8];
			string LinkTag=pg.get_src_buf2(src,"<link rel=\"alternate\"",">");
			string url=pg.get_src_buf(LinkTag,"href=\"","\"");
			string feed=pg.WebRequestResponse(url,"UTF-8");
			//フィードのないページ、取得できないフィードは空のまま
			if(feed=="ERROR")
				return RDF;

			if(LinkTag.IndexOf("application/atom+xml") > -1)
				ATOM(feed,now);
			else
			{
				if(LinkTag.IndexOf("application/rss+xml") > -1 && 
					(LinkTag.IndexOf("RSS 2.0") > -1 || LinkTag.IndexOf("rss 2.0") > -1)
				  )
					RSS2(feed,now);
				else
				{
					if(LinkTag.IndexOf("application/rss+xml") > -1 && 
						(LinkTag.IndexOf("RSS 1.0") > -1 || LinkTag.IndexOf("rss 1.0") > -1)
					  )
						RSS1(feed,now);
					else
					{
						if(LinkTag.IndexOf("application/rss+xml") > -1 &&
							(LinkTag.IndexOf("RSS") > -1 || LinkTag.IndexOf("rss") > -1))
							if(feed.IndexOf("rss version=\"2.0\"") > -1)
								RSS2(feed,now);
							else
								RSS1(feed,now);
					}
				}
			}
			return RDF;
		}

		//ATOM_0.3
		public void ATOM(string feed,DateTime now)
		{
			//指定日時以上のものは取得しない
			

			//記事タグ内をチェックする
			string Ite=feed.Substring(feed.IndexOf("<entry>"));
			//RSSチャンネル内部
			do
			{
				// Fields below are read from Ite, which starts at the current entry, so each tag's
				// first match belongs to that entry.
				string item=pg.get_src_buf2(Ite,"<entry>","</entry>");
				string s_date=pg.get_src_buf(item,"<updated>","</updated>");
				DateTime day=dt.ToDate(s_date);
				// The entry is taken when day is on or before now.
				if(DateTime.Compare(now,day)> -1)	//日付のチェック
				{
					RDF[0]="";
					RDF[1]=pg.get_src_buf(Ite,"<title>","</title>");
					RDF[2]=pg.get_src_buf(
						pg.get_src_buf(Ite,"<link rel=\"alternate\"",">"),
						"href=\"","\"");
					RDF[3]=pg.get_src_buf(Ite,"<category term=\"","\"");
					RDF[4]=pg.deleteTag(pg.get_src_buf(Ite,"<summary>","</summary>"));
					RDF[5]=pg.get_src_buf(Ite,"<name>","</name>");
					RDF[6]=s_date;	//日付
				}
				else
					Ite=Ite.Substring(Ite.IndexOf("</entry>")+8);
			}while(RDF[1]==null && Ite.IndexOf("</entry>") > -1);
		}

		//RSS1.0
		public void RSS1(string feed,DateTime now)
		{
			//指定日時以上のものは取得しない

			//記事タグ内をチェックする
			string Ite=feed.Substring(feed.IndexOf("</channel>"));
			//RSSチャンネル内部
			do
			{
				string item=pg.get_src_buf2(Ite,"<item","</item>");
				string s_date=pg.get_src_buf(item,"<dc:date>","</dc:date>");
				DateTime day=dt.ToDate(s_date);
				if(DateTime.Compare(now,day)>=0)	//日付のチェック
				{
					RDF[0]="";
					RDF[1]=pg.get_src_buf(Ite,"<title>","</title>");
					RDF[2]=pg.get_src_buf(Ite,"<link>","</link>");
					RDF[3]="";
					RDF[4]=pg.deleteTag(pg.get_src_buf(Ite,"<description>","</description>"));
					RDF[5]=pg.get_src_buf(Ite,"<dc:creator>","</dc:creator>");
					RDF[6]=s_date;	//日付
				}
				else
					Ite=Ite.Substring(Ite.IndexOf("</item>")+7);
			}while(RDF[1]==null && Ite.IndexOf("</item>") > -1);
		}

		//RSS2.0
		public void RSS2(string feed,DateTime now)
		{
			//指定日時以上のものは取得しない

			//記事タグ内をチェックする
			string Ite=feed.Substring(feed.IndexOf("<item>"));
			//RSSチャンネル内部
			do
			{
				string item=pg.get_src_buf2(Ite,"<item>","</item>");
				string s_date=pg.get_src_buf(item,"<pubDate>","</pubDate>");
				// pubDate is tried first, then dc:date. ToDate reads a pubDate in its RFC 822 form.
				if(s_date=="")
					s_date=pg.get_src_buf(item,"<dc:date>","</dc:date>");
				DateTime day=dt.ToDate(s_date);
				if(DateTime.Compare(now,day)>=0)	//日付のチェック
				{
					RDF[0]="";
					RDF[1]=pg.get_src_buf(Ite,"<title>","</title>");
					RDF[2]=pg.get_src_buf(Ite,"<link>","</link>");
					RDF[3]="";
					// The CDATA markers are dropped and escaped text is decoded before tags are
					// removed. Excerpts over 255 characters are cut and end in '...'.
					RDF[4]=pg.deleteTag(HttpUtility.HtmlDecode(pg.get_src_buf(Ite,"<description>","</description>").Replace("<![CDATA[","").Replace("]]>","")));
					if(RDF[4].Length>255)
						RDF[4]=RDF[4].Substring(0,255)+"...";
					RDF[5]="";
					RDF[6]=s_date;	//日付
				}
				else
					Ite=Ite.Substring(Ite.IndexOf("</item>")+7);
			}while(RDF[1]==null && Ite.IndexOf("</item>") > -1);
		}

	}
}
