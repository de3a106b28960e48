using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using Bestcomy.Web.Controls.Upload;

namespace AspnetUploadDemo
{
	/// <summary>
	/// Summary description for upload.
	/// </summary>
	public class MultipleUpload : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox box_descript;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.Button btn_upload;
		protected System.Web.UI.WebControls.Literal txt;

		private void Page_Load(object sender, System.EventArgs e)
		{
			AspnetUpload aupload=new AspnetUpload();
			aupload.RegisterModelessProgressBar(btn_upload);
			//upload file to upload folder ./upload
			string PathRoot=Path.Combine(Server.MapPath("."),"Upload");
			// The folder must exist before it is handed to the upload component as its target.
			if(!Directory.Exists(PathRoot))
				Directory.CreateDirectory(PathRoot);
			aupload.UploadFolder=PathRoot;	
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
			this.btn_upload.Click += new System.EventHandler(this.btn_upload_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btn_upload_Click(object sender, System.EventArgs e)
		{
			string PathRoot=Path.Combine(Server.MapPath("."),"Upload");
			AspnetUpload aupload=new AspnetUpload();
			StringBuilder strScript=new StringBuilder();
		

			UploadFile[] ufiles=aupload.GetUploadFiles("file1");
			foreach(UploadFile down in  ufiles)
			{
				// Null entries in the returned array are skipped.
				if(null!=down)
				{
					//save file to upload folder
					down.SaveAs(Path.Combine(PathRoot,Path.GetFileName(down.FileName)));
					//generate the download link
					strScript.Append("<li>");
					// Only the bare file name is encoded, because the client may send a full path.
					// The download handler resolves this name again under the Upload folder.
					string encryptfilename=QueryFilename.EncryptFilename(Path.GetFileName(down.FileName));
					strScript.Append("<a href=\"download.aspx?filename="+encryptfilename+"\" target=\"_blank\">"+HttpUtility.HtmlEncode(Path.GetFileName(down.FileName)) +"</a>&nbsp;");
					// The "###,###" format groups thousands (1234567 becomes "1,234,567"), but a
					// zero-byte file renders as an empty string.
					strScript.Append("["+down.ContentLength.ToString("###,###")+"&nbsp;Bytes]</li>");

				}
			}
			//write the link
			if(strScript.Length>0)
			{
				// The wrapper and heading are added only when at least one file was written.
				// Otherwise the literal is left unchanged.
				strScript.Insert(0,"<div class=\"entry\"><h2>File(s) uploaded</h2><ul>");
				strScript.Append("</ul></div>");
				strScript.Append("<p><strong>Description:</strong>&nbsp;"+HttpUtility.HtmlEncode(box_descript.Text)+"</p>");
				txt.Text=strScript.ToString();
			}
		}
	}
	/// <summary>
	/// Summary description for SingleUpload.
	/// </summary>
	public class Singleupload : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox box_descript;
		protected System.Web.UI.WebControls.Button btn_upload;
		protected System.Web.UI.WebControls.Literal txt;

		private void Page_Load(object sender, System.EventArgs e)
		{
			AspnetUpload aupload=new AspnetUpload();
			string PathRoot=Path.Combine(Server.MapPath("."),"Upload");
			if(!Directory.Exists(PathRoot))
				Directory.CreateDirectory(PathRoot);
			aupload.UploadFolder=PathRoot;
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
			this.btn_upload.Click += new System.EventHandler(this.btn_upload_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btn_upload_Click(object sender, System.EventArgs e)
		{
			AspnetUpload aupload=new AspnetUpload();
			UploadFile down=aupload.GetUploadFile("file1");
			if(null!=down)
			{
				//Upload the file to server
				string PathRoot=Path.Combine(Server.MapPath("."),"Upload");
				PathRoot=Path.Combine(PathRoot,Path.GetFileName(down.FileName));
				down.SaveAs(PathRoot);

				StringBuilder strScript=new StringBuilder();
				strScript.Append("<div class=\"entry\">");
				strScript.Append("<h2>File uploaded</h2>");
				//generate the download link
				strScript.Append("<strong>File Uploaded:</strong>&nbsp;&nbsp;");
				string encryptfilename=QueryFilename.EncryptFilename(Path.GetFileName(down.FileName));

				strScript.Append("<a href=\"download.aspx?filename="+encryptfilename+"\" target=\"_blank\">"+HttpUtility.HtmlEncode(Path.GetFileName(down.FileName)) +"</a>&nbsp;");
				strScript.Append("["+down.ContentLength.ToString("###,###")+"&nbsp;Bytes]<br>");
				strScript.Append("<strong>Dscription:</strong>&nbsp;&nbsp;"+HttpUtility.HtmlEncode(box_descript.Text)+"<br><br>");
				strScript.Append("</div>");
				txt.Text=strScript.ToString();
			}
		}
	}
	/// <summary>
	/// Summary description for ProgressBar.
	/// </summary>
	public class ProgressBar : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label txt_progressinfo;
		protected System.Web.UI.WebControls.Label txt_filename;
		protected System.Web.UI.WebControls.Label txt_speed;
		protected System.Web.UI.WebControls.Label txt_leftTime;
		protected System.Web.UI.WebControls.Button btn_ok;
		protected System.Web.UI.WebControls.Button btn_cancle;
        /// <summary>
        /// Stays 0 when the upload id is not valid, because Page_Load assigns it only for a valid
        /// id.
        /// </summary>
        double percentage=0;
		public double Percentage
		{
			get{return percentage;}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			btn_ok.Enabled=false;

			Progress p=new Progress(Request["UploadID"]);
			if(p.UploadStatus!=Progress.UploadStatusEnum.InValid)
			{
				//Display the upload infomation
				txt_progressinfo.Text=p.UploadStatus.ToString();
				txt_filename.Text=p.FileName;				
				percentage=p.Percent;
				// While pending or uploading, the page asks the browser to reload every 3 seconds
				// to poll progress.
				if(p.UploadStatus==Progress.UploadStatusEnum.Pending)
					Response.AppendHeader("Refresh","3");
				else if(p.UploadStatus==Progress.UploadStatusEnum.Completed)
				{
					//Upload completed ,enable the OK button.
					txt_filename.Text=p.FileCount.ToString()+ " file(s) uploaded successfully!";
					txt_speed.Text=p.GetFormatString(p.Speed)+"/Sec";
					txt_leftTime.Text="Upload completely.";

					// The progress object is disposed only once the upload has completed or is
					// invalid. Running uploads keep theirs for the next poll.
					p.Dispose();
					// Setting window.opener to self lets a non-modal popup close itself. Modal
					// dialogs have dialogArguments and skip this step.
					btn_ok.Attributes.Add("onclick","javascript:if(window.dialogArguments==undefined)window.opener=self;window.close();return false;");
					btn_ok.Enabled=true;
				}
				else
				{
					txt_speed.Text=p.GetFormatString(p.Speed)+"/Sec";
					txt_leftTime.Text=p.LeftTime.ToString();
					Response.AppendHeader("Refresh","3");
				}

				//register the cancel event
				if(p.UploadStatus==Progress.UploadStatusEnum.Completed)
					btn_cancle.Attributes.Add("onclick","javascript:if(window.dialogArguments==undefined)window.opener=self;window.close();return false;");
				else
					btn_cancle.Attributes.Add("onclick","javascript:var win=null;if(window.dialogArguments==undefined){win=window.opener;}else{win=dialogArguments;}win.document.location.href=win.document.location.href;return true;");
			}
			else
			{
				p.Dispose();
				//close the popup window
				if(!IsClientScriptBlockRegistered("closeScript"))
					RegisterClientScriptBlock("closeScript","<script>window.opener=self;window.close();</script>");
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
			this.btn_cancle.Click += new System.EventHandler(this.btn_cancle_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btn_cancle_Click(object sender, System.EventArgs e)
		{
			Progress p=new Progress(Request["UploadID"]);
			p.Abort();
			btn_cancle.Enabled=false;
		}
	}

	/// <summary>
	/// Summary description for FileList.
	/// </summary>
	public class FileList : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataList UploadFileList;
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
			UploadFileList.ItemCommand+=new DataListCommandEventHandler(this.UploadFileList_ItemCommand);
			this.UploadFileList.ItemDataBound+=new DataListItemEventHandler(UploadFileList_ItemDataBound);
			this.Load+=new EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Binds only on the first request. Postbacks rely on view state, and a delete rebinds
			// explicitly.
			if(!Page.IsPostBack)
				this.BindList();
		}

		private void BindList()
		{
			//init DataTable
			DataTable dt=new DataTable();
			dt.Columns.Add("Index",typeof(int));
			dt.Columns.Add("FileName",typeof(string));
			dt.Columns.Add("Size",typeof(string));
			dt.Columns.Add("Date",typeof(DateTime));

			//Binding upload file list
			string PathRoot=Path.Combine(Server.MapPath("."),"Upload");
			DirectoryInfo dinfo=new DirectoryInfo(PathRoot);
			FileInfo[] fiList=dinfo.GetFiles();
			for(int f=0;f<fiList.Length;f++)
			{
				DataRow dr=dt.NewRow();
				dr["Index"]=f+1;
				dr["FileName"]=Path.GetFileName(fiList[f].FullName);
				// Uses the same format as the upload pages, so an empty file shows a blank size.
				dr["Size"]=fiList[f].Length.ToString("###,###");
				dr["Date"]=fiList[f].CreationTime;
				dt.Rows.Add(dr);
			}
			DataView dv=new DataView(dt);
			dv.Sort="date desc";

			// Lets the delete command recover the file name from the item index without reading
			// the rendered link.
			this.UploadFileList.DataKeyField="FileName";
			this.UploadFileList.DataSource=dv;
			this.UploadFileList.DataBind();
		}

		private void UploadFileList_ItemDataBound(object sender, DataListItemEventArgs e)
		{
			if(e.Item.ItemType==ListItemType.Item||e.Item.ItemType==ListItemType.AlternatingItem)
			{
				DataRowView dr=(DataRowView) e.Item.DataItem;
				//Bind the download linkbutton
				HyperLink lb_download=(HyperLink) e.Item.FindControl("link");
				string encryptfilename=QueryFilename.EncryptFilename(dr["filename"].ToString());
				lb_download.NavigateUrl="download.aspx?filename="+encryptfilename;

				LinkButton lb_delete=(LinkButton) e.Item.FindControl("btn_delete");
				// The name is escaped for a JavaScript string so that quotes in it do not break
				// the confirm call.
				lb_delete.Attributes.Add("onclick","javascript:return window.confirm('Sure to delete file \""+HttpUtility.JavaScriptStringEncode(dr["filename"].ToString())+"\" ');");
		
			}
		}

		private void UploadFileList_ItemCommand(object source, DataListCommandEventArgs e)
		{
			// The command name is compared case-insensitively.
			if(String.Compare(e.CommandName,"delete",true)==0)
			{
				// DataKeys follow the bound order, sorted by date, so the index matches the
				// clicked row.
				string filename=(string) this.UploadFileList.DataKeys[e.Item.ItemIndex];
				string PathRoot=Path.Combine(Server.MapPath("."),"Upload");		
				string uploadFilename=Path.Combine(PathRoot,filename);
				//delete the file on server
				if(System.IO.File.Exists(uploadFilename))
					System.IO.File.Delete(uploadFilename);
				this.BindList();
			}		
		}
	}

	public class DownloadHandler : IHttpHandler
	{
		public DownloadHandler()
		{
		}
		public void ProcessRequest(HttpContext context) 
		{
			HttpResponse response=context.Response;
			HttpRequest request=context.Request;
			System.IO.Stream os=null;
			byte[] buffer = new byte[10240];
			try
			{
				//get the download filename
				string uploadFilename=Path.GetFileName(QueryFilename.DecryptFilename(request["filename"]));

				//open the upload file
				string filename=Path.Combine(HttpContext.Current.Server.MapPath("."), Path.Combine("Upload",uploadFilename));
				os=new System.IO.FileStream(filename,System.IO.FileMode.Open, System.IO.FileAccess.Read, 
					System.IO.FileShare.Read);
				//send the header and file to client
				response.Clear();
				long sendLen=os.Length;
				long startPos=0;
				// Last byte index. An empty file gives -1, so sendLen becomes 0 and the copy loop
				// never runs.
				long endPos=sendLen-1;
				if(request.Headers["Range"]!=null)
				{
					response.StatusCode=206;
					// Strips the "bytes=" prefix and splits on '-', so "bytes=200-499" becomes
					// ["200","499"]. An open end ("200-") leaves an empty second part.
					string[] range=request.Headers["Range"].Replace("bytes=","").Split('-');
					startPos=long.Parse(range[0]);
					if(range[1]!="")
						endPos=Math.Min(long.Parse(range[1]),endPos);
					response.AddHeader("Content-Range","bytes " + startPos.ToString() + "-" +endPos.ToString() + "/" + sendLen.ToString());
				}
				// Range bounds are inclusive, so the byte count is end + 1 - start. For a
				// 1000-byte file, "bytes=200-" gives 200..999, which is 800 bytes; "bytes=200-499"
				// gives 300 bytes.
				sendLen=endPos + 1 - startPos;
				response.AddHeader("Content-Length", sendLen.ToString());
				response.ContentType = "application/octet-stream";
				response.AddHeader("Content-Disposition", "attachment; filename="
					+ HttpUtility.UrlEncode(System.Text.Encoding.UTF8.GetBytes(uploadFilename)));
				os.Position=startPos;
				while(sendLen>0) 
				{
					// Once the client disconnects, sendLen is set negative to leave the loop
					// without reading the rest of the file.
					if (response.IsClientConnected) 
					{
						// The cast to int cannot overflow because the count never exceeds
						// buffer.Length (10240). Each read sends at most one buffer.
						int readLen=os.Read(buffer, 0, (int)Math.Min(buffer.Length,sendLen));
						response.OutputStream.Write(buffer,0,readLen);
						response.Flush();
						//Erase the buffer
						buffer = new byte[10240];	
						sendLen-=readLen;
					} 
					else 
					{
						// 如果当前用户未在线中止下载 
						sendLen = -1;
					}
				}
			}
			catch(Exception ex)
			{
				response.Write("Error : "+ex.Message);
			}
			finally
			{
				if(os!=null) os.Close();
				// Runs after both success and failure, so the response is always ended after the
				// stream is closed.
				response.End();
			}
		}
		
		public bool IsReusable 
		{
			get {
				// Can be shared across requests because the handler keeps no instance fields. The
				// buffer and the stream are locals.
				return true;
			}
		}
	}
	/// <summary>
	/// to ensure filename valid ,no chaeactor used for path.
	/// </summary>
	public class QueryFilename
	{
		/// <summary>
		/// the private constructor
		/// </summary>
		private QueryFilename()
		{}

		/// <summary>
		/// Encoding the filename to query string
		/// </summary>
		/// <param name="filename">filename to be encrypted</param>
		/// <returns>base64 encoded query string</returns>
		public static string EncryptFilename(string filename) 
		{ 
			byte[] encbuff = System.Web.HttpContext.Current.Request.ContentEncoding.GetBytes(filename);
			// Base64 output can contain '+', '/' and '=', which have meaning in a query string, so
			// the result is URL-encoded. A string such as "ab+c=" is sent as "ab%2bc%3d".
			return HttpUtility.UrlEncode(Convert.ToBase64String(encbuff)); 
		} 
		
		/// <summary>
		/// Decoding the query string to filename
		/// </summary>
		/// <param name="encryptfilename">base64 encoded query string</param>
		/// <returns>filename</returns>
		public static string DecryptFilename(string encryptfilename) 
		{ 
			// Expects the plain Base64 text, already URL-decoded by the request collection.
			// Malformed input throws a FormatException, which the download handler turns into an
			// error message.
			byte[] decbuff = Convert.FromBase64String(encryptfilename);
			// Must use the same encoding as EncryptFilename, or the decoded name will not match
			// the file on disk.
			return System.Web.HttpContext.Current.Request.ContentEncoding.GetString(decbuff); 
		}
	}
}
