/*
 * Drives the library's network code through two WebStub proxies on system-chosen ports, one
 * serving the sites folder and one serving generated pages. Each test first points
 * WebRequest.DefaultWebProxy at the stub it needs; a proxy on loopback port 1, where nothing
 * listens, stands for an unreachable network.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Stubs;
using Xunit;

namespace Galdenix.LIB.Tests
{
	//スタブのWebを通すテスト（プロキシを切り替えるので同じクラスで順に走る）
	public class WebTests
	{
		/// <summary>
		/// Climbs from the test output folder back to stubs/sites, so it depends on the build's
		/// folder depth.
		/// </summary>
		static readonly WebStub Sites=Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"../../../../stubs/sites"));
		static readonly WebStub Pages=Start(MakePages());

		static WebStub Start(string folder)
		{
			WebStub stub=new WebStub(0,folder);
			stub.Start();
			return stub;
		}

		//150件の検索結果と charset のないページ
		static string MakePages()
		{
			// Subfolder names act as host names, since the stub maps HOST/PATH to files.
			string dir=Path.Combine(Path.GetTempPath(),"galdenix-"+Guid.NewGuid());
			Directory.CreateDirectory(Path.Combine(dir,"p.example.jp"));
			for(int i=0;i<150;i++)
				File.WriteAllText(Path.Combine(dir,"p.example.jp",i+".html"),"<p>paging</p>");
			Directory.CreateDirectory(Path.Combine(dir,"plain.example.jp"));
			File.WriteAllText(Path.Combine(dir,"plain.example.jp","index.html"),"<html><head><title>plain</title></head></html>");
			return dir;
		}

		static void Use(WebStub stub)
		{
			WebRequest.DefaultWebProxy=new WebProxy("http://127.0.0.1:"+stub.Port);
		}

		//つながらないプロキシ
		static void UseNone()
		{
			WebRequest.DefaultWebProxy=new WebProxy("http://127.0.0.1:1");
		}

		static readonly string[] PagingURLs=Enumerable.Range(0,150).Select(i=>"http://p.example.jp/"+i+".html").ToArray();

		[Fact]
		public void G_SEARCH_collects_the_first_and_further_pages()
		{
			Use(Pages);
			G_SEARCH gs=new G_SEARCH();
			Assert.True(gs.Search("paging"));
			// The stub links the second page only from the first, so one further URL is expected;
			// results are compared sorted, as their order is not checked.
			Assert.Equal(new[]{"http://www.google.co.jp/search?q=paging&num=100&hl=ja&lr=lang_ja&start=100&sa=N"},gs.NEXT_URL_LIST);
			Assert.Equal(PagingURLs.OrderBy(u=>u),gs.URL_LIST.OrderBy(u=>u));
			gs=new G_SEARCH();
			gs.Search("nothing");
			Assert.Empty(gs.URL_LIST);
			Assert.Empty(gs.NEXT_URL_LIST);
			gs.Search("paging");
			// A search that cannot connect returns false and leaves URL_LIST empty rather than
			// holding the earlier results.
			UseNone();
			Assert.False(gs.Search("paging"));
			Assert.Empty(gs.URL_LIST);
		}

		[Fact]
		public void G_SEARCH_BR_collects_every_result_page()
		{
			Use(Pages);
			G_SEARCH_BR br=new G_SEARCH_BR();
			br.Search("paging");
			// PAGE_LIST holds the start=0 page as well, though the stub's first page links only to
			// start=100; a search with no hits still keeps that page and returns true.
			Assert.Equal(new[]{"http://blogsearch.google.co.jp/blogsearch?hl=ja&num=100&c2coff=1&ie=UTF-8&lr=lang_ja&sa=N&start=0&q=paging",
				"http://blogsearch.google.co.jp/blogsearch?hl=ja&num=100&c2coff=1&ie=UTF-8&lr=lang_ja&sa=N&start=100&q=paging"},br.PAGE_LIST);
			Assert.Equal(PagingURLs.OrderBy(u=>u),br.URL_LIST.OrderBy(u=>u));
			Assert.True(br.Search("nothing"));
			Assert.Single(br.PAGE_LIST);
			Assert.Empty(br.URL_LIST);
			UseNone();
			Assert.False(br.Search("paging"));
		}

		[Theory]
		[InlineData("http://blog.example.jp/2007/01/kuri.html","EUC-JP","栗のおやつ","http://blog.example.jp/2007/01/kuri.html")]
		[InlineData("http://diary.example.jp/entry/2.html","UTF-8","切り方","http://diary.example.jp/entry/2.html")]
		[InlineData("http://news.example.jp/2007/0107.html","UTF-8","新春の和菓子","http://news.example.jp/2007/0107.html")]
		public void GetRSS_reads_the_feed_that_a_page_links(string url, string enc, string title, string link)
		{
			Use(Sites);
			string src=new pager().WebRequestResponse(url,enc);
			string[] post=new RSS().getRSS(src,new DateTime(2007,1,10));
			Assert.Equal(title,post[1]);
			Assert.Equal(link,post[2]);
		}

		[Fact]
		public void GetRSS_reads_each_page_anew_on_one_instance()
		{
			Use(Sites);
			pager pg=new pager();
			RSS r=new RSS();
			Assert.Equal("栗のおやつ",r.getRSS(pg.WebRequestResponse("http://blog.example.jp/2007/01/kuri.html","EUC-JP"),new DateTime(2007,1,10))[1]);
			Assert.Equal("新春の和菓子",r.getRSS(pg.WebRequestResponse("http://news.example.jp/2007/0107.html","UTF-8"),new DateTime(2007,1,10))[1]);
			// On the same instance, a page with no feed link and a feed link that yields nothing
			// both give eight nulls, so nothing from earlier reads remains.
			Assert.Equal(new string[8],r.getRSS("<html><head></head></html>",new DateTime(2007,1,10)));
			Assert.Equal(new string[8],r.getRSS("<link rel=\"alternate\" type=\"application/atom+xml\" href=\"http://news.example.jp/none.xml\" />",new DateTime(2007,1,10)));
		}

		[Fact]
		public void Get_tb_RDF_reads_blog_pages_but_not_the_own_site()
		{
			Use(Sites);
			TrackBack tb=new TrackBack();
			string[] rdf=tb.get_tb_RDF("http://blog.example.jp/2007/01/kuri.html","EUC-JP","http://mysite.example.jp/");
			Assert.Equal(new[]{"http://blog.example.jp/tb/12","栗のおやつ","EUC-JP"},new[]{rdf[0],rdf[1],rdf[7]});
			rdf=tb.get_tb_RDF("http://diary.example.jp/entry/2.html","EUC-JP","http://mysite.example.jp/");
			// The diary page reports UTF-8 though fetched as EUC-JP, so the charset slot comes
			// from the page.
			Assert.Equal(new[]{"http://diary.example.jp/tb/2","http://diary.example.jp/entry/2.html","UTF-8"},new[]{rdf[0],rdf[2],rdf[7]});
			// With the own site set to the page's host, nothing is returned.
			Assert.Empty(tb.get_tb_RDF("http://blog.example.jp/2007/01/kuri.html","EUC-JP","http://blog.example.jp/"));
		}

		[Fact]
		public void Tb_ping_do_is_accepted_with_a_source_url_only()
		{
			Use(Sites);
			TrackBack tb=new TrackBack();
			// Arguments run charset, ping URL, title, source URL, excerpt, blog name; the stub's
			// last recorded ping shows what arrived.
			Assert.True(tb.tb_ping_do("UTF-8","http://blog.example.jp/tb/12","栗の話","http://mysite.example.jp/1","栗を食べた","私の日記"));
			var ping=Sites.Pings.Last();
			Assert.Equal(new[]{"http://mysite.example.jp/1","栗の話","栗を食べた","私の日記"},new[]{ping["url"],ping["title"],ping["excerpt"],ping["blog_name"]});
			// An empty source URL draws error 1 from the stub and gives false.
			Assert.False(tb.tb_ping_do("UTF-8","http://blog.example.jp/tb/12","栗の話","","栗を食べた","私の日記"));
			// Ampersand, equals, percent and plus survive EUC-JP form encoding, so the values are
			// escaped and the charset is sent.
			Assert.True(tb.tb_ping_do("EUC-JP","http://blog.example.jp/tb/12","栗&栗鼠=100%+","http://mysite.example.jp/?p=1&c=2","栗","私の日記"));
			ping=Sites.Pings.Last();
			Assert.Equal(new[]{"http://mysite.example.jp/?p=1&c=2","栗&栗鼠=100%+"},new[]{ping["url"],ping["title"]});
		}

		[Fact]
		public void Pager_fetches_pages_in_their_charset()
		{
			Use(Sites);
			pager pg=new pager();
			Assert.Contains("<h1>栗のおやつ</h1>",pg.WebRequestResponse("http://blog.example.jp/2007/01/kuri.html","EUC-JP"));
			// A missing page yields the text ERROR instead of an exception.
			Assert.Equal("ERROR",pg.WebRequestResponse("http://blog.example.jp/none.html","UTF-8"));
			Assert.Equal("EUC-JP",pg.get_enc_name("http://blog.example.jp/2007/01/kuri.html","EUC-JP"));
			// Both a missing page and a page without a charset give Shift_JIS, whatever the second
			// argument.
			Assert.Equal("Shift_JIS",pg.get_enc_name("http://blog.example.jp/none.html","EUC-JP"));
			Use(Pages);
			Assert.Equal("Shift_JIS",pg.get_enc_name("http://plain.example.jp/index.html","EUC-JP"));
		}
	}
}
