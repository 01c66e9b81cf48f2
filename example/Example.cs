/*
 * Searches the web and blogs for the first command-line word, then prints each blog hit's
 * trackback data and newest feed post and pings it.
 */
using System;
using Galdenix.LIB;

//Example.exe WORD OWN_SITE_URL
//検索語でWeb検索とブログ検索をし、見つかった記事のTrackBack情報と最新記事を表示して、自サイトからPingを送る
public class Example
{
	public static void Main(string[] args)
	{
		string word=args[0];
		string site=args[1];

		G_SEARCH gs=new G_SEARCH();
		gs.Search(word);
		Console.WriteLine("Web search: "+string.Join(" ",gs.URL_LIST));

		G_SEARCH_BR br=new G_SEARCH_BR();
		br.Search(word);
		Console.WriteLine("Blog search: "+string.Join(" ",br.URL_LIST));

		pager pg=new pager();
		TrackBack tb=new TrackBack();
		foreach(string url in br.URL_LIST)
		{
			Console.WriteLine(url);
			string[] rdf=tb.get_tb_RDF(url,"EUC-JP",site);
			Console.WriteLine("  trackback: "+string.Join(" | ",rdf));

			string src=pg.WebRequestResponse(url,pg.get_enc_name(url,"EUC-JP"));
			string[] post=new RSS().getRSS(src,DateTime.Now);
			Console.WriteLine("  latest post: "+post[1]+" "+post[2]+" "+post[6]);

			// Own-site pages give an empty array and get no ping; slot 7 holds the charset and
			// slot 0 the ping URL.
			if(rdf.Length > 0)
				Console.WriteLine("  ping accepted: "+tb.tb_ping_do(rdf[7],rdf[0],word,site,word+" の記事からリンクしました","自サイト"));
		}
	}
}
