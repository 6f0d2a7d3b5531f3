/*
 * Renders a horizontal bar chart as a GIF written straight into the response. On a first request
 * that carries both caption and value parameters, Page_Load splits them with cStr.Split, parses
 * each value as a double and hands both arrays to DrawImage. DrawImage measures the widest caption
 * on a throwaway 1×1 bitmap to size the real image. It then draws one row per value: a shadowed
 * bar whose length is that value's share of the total, a percentage label and the caption. Nothing
 * is drawn when the two lists differ in length.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace eMis
{
    public class fImage : System.Web.UI.Page
    {
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Postbacks, and requests missing either parameter, produce an empty response rather
            // than an image.
            if(!IsPostBack && (Request["caption"] != null) && (Request["value"] != null)) {
                string strC = Request["caption"];
                string[] arrC = cStr.Split(strC);
                string strV = Request["value"];
                string[] arrV = cStr.Split(strV);
                double[] arrH = new double[arrV.Length];
                
                // double.Parse throws on any piece that is not a number, so one bad value fails
                // the whole request.
                for(int i=0; i<arrV.Length; i++) arrH[i] = double.Parse(arrV[i]);
                DrawImage(arrC, arrH);
            }
        }

        private void DrawImage(string[] arrCaption, double[] arrValue)
        {
            if(arrCaption.Length != arrValue.Length) return;

            // The bar area is nW=100 pixels wide, and each bar is nH=10 pixels high with nS=10
            // pixels of spacing above it.
            int nW = 100;
            int nH = 10;
            int nS = 10;
            Font myFont = new Font("Arial", 8);
            Bitmap tempImage = new Bitmap(1, 1);
            Graphics tempG = Graphics.FromImage(tempImage);
            // The percentage column is as wide as its longest possible text, 100%.
            int nWPercent = (int)tempG.MeasureString("100%", myFont).Width;
            int nWCaption = 0;

            for(int i=0; i<arrCaption.Length; i++)
            {
                string strCaption = arrCaption[i];
                int nWCaptionTemp = (int)tempG.MeasureString(strCaption, myFont).Width;

                if(nWCaption < nWCaptionTemp) nWCaption = nWCaptionTemp;
            }
            tempG.Dispose();
            tempImage.Dispose();
            
            // Columns from left to right are bar area, gap, percentage label, gap and caption;
            // with three values the height is (10+10)*3+10 = 70.
            int nWidth = nW + 10 + nWPercent + 10 + nWCaption;
            int nHeight = (nH + nS) * arrValue.Length + nS;
            Bitmap myImage = new Bitmap(nWidth, nHeight);
            Graphics graphCode = Graphics.FromImage(myImage);
            Pen myPen = new Pen(Color.Black, 1);
            SolidBrush myBrush = new SolidBrush(Color.White);

            graphCode.FillRectangle(myBrush, 0, 0, myImage.Width, myImage.Height);

            SolidBrush myLeftBackgroundBrush = new SolidBrush(Color.FromArgb(153,153,153));
            double dValue = 0;

            for(int i=0; i<arrValue.Length; i++)
                dValue += arrValue[i];

            Color[] myColorArray = {Color.Green, Color.Blue, Color.Brown, Color.Magenta, Color.Purple, 
                                       Color.Goldenrod, Color.Salmon, Color.Red, Color.DarkRed, Color.DarkGreen, 
                                       Color.DarkCyan, Color.DarkBlue, Color.DarkGoldenrod, Color.DarkSalmon, Color.DarkMagenta, 
                                       Color.DarkOrange, Color.DarkSlateBlue, Color.DarkSeaGreen, Color.DeepSkyBlue, Color.DarkTurquoise};
            // Every bar but the last is rounded to two decimals of the total and subtracted from
            // dRemainder, and the last one takes whatever remains, so the labels sum to 100%. For
            // values 1,1,1 this gives 0.33, 0.33, then 0.34.
            double dRemainder = 1;

            for(int i=0; i<arrValue.Length; i++)
            {
                // Colours repeat after 20 bars.
                myBrush.Color = myColorArray[i % myColorArray.Length];
                
                double dPercent = 0;

                if(i != (arrValue.Length - 1))
                {
                    dPercent = Math.Round(arrValue[i] / dValue, 2);
                    dRemainder -= dPercent;
                }
                else dPercent = Math.Round(dRemainder, 2);

                // A 0.34 share gives a bar of Math.Round(100*0.34) = 34 pixels.
                int nWPercentage = (int)Math.Round(nW * dPercent);

                // The grey shadow is drawn first, offset 4 pixels right and down, so the coloured
                // bar covers all of it except the lower-right edge.
                graphCode.FillRectangle(myLeftBackgroundBrush, 4, i * (nH+nS) + nS + 4, nWPercentage, nH);
                graphCode.FillRectangle(myBrush, 0, i * (nH+nS) + nS, nWPercentage, nH);
                graphCode.DrawRectangle(myPen, 0, i * (nH+nS) + nS, nWPercentage, nH);

                dPercent *= 100;

                string strPercentage = dPercent.ToString() + "%";

                // The label uses the bar's brush, so it appears in the bar's colour just past the
                // bar's end; every caption starts at the same x, after the percentage column.
                graphCode.DrawString(strPercentage, myFont, myBrush, nWPercentage+10, i*(nH+nS)+nS);
                graphCode.DrawString(arrCaption[i], myFont, myBrush, nW + 10 + nWPercent + 10, i * (nH + nS)+nS);
            }

            // The bitmap is encoded into the output stream before the drawing objects are
            // disposed.
            Response.ContentType = "image/gif";
            myImage.Save(Response.OutputStream, System.Drawing.Imaging.ImageFormat.Gif);
            myLeftBackgroundBrush.Dispose();
            myBrush.Dispose();
            myPen.Dispose();
            graphCode.Dispose();
            myFont.Dispose();
            myImage.Dispose();
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(Page_Load);
        }
        #endregion
    }
}
