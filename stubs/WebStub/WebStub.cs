// A stand-in for the web that Galdenix.LIB reads, for its tests and its example. It is reached as
// an HTTP proxy on 127.0.0.1 and serves the files under a folder as their sites (FOLDER/HOST/PATH),
// answers the web search and the blog search from those files, and takes trackback pings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace Stubs
{
	public class WebStub
	{
		private TcpListener listener;
		private string folder;
		public List<Dictionary<string,string>> Pings=new List<Dictionary<string,string>>();

		public WebStub(int port, string folder)
		{
			this.folder=Path.GetFullPath(folder);
			listener=new TcpListener(IPAddress.Loopback,port);
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		//WebStub.exe PORT FOLDER
		public static void Main(string[] args)
		{
			WebStub stub=new WebStub(int.Parse(args[0]),args[1]);
			stub.Start();
			Console.WriteLine("WebStub on 127.0.0.1:"+stub.Port+" for "+stub.folder);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			listener.Start();
			Thread t=new Thread(()=>
			{
				while(true)
					using(TcpClient c=listener.AcceptTcpClient())
						Serve(c.GetStream());
			});
			t.IsBackground=true;
			t.Start();
		}

		//プロキシ形式のリクエスト　GET http://HOST/PATH HTTP/1.1
		private void Serve(NetworkStream ns)
		{
			string head="";
			while(!head.EndsWith("\r\n\r\n"))
			{
				int b=ns.ReadByte();
				if(b<0)
					return;
				head+=(char)b;
			}
			string[] req=head.Substring(0,head.IndexOf("\r\n")).Split(' ');
			Uri u=new Uri(req[1]);
			Dictionary<string,string> q=Form(u.Query.TrimStart('?'),Encoding.UTF8);
			// Any POST, to any host or path, is taken as a TrackBack ping and answered here, where
			// a real site routes by path and may refuse it.
			if(req[0]=="POST")
			{
				if(head.ToLower().Contains("expect: 100-continue"))
					ns.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"),0,25);
				byte[] body=new byte[int.Parse(Header(head,"content-length:"))];
				for(int n=0;n<body.Length;)
					n+=ns.Read(body,n,body.Length-n);
				//本文は Content-Type の charset でURLエンコードされている（なければ UTF-8）
				Answer(ns,"200 OK",Ping(u,Form(Encoding.ASCII.GetString(body),Encoding.GetEncoding(Header(head,"charset=") ?? "UTF-8"))));
			}
			else if(u.Host=="www.google.co.jp" && u.AbsolutePath=="/search")
				Answer(ns,"200 OK",Search(false,q));
			else if(u.Host=="blogsearch.google.co.jp" && u.AbsolutePath=="/blogsearch")
				Answer(ns,"200 OK",Search(true,q));
			else
			{
				string file=Path.Combine(folder,u.Host+Uri.UnescapeDataString(u.AbsolutePath));
				if(File.Exists(file))
					Answer(ns,"200 OK",File.ReadAllBytes(file));
				else
					Answer(ns,"404 Not Found",Encoding.ASCII.GetBytes("Not Found"));
			}
		}

		//ヘッダの name に続く値、行末まで（なければ null）
		private static string Header(string head, string name)
		{
			int i=head.ToLower().IndexOf(name);
			if(i<0)
				return null;
			string v=head.Substring(i+name.Length);
			return v.Substring(0,v.IndexOf("\r\n")).Trim();
		}

		private static void Answer(Stream s, string status, byte[] body)
		{
			// Every answer is sent as text/html with no charset header, whatever the file holds,
			// so clients must find the charset in the body.
			byte[] h=Encoding.ASCII.GetBytes("HTTP/1.1 "+status+"\r\nContent-Type: text/html\r\nContent-Length: "+body.Length+"\r\nConnection: close\r\n\r\n");
			s.Write(h,0,h.Length);
			s.Write(body,0,body.Length);
		}

		private static Dictionary<string,string> Form(string src, Encoding enc)
		{
			Dictionary<string,string> ret=new Dictionary<string,string>();
			foreach(string p in src.Split('&'))
				if(p.IndexOf('=')>0)
					ret[p.Substring(0,p.IndexOf('='))]=HttpUtility.UrlDecode(p.Substring(p.IndexOf('=')+1),enc);
			return ret;
		}

		//TrackBack-Ping　urlがあれば記録して error 0
		private byte[] Ping(Uri u, Dictionary<string,string> f)
		{
			string res="<error>1</error><message>url is missing</message>";
			if(f.ContainsKey("url") && f["url"]!="")
			{
				lock(Pings)
					Pings.Add(f);
				Console.WriteLine("ping "+u+" "+string.Join(" ",f.Select(p=>p.Key+"="+p.Value)));
				res="<error>0</error>";
			}
			return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><response>"+res+"</response>");
		}

		//q を含むファイル　１ページ100件
		private byte[] Search(bool blog, Dictionary<string,string> q)
		{
			string word=q.ContainsKey("q") ? q["q"] : "";
			int start=q.ContainsKey("start") ? int.Parse(q["start"]) : 0;
			// Hits are every served file whose decoded text contains the query as a plain
			// substring, in ordinal path order, unlike a real search engine's ranking.
			List<string> m=Directory.GetFiles(folder,"*",SearchOption.AllDirectories)
				.Where(f=>Read(f).Contains(word))
				.Select(f=>f.Substring(folder.Length+1).Replace('\\','/'))
				.OrderBy(f=>f,StringComparer.Ordinal).ToList();
			StringBuilder b=new StringBuilder("<html><body>\n");
			if(blog)
				b.Append("日付順\n");
			else if(start==0)
				for(int p=100;p<m.Count;p+=100)
					b.Append("<a href=\"/search?q="+Uri.EscapeDataString(word)+"&num=100&hl=ja&lr=lang_ja&start="+p+"&sa=N\">"+(p/100+1)+"</a>\n");
			for(int i=start;i<m.Count && i<start+100;i++)
				b.Append("<a href=\"http://"+m[i]+"\">"+(i+1)+"</a>\n");
			if(blog)
			{
				b.Append("検索結果ページ<table><tr>\n");
				for(int p=0;p<m.Count;p+=100)
					if(p!=start)
						b.Append("<td><a href=\"http://blogsearch.google.co.jp/blogsearch?hl=ja&num=100&c2coff=1&ie=UTF-8&lr=lang_ja&sa=N&start="+p+"&q="+Uri.EscapeDataString(word)+"\">"+(p/100+1)+"</a></td>\n");
				b.Append("</tr></table>\n");
			}
			return Encoding.UTF8.GetBytes(b.Append("</body></html>").ToString());
		}

		//charset= の文字コードで読む（なければ UTF-8）
		private static string Read(string file)
		{
			byte[] b=File.ReadAllBytes(file);
			string head=Encoding.ASCII.GetString(b);
			Encoding enc=Encoding.UTF8;
			if(head.IndexOf("charset=")>-1)
				enc=Encoding.GetEncoding(new string(head.Substring(head.IndexOf("charset=")+8).TrimStart('"','\'')
					.TakeWhile(c=>char.IsLetterOrDigit(c) || c=='-' || c=='_').ToArray()));
			return enc.GetString(b);
		}
	}
}
