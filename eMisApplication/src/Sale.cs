/*
 * Sums approved product_trade quantities per product over one year, quarter, month or day, and
 * stores each total as oquantity in pl_product_demand. Build opens the database and runs
 * BuildTradeSum, which filters trades on ddate. It then inserts or updates one demand row per
 * product, keyed on company, period type, yy, mm, dd and product.
 */
using System;
using System.Data;


namespace eMis
{
    public class Sale
    {
        private string strDB;
        private string strC;
        private string strE;

        private cDB objDB = new cDB();

        //----------------------------------------------------------
        // 销售
        //----------------------------------------------------------
        public Sale()
        {
        }

        //----------------------------------------------------------
        // 构建
        //----------------------------------------------------------
        public void Build(string strDB0, string strC0, string strE0, string strType, string strYY, string strMM, string strDD)
        {
            strDB = strDB0;
            strC = Esc(strC0);
            strE = Esc(strE0);

            string strConn = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strDB + ";User ID=Admin;Password=;";
            objDB.ConnectDatabase(strConn);
            try
            {
                // The connection is closed in finally even if summing throws.
                BuildTradeSum(strType, strYY, strMM, strDD);
            }
            finally
            {
                objDB.CloseDatabase();
            }
        }

        //----------------------------------------------------------
        private static string Esc(string strValue)
        {
            return strValue == null ? null : strValue.Replace("'", "''");
        }

        //----------------------------------------------------------
        // 构建
        //----------------------------------------------------------
        private void BuildTradeSum(string strType, string strYY, string strMM, string strDD)
        {
            int nYY, nMM, nDD;
            // All three parts must parse as integers, even when the period type ignores mm or dd;
            // otherwise nothing is written. The check also ensures the raw strings are numeric
            // before they are pasted into SQL without quotes.
            if (!int.TryParse(strYY, out nYY) || !int.TryParse(strMM, out nMM) || !int.TryParse(strDD, out nDD))
                return;

            string strS = "";
            // strType chooses the date filter. For "qq", strMM holds the quarter number, not a
            // month, so mm "2" matches April to June. Any other type returns without writing.
            if (strType == "yy")
                strS = " and year(ddate)=" + strYY;
            else if (strType == "qq")
                strS = " and year(ddate)=" + strYY + " and datepart('q',ddate)=" + strMM;
            else if (strType == "mm")
                strS = " and year(ddate)=" + strYY + " and month(ddate)=" + strMM;
            else if (strType == "dd")
                strS = " and year(ddate)=" + strYY + " and month(ddate)=" + strMM + " and day(ddate)=" + strDD;
            else
                return;

            //生成订货表，表内所有产品，全省
            string strSql = "select p,sum(quantity) from product_trade where s='approved' and c='" + strC + "'" + strS + " group by p";
            DataTable dt = this.objDB.DataTable(strSql);
            foreach (DataRow dr in dt.Rows)
            {
                string strP = dr[0].ToString();
                string strQuantity = dr[1].ToString();
                // A sum that comes back empty is stored as 0.
                if (strQuantity == "")
                    strQuantity = "0";

                //判断是否已存在
                strSql = "select id from pl_product_demand where s='approved' and c='" + strC + "' and type='" + strType + "' and yy=" + strYY + " and mm=" + strMM + " and dd=" + strDD + " and p='" + Esc(strP) + "'";
                // Looks up an existing row with the same type, yy, mm, dd and product. dd is in
                // the key for every type, so the same year passed with a different dd gives a
                // separate row.
                string strId = objDB.ExecuteScalar(strSql);
                if (strId == "")
                {
                    //设置双层表
                    strSql = "insert into pl_product_demand(s,c,e,type,yy,mm,dd,p,oquantity) values('approved','" + strC + "','" + strE + "','" + strType + "'," + strYY + "," + strMM + "," + strDD + ",'" + Esc(strP) + "'," + strQuantity + ")";
                    objDB.ExecuteNonQuery(strSql);
                }
                else
                {
                    // Overwrites rather than adds, so rerunning the same period replaces the
                    // earlier total.
                    strSql = "update pl_product_demand set oquantity=" + strQuantity + " where id=" + strId;
                    objDB.ExecuteNonQuery(strSql);
                }
            }
        }
    }
}
