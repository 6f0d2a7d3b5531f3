/*
 * Converts pending fixed-asset rows for one company code into monthly depreciation postings in a
 * Jet database, then marks the source rows approved. Build opens the connection from the given
 * file path and runs BuildDepreciation, and the finally block closes the connection even when a
 * query throws. BuildDepreciation has two passes. The first schedules each pending asset through
 * cDepreciation and inserts one row per month, stepping the period with cCalendar.NextTime. The
 * second prorates pending fn_asset_consumption rows, and each pass is followed by an update that
 * approves what it read.
 */
using System;
using System.Data;
using System.Globalization;

namespace eMis
{
	/// <summary>
	/// Depreciation 的摘要说明。
	/// </summary>
	public class Depreciation
	{
		private string strDB;
		private string strC;
		private string strE;
		
		private cDB objDB=new cDB();
		
		public Depreciation()
		{
		}

		public void Build(string strDB0,string strC0,string strE0)
		{
			strDB=strDB0;
			// Single quotes are doubled because strC is pasted inside quoted SQL literals; a null
			// code stays null.
			strC=strC0==null?null:strC0.Replace("'","''");
			strE=strE0;
			
			string strValue="Provider=Microsoft.Jet.OLEDB.4.0; Data Source="+strDB+";User ID=Admin;Password=;";
			objDB.ConnectDatabase(strValue);
			try
			{
				BuildDepreciation();
			}
			finally
			{
				objDB.CloseDatabase();
			}
		}
		
		private void BuildDepreciation()
		{
			// Column 2 is the amount to depreciate (begin fund minus end fund); the casts below
			// require columns 2 to 6 to come back as double and int, or they throw
			// InvalidCastException.
			string strSQL="select id,type,bfund-efund,byy,bmm,months,years from fn_asset where c='"+strC+"' and s='pending'";
			DataTable objDT=objDB.DataTable(strSQL);
			
			string id,type;
			double dFund;
			int yyyy,mm,iM,iY;
			
			foreach(DataRow objDR in objDT.Rows)
			{
				id=objDR[0].ToString();
				type=objDR[1].ToString();
				dFund=(double)objDR[2];
				yyyy=(int)objDR[3];
				mm=(int)objDR[4];
				iM=(int)objDR[5];
				iY=(int)objDR[6];

				// Assets whose relevant period count is zero are skipped, because the
				// cDepreciation methods return null for non-positive counts.
				if (type=="month line" && iM==0) continue;
				if (type!="month line" && iY==0) continue;
				
				double[] aF;
				if (type=="month line") aF=cDepreciation.MonthLine(dFund,iM);
				else if (type=="year line") aF=cDepreciation.YearLine(dFund,iY);
				else if (type=="year double") aF=cDepreciation.YearDouble(dFund,iY);
				else if (type=="year total") aF=cDepreciation.YearTotal(dFund,iY);
				else continue;
				
				// iD is only a placeholder for NextTime; in "mm" mode it is never read or changed.
				int iD=0;
				for (int m=0;m<aF.Length;m++)
				{
					// Example: 1200 on "month line" over 12 months gives 12 rows of 100, starting
					// at byy/bmm; the invariant culture keeps '.' as the decimal point inside the
					// SQL.
					strSQL="insert into fn_asset_depreciation(s,c,e,d,ass,ccurrency,yy,mm,fund,ir) select 'approved',c,e,d,ass,ccurrency,"+yyyy.ToString()+","+mm.ToString()+","+aF[m].ToString(CultureInfo.InvariantCulture)+",'fn_asset;'+cstr(id) from fn_asset where id="+id;
					objDB.ExecuteNonQuery(strSQL);
					
					cCalendar.NextTime(ref yyyy,ref mm,ref iD,"mm");
				}
			}
			
			// This runs after the loop, so every pending asset of the company is approved,
			// including those skipped by continue.
			strSQL="update fn_asset set s='approved' where c='"+strC+"' and  s='pending'";
			objDB.ExecuteNonQuery(strSQL);

			strSQL="insert into fn_asset_depreciation(s,c,e,d,ass,ccurrency,yy,mm,fund,ir)";
			// Each consumption row gets a usage-based share; e.g. amount 1000, volume 500 and
			// consumption 50 give 1000*50/500 = 100.
			strSQL+=" select 'approved',a.c,a.e,a.d,a.ass,a.ccurrency,b.yy,b.mm,(a.bfund-a.efund)*b.consumption/a.volume,'fn_asset;'+cstr(a.id) from fn_asset a,fn_asset_consumption b";
			strSQL=strSQL+" where a.c=b.c and a.ass=b.ass and a.c='"+strC+"' and b.s='pending'";
			objDB.ExecuteNonQuery(strSQL);
			
			strSQL="update fn_asset_consumption set s='approved' where c='"+strC+"' and  s='pending'";
			objDB.ExecuteNonQuery(strSQL);
		}
	}
}
