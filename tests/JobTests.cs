/*
 * Checks the library's offline parsing: date reading with clamping, pager's text cutting, the
 * Atom, RSS 1.0 and RSS 2.0 readers, the two trackback page parsers and the ListView row sorter.
 * The feed readers are checked through their private RDF field, read by reflection, which has the
 * same eight slots as get_RDF's result; feeds leave slot 0 empty and slot 7 null.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Galdenix.LIB.Tests
{
	public class JobTests
	{
		/// <summary>
		/// Out-of-range fields go to the nearest valid value: February 30 gives 28, month 13 gives
		/// 12, month or day 0 gives 1, year 0 gives 1; text around the date and any time part are
		/// dropped.
		/// </summary>
		[Theory]
		[InlineData("2007-01-05T10:00:00+09:00","2007-01-05")]
		[InlineData("Updated: 2007-01-05","2007-01-05")]
		[InlineData("2007-02-30","2007-02-28")]
		[InlineData("2007-13-05","2007-12-05")]
		[InlineData("2007-04-31","2007-04-30")]
		[InlineData("2007-00-00","2007-01-01")]
		[InlineData("0000-05-32","0001-05-31")]
		public void ToDate_reads_the_date_and_clamps_each_field(string src, string expected)
		{
			Assert.Equal(DateTime.Parse(expected),new date().ToDate(src));
		}

		[Fact]
		public void ToDate_without_a_date_gives_now()
		{
			// Reading the clock before and after the call bounds the fallback, which is the
			// current time.
			DateTime before=DateTime.Now;
			DateTime d=new date().ToDate("no date");
			Assert.InRange(d,before,DateTime.Now);
		}

		[Fact]
		public void Pager_cuts_tags_and_text_between_markers()
		{
			pager pg=new pager();
			// get_src_buf gives the text strictly between the markers, or an empty string if
			// either is missing; get_src_buf2 keeps the start marker; getTag returns the tag
			// holding the attribute, without its closing bracket; deleteTag keeps a lone '<'.
			Assert.Equal("b",pg.get_src_buf("a<b>c","<",">"));
			Assert.Equal("",pg.get_src_buf("a<b","<",">"));
			Assert.Equal("",pg.get_src_buf("ab","<title>","</title>"));
			Assert.Equal("<a href=1",pg.get_src_buf2("x<a href=1>y","<a",">"));
			Assert.Equal("",pg.get_src_buf2("xy","<a",">"));
			Assert.Equal("<a href=\"u\"",pg.getTag("x <a href=\"u\">t</a>","href"));
			Assert.Equal("",pg.getTag("x <a>t</a>","href"));
			Assert.Equal("bold and it",pg.deleteTag("<b>bold</b> and <i>it</i>"));
			Assert.Equal("a < b",pg.deleteTag("a < b"));
		}

		static string[] Slots(RSS r)
		{
			// GetField gives null if the field is renamed, and GetValue then throws.
			return (string[])typeof(RSS).GetField("RDF",BindingFlags.NonPublic|BindingFlags.Instance).GetValue(r);
		}

		/// <summary>
		/// Entries dated after this fixed day are skipped, so each feed's second entry is the one
		/// expected.
		/// </summary>
		static readonly DateTime Now=new DateTime(2007,1,10);

		[Fact]
		public void ATOM_takes_the_first_entry_not_newer_than_now()
		{
			RSS r=new RSS();
			r.ATOM("<feed><title>F</title><entry><title>New</title><updated>2007-01-12T08:00:00+09:00</updated></entry>"
				+"<entry><title>Old</title><link rel=\"alternate\" href=\"http://d/2\"/><category term=\"c\"/><summary>a<b>b</b></summary>"
				+"<author><name>taro</name></author><updated>2007-01-06T20:00:00+09:00</updated></entry></feed>",Now);
			// Summary tags are stripped (a<b>b</b> gives ab) and the date is kept as written.
			Assert.Equal(new[]{"","Old","http://d/2","c","ab","taro","2007-01-06T20:00:00+09:00",null},Slots(r));
		}

		[Fact]
		public void RSS1_takes_the_first_item_not_newer_than_now()
		{
			RSS r=new RSS();
			r.RSS1("<rdf:RDF><channel><title>C</title></channel><item><title>New</title><dc:date>2007-01-11</dc:date></item>"
				+"<item><title>Old</title><link>http://b/1</link><description>a<b>b</b></description><dc:creator>hanako</dc:creator>"
				+"<dc:date>2007-01-05</dc:date></item></rdf:RDF>",Now);
			Assert.Equal(new[]{"","Old","http://b/1","","ab","hanako","2007-01-05",null},Slots(r));
		}

		[Fact]
		public void RSS2_takes_the_excerpt_cut_at_255_and_an_RFC_822_date()
		{
			string text="[1] "+new string('x',300);
			RSS r=new RSS();
			r.RSS2("<rss version=\"2.0\"><channel><title>C</title><item><title>New</title><pubDate>2007-02-03</pubDate></item>"
				+"<item><title>Old</title><link>http://n/1</link><description><![CDATA[<b>"+text+"</b>]]></description>"
				+"<pubDate>Sun, 07 Jan 2007 12:00:00 +0900</pubDate></item></channel></rss>",Now);
			// text is 304 characters; after the CDATA wrapper and b tags go, the excerpt keeps the
			// first 255 and appends '...'.
			Assert.Equal(new[]{"","Old","http://n/1","",text.Substring(0,255)+"...","","Sun, 07 Jan 2007 12:00:00 +0900",null},Slots(r));
			r=new RSS();
			// Escaped tags are decoded and then stripped, and an item with only dc:date is still
			// taken.
			r.RSS2("<rss version=\"2.0\"><channel><item><title>T</title><description>&lt;b&gt;plain&lt;/b&gt; text</description>"
				+"<dc:date>2007-01-07</dc:date></item></channel></rss>",Now);
			Assert.Equal("plain text",Slots(r)[4]);
		}

		[Fact]
		public void Get_RDF_reads_the_embedded_trackback_data()
		{
			TrackBack tb=new TrackBack();
			string page="<html><!-- <rdf:RDF><rdf:Description trackback:ping=\"http://b/tb/1\" dc:title=\"T\" dc:identifier=\"http://b/1\""
				+" dc:subject=\"S\" dc:description=\"D\" dc:creator=\"C\" dc:date=\"2007-01-05\" /></rdf:RDF> --></html>";
			Assert.Equal(new[]{"http://b/tb/1","T","http://b/1","S","D","C","2007-01-05","EUC-JP"},tb.get_RDF(page,"EUC-JP"));
			// Without an RDF block all eight slots are null, the charset slot too.
			Assert.Equal(new string[8],tb.get_RDF("<html></html>","EUC-JP"));
		}

		[Fact]
		public void Get_RDF2_reads_the_EntryBlock_layout()
		{
			string text=new string('x',300);
			string page="<body><div class=\"TopTitle\"><a href=\"http://d/\">D</a></div>\n<div class=\"EntryBlock\">\n"
				+"\t<div class=\"EntryTitle\"><a href=\"/entry/2.html\">T</a></div>\n\t<span class=\"EntryWriteDate\">【2007-01-06】</span>\n"
				+"\t<span class=\"EntryCategory\">taro</span><div class=\"right\">S</div>\n\t<div class=\"EntryText\"><b>"+text+"</b></div>\n"
				+"\t<div class=\"TrackbackURLTitle\">URL <input value=\"http://d/tb/2\"></div>\n</div></body>";
			// The relative entry link is resolved against the TopTitle link, and the date is read
			// from inside the 【】 brackets.
			Assert.Equal(new[]{"http://d/tb/2","T","http://d/entry/2.html","S",text.Substring(0,255)+"...","taro","2007-01-06","UTF-8"},
				new TrackBack().get_RDF2(page,"UTF-8"));
		}

		[Fact]
		public void ListLineSort_orders_rows_by_one_column()
		{
			ListView lv=new ListView();
			foreach(string s in new[]{"9","10","2"})
				lv.Items.Add(new ListViewItem(new[]{"x",s}));
			lv.CreateControl();
			lv.ListViewItemSorter=new ListLineSort(1,true);
			// Cells compare as strings, so 10 sorts before 2; false reverses the order.
			Assert.Equal(new[]{"10","2","9"},lv.Items.Cast<ListViewItem>().Select(i=>i.SubItems[1].Text));
			lv.ListViewItemSorter=new ListLineSort(1,false);
			Assert.Equal(new[]{"9","2","10"},lv.Items.Cast<ListViewItem>().Select(i=>i.SubItems[1].Text));
		}
	}
}
