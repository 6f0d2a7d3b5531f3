/*
 * Forecasts future demand for each product that has approved history, and writes the results back
 * into pl_product_demand as fquantity. Build escapes the company and employee codes, opens the Jet
 * database, runs BuildForecast and always closes the connection. For each distinct product of the
 * given period type, BuildForecast reads the positive oquantity values in period order and passes
 * them to cForecast.BuildF with a season length and a horizon. Starting one period after the
 * latest history, it then updates or inserts one row per forecast period, stepping with
 * cCalendar.NextTime.
 */
using System;
using System.Data;
using System.Globalization;

namespace eMis
{
	/// <summary>
	/// Forecast 的摘要说明。
	/// </summary>
	public class Forecast
	{
		private string strDB;
		private string strC;
		private string strE;
		
		private cDB objDB=new cDB();
		
		public Forecast()
		{
		}
		
		// 预测结果更新到前台
		public void Build(string strDB0,string strC0,string strE0,string strType)
		{
			strDB=strDB0;
			strC=strC0==null?null:strC0.Replace("'","''");
			strE=strE0==null?null:strE0.Replace("'","''");
			
			string strValue="Provider=Microsoft.Jet.OLEDB.4.0; Data Source="+strDB+";User ID=Admin;Password=;";
			objDB.ConnectDatabase(strValue);
			try
			{
				BuildForecast(strType);
			}
			finally
			{
				objDB.CloseDatabase();
			}
		}
		
		// 预测主流程
		public void BuildForecast(string strType)
		{
			int iT=0;					// 循环周期 L
			int iL=0;					// 预测期间总数 T
			
			// For "yy" the season length of 10000 means BuildFTS needs more than 10001 points, so
			// yearly data in practice uses only the two non-seasonal models; any other type
			// returns without writing.
			if (strType=="yy")
			{
				iT=10000;
				iL=3;
			}
			else if (strType=="qq")
			{
				iT=4;
				iL=4;
			}
			else if (strType=="mm")
			{
				iT=12;
				iL=6;
			}
			else return;
			
			string strSQL;
			strSQL="select distinct p from pl_product_demand where s='approved' and c='"+strC+"' and type='"+strType+"'";
			DataTable objDT1=objDB.DataTable(strSQL);
			foreach(DataRow objDR1 in objDT1.Rows)
			{
				// The product code is re-escaped because it is read back from the database and
				// pasted into later literals.
				string strP=objDR1[0].ToString().Replace("'","''"); 
				
				strSQL="select count(*) from pl_product_demand where s='approved' and c='"+strC+"' and type='"+strType+"' and p='"+strP+"' and oquantity>0";
				// The count sizes aA0, so it must match the row count of the next query exactly,
				// or the fill loop runs past the array.
				int iA00=objDB.ExecuteScalarI(strSQL);

				double[] aA0=new double[iA00];	// aA0 为原始销量
				int iA0=0;
				// yy*100+mm orders rows chronologically, e.g. year 2023 month 11 becomes 202311.
				strSQL="select oquantity from pl_product_demand where s='approved' and c='"+strC+"' and type='"+strType+"' and p='"+strP+"' and oquantity>0 order by yy*100+mm";
				DataTable objDT2=objDB.DataTable(strSQL);
				foreach(DataRow objDR2 in objDT2.Rows)
				{
					string strN=objDR2[0].ToString(); 
					aA0[iA0]=Double.Parse(strN);
					iA0=iA0+1;
				}
				
				// 销量预测
				double[] aF0;
				
				// aF0 comes back with iL values, one per period ahead.
				cForecast.BuildF(aA0,iT,iL,out aF0);
				
				// 确定第一个预测期间
				int yy=objDB.ExecuteScalarI("select max(yy) from pl_product_demand where s='approved' and c='"+strC+"' and type='"+strType+"' and p='"+strP+"' and oquantity>0");
				// The last history period is the highest mm inside the highest yy; for "qq" mm
				// holds the quarter number.
				int mm=objDB.ExecuteScalarI("select max(mm) from pl_product_demand where s='approved' and c='"+strC+"' and type='"+strType+"' and p='"+strP+"' and oquantity>0 and yy="+yy.ToString());
				int dd=0;
				// Moves one period past the last history, e.g. month 12 of 2023 becomes month 1 of
				// 2024.
				cCalendar.NextTime(ref yy,ref mm,ref dd,strType);
				
				// 看该期间是否已输入需求，若有则更新，若没有则输入
				for (int t=0;t<iL;t++)
				{
					string strN=aF0[t].ToString(CultureInfo.InvariantCulture);
					strSQL="select id from pl_product_demand where s='approved' and c='"+strC+"' and type='"+strType+"' and yy="+yy.ToString()+" and mm="+mm.ToString()+" and dd="+dd.ToString()+" and p='"+strP+"'";
					// An empty result is taken to mean no row exists for that period, which leads
					// to an insert; otherwise the returned id is updated.
					string strSS=objDB.ExecuteScalar(strSQL);
					if (strSS=="")
					{
						strSQL="insert into pl_product_demand(s,c,e,type,yy,mm,dd,p,fquantity) values('approved','";
						strSQL=strSQL+strC+"','"+strE+"','"+strType+"',"+yy.ToString()+","+mm.ToString()+","+dd.ToString()+",'"+strP+"',"+strN+")";
						objDB.ExecuteNonQuery(strSQL);
					}
					else
					{
						strSQL="update pl_product_demand set fquantity="+strN+" where id="+strSS;
						objDB.ExecuteNonQuery(strSQL);
					}
					
					cCalendar.NextTime(ref yy,ref mm,ref dd,strType);
				}
			}
		}
		
	}
}
