/*
 * Converts a Gregorian date and time into a Julian Date and a Modified Julian Date, stored in dJD
 * and dMJD. GetMJD calls GetJD first because it derives dMJD from the dJD that GetJD sets.
 */
namespace Galdenix.LIB
{
	//ユリウス日、修正ユリウス日計算クラス
	public class JulianDate
	{
		private double dJD = 0;	//ユリウス日
		private double dMJD = 0;	//修正ユリウス日

		public JulianDate()
		{}

		private bool GetJD(double dJD, int nYear, int nMonth, int nDay, int nHour, int nMin, int nSec)
		{
			bool bRet = true;

			//月のチェック
			if((nMonth <= 0) || (nMonth > 12))
				bRet = false;

			//日のチェック
			if( nDay <= 0)
				bRet = false;

			//時のチェック
			if( (nHour < 0) || (nHour > 24))
				bRet = false;

			//分のチェック
			if((nMin < 0) || (nMin > 60))
				bRet = false;

			//秒のチェック
			if((nSec < 0) || (nSec > 60))
				bRet = false;

			//年のチェック（グレゴリウス暦が使われている範囲）
			if(nYear < 1582)
				bRet = false;

			//グレゴリウス暦が採用された日付の考慮
			if(nYear == 1582 && nMonth<10)	//1582の10月以前ははダメ
				bRet = false;

			// The checks only set the returned flag; the fields are filled in either case.
			if(nYear == 1582 && nMonth==10 && nDay < 15)	//1582の10月の1～14日は存在しない
				bRet = false;

			//J月 = 0;→ 13
			//J月 = 1;→ 14
			if(nMonth == 1 || nMonth == 2)
			{
				// January and February count as months 13 and 14 of the previous year, so a leap
				// day falls at the end of the counted year; e.g. 2000-02-01 becomes year 1999,
				// month 14.
				nMonth += 12;
				nYear--;
			}
			// The integer part is the Modified Julian Day formula, and adding 2400000.5 gives the
			// Julian Date. Hours, minutes and seconds add day fractions, so 12:00:00 adds 0.5.
			this.dJD = (int)(nYear*365.25) + nYear/400 - nYear/100 + (int)(30.59*(nMonth-2)) + nDay - 678912 + 2400000.5 + (double)nHour/24 + (double)nMin/1440 + (double)nSec/86400;
            
			return bRet;
		}

		private bool GetMJD(double dMJD, int nYear, int nMonth, int nDay, int nHour, int nMin, int nSec)
		{
			bool bRet = GetJD(dMJD,nYear,nMonth,nDay,nHour,nMin,nSec);
			this.dMJD = dJD - 2400000.5;
			return bRet;
		}
	}
}
