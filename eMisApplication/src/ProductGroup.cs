/*
 * Assigns group numbers to the approved products and machines of one company, so that products in
 * the same assembly tree, or linked through a machine that makes them, share a group. Build opens
 * the database and clears all pgroup values. It then keeps taking an ungrouped product as the seed
 * of a new group and spreads that group through pl_product_assembly_tree and pl_machine_capacity.
 * ProductTree.Build writes the tree table, so it must run first for groups to follow assemblies.
 */
using System;
using System.Data;

using System.Collections.Generic;

namespace eMis
{
    public class ProductGroup
    {
        private string strDB;
        private string strC;
        private string strE;

        private cDB objDB = new cDB();

        //----------------------------------------------------------
        // 产品分组
        //----------------------------------------------------------
        public ProductGroup()
        {
        }

        //----------------------------------------------------------
        // 构建
        //----------------------------------------------------------
        public void Build(string strDB0, string strC0, string strE0)
        {
            strDB = strDB0;
            // strC is escaped once here and then pasted as-is into the quoted literals of the
            // queries below.
            strC = Esc(strC0);
            strE = Esc(strE0);

            string strConn = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strDB + ";User ID=Admin;Password=;";
            // The finally block closes the connection even if grouping throws partway, and any
            // updates already run stay in place.
            objDB.ConnectDatabase(strConn);
            try
            {
                BuildProductGroup();
            }
            finally
            {
                objDB.CloseDatabase();
            }
        }

        //----------------------------------------------------------
        private static string Esc(string strValue)
        {
            // Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. a'b
            // becomes a''b; null stays null.
            return strValue == null ? null : strValue.Replace("'", "''");
        }

        //----------------------------------------------------------
        private void BuildProductGroup()
        {
            //pl_product:pgroup W10
            //pl_machine:pgroup W10

            string strSql = "update pl_product set pgroup=null where s='approved' and c='" + this.strC + "'";
            // Clearing both tables first is what lets "pgroup is null" mean not yet reached in
            // this run.
            this.objDB.ExecuteNonQuery(strSql);

            strSql = "update pl_machine set pgroup=null where s='approved' and c='" + this.strC + "'";
            this.objDB.ExecuteNonQuery(strSql);

            // Group numbers start at 1 and rise by one per seed product, so the first seed's group
            // is "1" and the next is "2".
            int i = 1;
            while(true)
            {
                strSql = "select distinct p from pl_product where s='approved' and c='" + this.strC + "' and pgroup is null";
                string strP = this.objDB.ExecuteScalar(strSql);
                // An empty scalar result is taken as no ungrouped product left, which ends the
                // loop. BuildProductGroup0 marks the seed, so the next pass finds a different
                // product.
                if(strP != "")
                {
                    //生成产品群组
                    BuildProductGroup0(strP, i.ToString());
                    i++;
                }
                else
                    break;
            }
        }

        /// <summary>
        /// Recursive flood fill. It marks strP, pulls in whole assembly trees that hold any group
        /// member, then machines that make group members, then the still-ungrouped products those
        /// machines make. It recurses on each of those products with the same group number.
        /// </summary>
        private void BuildProductGroup0(string strP, string strPGroup)
        {
            //1.更新当前product.pgroup
            string strSql = "update pl_product set pgroup ='" + strPGroup + "' where s='approved' and c='" + this.strC + "' and p='" + Esc(strP) + "'";
            this.objDB.ExecuteNonQuery(strSql);

            //2.找出有关联的父件和子件
            // 把大BOM上级件递归
            List<string> list = new List<string>();
            DataTable dt;
            while (true)
            {
                // bEnd stays true only when a pass finds no tree root missing from list, so the
                // loop repeats until adding trees brings in no new root.
                bool bEnd = true;

                // Keeps the part of pasid before the first '-', which is the root number of each
                // tree holding a group member; "0-1-0" yields "0", and a root row "2" stays "2".
                strSql = "select distinct iif(inStr(1,pasid,'-')>0,left(pasid,inStr(1,pasid,'-')-1),pasid) from pl_product_assembly_tree where s='approved' and c='" + this.strC + "' and p in (select p from pl_product where s='approved' and c='" + this.strC + "' and pgroup='" + strPGroup + "')";
                dt = this.objDB.DataTable(strSql);
                foreach (DataRow dr in dt.Rows)
                {
                    string strPasid = dr[0].ToString();
                    if (list.IndexOf(strPasid) == -1)
                    {
                        list.Add(strPasid);
                        bEnd = false;

                        //3.更新当前product.pgroup
                        strSql = "update pl_product set pgroup ='" + strPGroup + "' where s='approved' and c='" + this.strC + "' and p in (select p from pl_product_assembly_tree where s='approved' and c='" + this.strC + "' and (pasid='" + Esc(strPasid) + "' or pasid like '" + Esc(strPasid) + "-%'))";
                        this.objDB.ExecuteNonQuery(strSql);
                    }
                }
                if (bEnd)
                    break;
            }

            //处理pl_machine
            strSql = "select distinct ass from pl_machine_capacity where s='approved' and c='" + this.strC + "' and ass in (select ass from pl_machine where s='approved' and c='" + this.strC + "' and pgroup is null) and p in (select p from pl_product where s='approved' and c='" + this.strC + "' and pgroup='" + strPGroup + "')";
            dt = this.objDB.DataTable(strSql);
            foreach (DataRow dr in dt.Rows)
            {
                string strAss = dr[0].ToString();

                //设置当前machine.pgroup
                strSql = "update pl_machine set pgroup ='" + strPGroup + "' where s='approved' and c='" + this.strC + "' and ass='" + Esc(strAss) + "'";
                this.objDB.ExecuteNonQuery(strSql);
            }

            //4.处理pl_product的子件
            strSql = "select distinct p from pl_machine_capacity where s='approved' and c='" + this.strC + "' and ass in (select ass from pl_machine where s='approved' and c='" + this.strC + "' and pgroup='" + strPGroup + "') and p in (select p from pl_product where s='approved' and c='" + this.strC + "' and pgroup is null)";
            // The rows are read once before the loop, so the ungrouped test applies at query time,
            // not as each recursive call marks more products.
            dt = this.objDB.DataTable(strSql);
            foreach (DataRow dr in dt.Rows)
            {
                strP = dr[0].ToString();

                //处理子件
                BuildProductGroup0(strP, strPGroup);
            }
        }
    }
}
