/*
 * A page for browsing the folder tree under the page's own directory. It lists the files in the
 * chosen folder, saves one uploaded file there and deletes the ticked files. The folder list is
 * filled only on first load, with the root followed by every subfolder as full physical paths. The
 * file checklist is rebuilt after every selection change, upload and delete. Paths are made by
 * joining the selected item text and a file name with a backslash.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;

namespace eMis
{
	public class zzFile : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblDir;
		protected System.Web.UI.WebControls.DropDownList ddlDir;
		protected System.Web.UI.WebControls.Label lblFileList;
		protected System.Web.UI.WebControls.CheckBoxList clstFile;
		protected System.Web.UI.WebControls.Label lblFile;
		protected System.Web.UI.HtmlControls.HtmlInputFile iFile;
		protected System.Web.UI.WebControls.Button cmdUpload;
		protected System.Web.UI.WebControls.Button cmdDelete;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack) Initial();
		}

		private void Page_Unload(object sender, System.EventArgs e)
		{
		}

		private void Initial()
		{
			BuildDirList();
			BuildFileList();
		}

		private void BuildDirList()
		{
			String strRootDir = this.Page.MapPath("");
			ddlDir.Items.Add(strRootDir);
			BuildDirList(strRootDir);
		}
	
		/// <summary>
		/// Depth-first recursion: each folder is added right before its own subfolders, so the
		/// dropdown lists a folder's whole subtree under it.
		/// </summary>
		private void BuildDirList(String strDir)
		{
			DirectoryInfo dir = new DirectoryInfo(strDir);
			DirectoryInfo[] subDirs = dir.GetDirectories();
			foreach (DirectoryInfo subDir in subDirs)
			{
				String strFullDir = subDir.FullName;
				ddlDir.Items.Add(strFullDir);
				BuildDirList(strFullDir);
			}
		}

		private void BuildFileList()
		{
			clstFile.Items.Clear();
			// SelectedIndex is -1 only when the dropdown has no items. The root is always added
			// first, so after the first load the root is selected.
			if (ddlDir.SelectedIndex != -1)
			{
				String strCurrentDir = ddlDir.SelectedItem.Text;
				DirectoryInfo currentDirInfo = new DirectoryInfo(strCurrentDir);
				FileInfo[] files = currentDirInfo.GetFiles();
				String[] strFiles = new String[files.Length];
				for (int i=0; i<strFiles.Length; i++) strFiles[i] = files[i].Name;
				// Names are sorted with the default string comparison before being added. Only
				// file names are kept, and the folder is taken again from the dropdown when files
				// are deleted.
				Array.Sort(strFiles);
				for (int i=0; i<strFiles.Length; i++) clstFile.Items.Add(strFiles[i]);
			}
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
			this.ddlDir.SelectedIndexChanged += new System.EventHandler(this.ddlDir_SelectedIndexChanged);
			this.cmdUpload.Click += new System.EventHandler(this.cmdUpload_Click);
			this.cmdDelete.Click += new System.EventHandler(this.cmdDelete_Click);
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void ddlDir_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BuildFileList();
		}

		private void cmdUpload_Click(object sender, System.EventArgs e)
		{
			// PostedFile.FileName is empty when no file was chosen, so nothing is saved in that
			// case.
			if (ddlDir.SelectedIndex != -1 && iFile.PostedFile.FileName != "")
			{
				String strDir  = ddlDir.SelectedItem.Text;
				String strPath = iFile.PostedFile.FileName;
				// The saved name is whatever cCheck.FileName returns for the client-supplied path,
				// written into the selected folder.
				String strOriginalFileName = cCheck.FileName(strPath);
				String strSaveFileName = strOriginalFileName;
				String strSaveFilePath = strDir + "\\" + strSaveFileName;
				iFile.PostedFile.SaveAs(strSaveFilePath);
				BuildFileList();
			}
		}

		private void cmdDelete_Click(object sender, System.EventArgs e)
		{
			if (ddlDir.SelectedIndex != -1)
			{
				String strDir = ddlDir.SelectedItem.Text;
				for (int i=0; i<clstFile.Items.Count; i++) if (clstFile.Items[i].Selected)
				{
					String strFileName = clstFile.Items[i].Text;
					String strFilePath = strDir + "\\" + strFileName;
					File.Delete(strFilePath);
				}
			}
			// The list is rebuilt even when nothing was deleted, which clears the ticks.
			BuildFileList();
		}
	}
}
