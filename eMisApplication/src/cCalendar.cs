/*
 * Calendar helpers. DayOfWeek maps a date to 0 for Sunday through 6 for Saturday. NextTime and
 * PreviousTime move a (year, month-or-quarter, day) triple one period forward or back for the
 * types yy, qq, mm and dd. The middle value is a quarter from 1 to 4 under qq and a month from 1
 * to 12 otherwise, and an unknown type throws.
 */
using System;

namespace eMis
{
	/// <summary>
	/// Calendar 的摘要说明。
	/// </summary>
	public class cCalendar
	{
		public cCalendar()
		{
		}
		
		public static int DayOfWeek(DateTime dtDate)
		{
			int i=0;
			DayOfWeek dw=dtDate.DayOfWeek;
			string strDW=dw.ToString();
			if (strDW=="Sunday") i=0;
			if (strDW=="Monday") i=1;
			if (strDW=="Tuesday") i=2;
			if (strDW=="Wednesday") i=3;
			if (strDW=="Thursday") i=4;
			if (strDW=="Friday") i=5;
			if (strDW=="Saturday") i=6;
			return i;
		}
		
		public static void NextTime(ref int iYY,ref int iMW,ref int iDD,string strType)
		{
			// Only the year changes; month and day keep their values.
			if (strType=="yy") iYY=iYY+1;
			else if (strType=="qq")
			{
				iMW=iMW+1;
				if (iMW>4)
				{
					iYY=iYY+1;iMW=1;
				}
			}
			else if (strType=="mm")
			{
				iMW=iMW+1;
				if (iMW>12)
				{
					iYY=iYY+1;iMW=1;
				}
			}
			else if (strType=="dd")
			{
				iDD=iDD+1;
				// Requires iMW to be a valid month; e.g. 2024-2-29 advances to 2024-3-1.
				int iLastDD=DateTime.DaysInMonth(iYY,iMW);
				if (iDD>iLastDD)
				{
					iMW=iMW+1;iDD=1;
					if (iMW>12)
					{
						iYY=iYY+1;iMW=1;
					}
				}
			}
			else throw new Exception("");
		}
		
		public static void PreviousTime(ref int iYY,ref int iMW,ref int iDD,string strType)
		{
			if (strType=="yy") iYY=iYY-1;
			else if (strType=="qq")
			{
				iMW=iMW-1;
				if (iMW<1)
				{
					iYY=iYY-1;iMW=4;
				}
			}
			else if (strType=="mm")
			{
				iMW=iMW-1;
				if (iMW<1)
				{
					iYY=iYY-1;iMW=12;
				}
			}
			else if (strType=="dd")
			{
				iDD=iDD-1;
				if (iDD<1)
				{
					iMW=iMW-1;
					if (iMW<1)
					{
						iYY=iYY-1;iMW=12;
					} 
					// The day is set after the month and year roll back, so 2024-3-1 steps back to
					// 2024-2-29.
					iDD=DateTime.DaysInMonth(iYY,iMW);
				}
			}
			else throw new Exception("");
		}

	}
}
