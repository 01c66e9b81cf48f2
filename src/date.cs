/*
 * Turns date text into a DateTime. The first yyyy-mm-dd found is clamped by chk_Date and parsed,
 * other text goes to an invariant-culture TryParse, and unreadable text gives DateTime.Now.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
namespace Galdenix.LIB
{
	public class date
	{
		Regex regex=new Regex("[0-9][0-9][0-9][0-9]-[0-9][0-9]-[0-9][0-9]");

		public date()
		{
		}


		//---------------------------
		//文字列から日付型に変換
		public DateTime ToDate(string str)
		{
			DateTime date=DateTime.Now;
			Match m=regex.Match(str);
			if(m.Success)
			{
				// Only the date part is kept, so "2005-03-04T10:00:00+09:00" becomes "2005-03-04"
				// at midnight.
				str=str.Substring(m.Index,10);
				str=chk_Date(str);
				date=DateTime.Parse(str);
			}
			//RFC 822 など（RSS 2.0 の pubDate）
			else if(!DateTime.TryParse(str,CultureInfo.InvariantCulture,DateTimeStyles.None,out date))
				date=DateTime.Now;
			return date;
		}

		private string chk_Date(string src)
		{
			// Clamps each part into range: year 0000 becomes 0001, month 13 becomes 12, and
			// "2005-04-31" becomes "2005-04-30". February is capped at 28 even in leap years.
			string [] str=src.Split('-');
			//１年
			if(int.Parse(str[0])<1)
				str[0]="0001";
			//月
			if(int.Parse(str[1])<1)
				str[1]="01";
			else if(int.Parse(str[1])>12)
				str[1]="12";
			//日
			if(int.Parse(str[2])<1)
				str[2]="01";
			if(int.Parse(str[1])==2)
			{
				if(int.Parse(str[2])>28)
					str[2]="28";
			}
			else if(int.Parse(str[1])==4 || int.Parse(str[1])==6 || int.Parse(str[1])==9 || int.Parse(str[1])==11)
			{
				if(int.Parse(str[2])>30)
					str[2]="30";
			}
			else
			{
				if(int.Parse(str[2])>31)
					str[2]="31";
			}
			return (str[0] +"-"+ str[1] +"-"+ str[2]);
		}

	}
}
