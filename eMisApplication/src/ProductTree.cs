/*
 * Rebuilds pl_product_assembly_tree for one company from the parent-child pairs in
 * pl_product_assembly. Build opens the database, deletes the old tree rows, finds the root
 * products and walks each one depth first. Each visited product gets one row, with a path-style id
 * in pasid.
 */
using System;
using System.Data;


namespace eMis
{
    public class ProductTree
    {
        private string strDB;
        private string strC;
        private string strE;

        private cDB objDB = new cDB();

        //----------------------------------------------------------
        // 产品树
        //----------------------------------------------------------
        public ProductTree()
        {
        }

        //----------------------------------------------------------
        // 构建
        //----------------------------------------------------------
        public void Build(string strDB0, string strC0, string strE0)
        {
            strDB = strDB0;
            strC = Esc(strC0);
            // strE is written as column e of each inserted tree row.
            strE = Esc(strE0);

            string strConn = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strDB + ";User ID=Admin;Password=;";
            objDB.ConnectDatabase(strConn);
            try
            {
                BuildProductTree();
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
        private void BuildProductTree()
        {
            //设计意图
            //1.一个完整产品，根是root
            //2.真实物料，工序，在叶子中体现
            //3.每个工序都有id

            //清空pl_product_assembly_tree
            string strSql = "delete from pl_product_assembly_tree where s='approved' and c='" + this.strC + "'";
            // Deleting first keeps a rebuild from adding duplicate rows beside the old ones.
            this.objDB.ExecuteNonQuery(strSql);

            //根产品有在pl_product_assembly的子件，没有在pl_product_assembly的父件
            strSql = "select p from pl_product where s='approved' and c='" + this.strC + "' and p in (select p from pl_product_assembly where s='approved' and c='" + this.strC + "') and p not in (select sp from pl_product_assembly where s='approved' and c='" + this.strC + "')";
            // A root is a product that appears as a parent p in pl_product_assembly but never as a
            // child sp.
            DataTable dt0 = this.objDB.DataTable(strSql);
            // Each root's row index becomes its tree number, so roots get "0", "1" and so on in
            // query order.
            for(int i = 0; i < dt0.Rows.Count; i++)
            {
                string strP = dt0.Rows[i][0].ToString();

                //根，概念产品
                BuildProductTree0(strP, i.ToString());
            }
        }

        //strPASID=一级编号-二级编号，树状结构
        private void BuildProductTree0(string strP, string strPASID)
        {
            //写产品树
            string strSql = "insert into pl_product_assembly_tree(s,c,e,pasid,p) values('approved','" + strC + "','" + strE + "','" + strPASID + "','" + Esc(strP) + "')";
            // One row is written per visit, so a part used under several parents gets a row in
            // each branch, each with its own pasid.
            objDB.ExecuteNonQuery(strSql);

            //通过pl_product_assembly构建产品树
            strSql = "select sp from pl_product_assembly where s='approved' and c='" + this.strC + "' and p='" + Esc(strP) + "'";
            DataTable dt = this.objDB.DataTable(strSql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string strP0 = dt.Rows[i][0].ToString();
                // Child ids append "-" and the child's index: root "0" has children "0-0" and
                // "0-1", and the first child of "0-1" is "0-1-0". ProductGroup reads the part
                // before the first '-' as the root number.
                BuildProductTree0(strP0, strPASID + "-" + i.ToString());
            }
        }
    }
}
