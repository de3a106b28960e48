// Stand-in for the Bestcomy AspnetUpload component (namespace Bestcomy.Web.Controls.Upload), which cannot be had here.
// Written from how src/AspnetUploadDemo.cs calls it, with only those members, over System.Web's own upload handling:
// UploadModule marks an upload that carries a registered UploadID while System.Web receives its body.
using System;
using System.Collections;
using System.Web;
using System.Web.UI.WebControls;

namespace Bestcomy.Web.Controls.Upload
{
	public class UploadFile
	{
		private HttpPostedFile file;

		internal UploadFile(HttpPostedFile file)
		{
			this.file=file;
		}

		public string FileName
		{
			get{return file.FileName;}
		}

		public int ContentLength
		{
			get{return file.ContentLength;}
		}

		public void SaveAs(string filename)
		{
			file.SaveAs(filename);
		}
	}

	public class AspnetUpload
	{
		private string uploadFolder;

		public string UploadFolder
		{
			get{return uploadFolder;}
			set{uploadFolder=value;}
		}

		/// <summary>
		/// The file posted in the form field, null when none was chosen.
		/// </summary>
		public UploadFile GetUploadFile(string name)
		{
			return Wrap(HttpContext.Current.Request.Files[name]);
		}

		/// <summary>
		/// One entry for each form field of that name, null for an empty one.
		/// </summary>
		public UploadFile[] GetUploadFiles(string name)
		{
			HttpFileCollection files=HttpContext.Current.Request.Files;
			ArrayList list=new ArrayList();
			for(int i=0;i<files.Count;i++)
			{
				if(files.GetKey(i)==name)
					list.Add(Wrap(files[i]));
			}
			return (UploadFile[]) list.ToArray(typeof(UploadFile));
		}

		private static UploadFile Wrap(HttpPostedFile file)
		{
			if(file==null||file.FileName==null||file.FileName.Length==0)
				return null;
			return new UploadFile(file);
		}

		/// <summary>
		/// Registers a new upload, and makes the button post the form with its UploadID and open the progress pop-up.
		/// </summary>
		public void RegisterModelessProgressBar(Button button)
		{
			string uploadID=Guid.NewGuid().ToString("N");
			Progress.Register(uploadID);
			button.Attributes["onclick"]="this.form.action=location.pathname+'?UploadID="+uploadID+"';"
				+"window.open('ProgressBar.aspx?UploadID="+uploadID+"','progress_"+uploadID+"','width=400,height=220');";
		}
	}

	public class Progress
	{
		public enum UploadStatusEnum
		{
			InValid,
			Pending,
			Uploading,
			Completed
		}

		internal class Record
		{
			public UploadStatusEnum Status=UploadStatusEnum.Pending;
			public long Total;
			public long Received;
			public DateTime Start;
			public DateTime End;
			public int FileCount;
			public string FileName="";
			public HttpWorkerRequest Worker;
		}

		private static Hashtable records=Hashtable.Synchronized(new Hashtable());
		private string uploadID;
		private Record record;

		public Progress(string uploadID)
		{
			this.uploadID=uploadID;
			record=Find(uploadID);
		}

		internal static void Register(string uploadID)
		{
			records[uploadID]=new Record();
		}

		internal static Record Find(string uploadID)
		{
			return uploadID==null?null:(Record) records[uploadID];
		}

		public UploadStatusEnum UploadStatus
		{
			get{return record==null?UploadStatusEnum.InValid:record.Status;}
		}

		public string FileName
		{
			get{return record.FileName;}
		}

		public int FileCount
		{
			get{return record.FileCount;}
		}

		public double Percent
		{
			get{return record.Total>0?record.Received*100.0/record.Total:0;}
		}

		/// <summary>
		/// Bytes a second over the upload's own time.
		/// </summary>
		public double Speed
		{
			get
			{
				DateTime end=record.Status==UploadStatusEnum.Completed?record.End:DateTime.Now;
				double seconds=(end-record.Start).TotalSeconds;
				return seconds>0?record.Received/seconds:0;
			}
		}

		public TimeSpan LeftTime
		{
			get
			{
				double speed=Speed;
				return speed>0?TimeSpan.FromSeconds((record.Total-record.Received)/speed):TimeSpan.Zero;
			}
		}

		public string GetFormatString(double bytes)
		{
			string[] units={"Bytes","KB","MB","GB"};
			int unit=0;
			while(bytes>=1024&&unit<units.Length-1)
			{
				bytes/=1024;
				unit++;
			}
			return bytes.ToString("0.#")+" "+units[unit];
		}

		/// <summary>
		/// Ends the uploading request's connection if one is under way, and forgets the upload.
		/// </summary>
		public void Abort()
		{
			if(record!=null&&record.Worker!=null)
				record.Worker.CloseConnection();
			Dispose();
		}

		public void Dispose()
		{
			if(uploadID!=null)
				records.Remove(uploadID);
		}
	}

	/// <summary>
	/// Follows a multipart POST that carries a registered UploadID while System.Web receives its body.
	/// </summary>
	public class UploadModule : IHttpModule
	{
		public void Init(HttpApplication application)
		{
			application.BeginRequest+=new EventHandler(this.Application_BeginRequest);
		}

		public void Dispose()
		{
		}

		private void Application_BeginRequest(object sender, EventArgs e)
		{
			HttpContext context=((HttpApplication) sender).Context;
			HttpRequest request=context.Request;
			Progress.Record record=Progress.Find(request.QueryString["UploadID"]);
			if(record==null||request.HttpMethod!="POST"||!request.ContentType.StartsWith("multipart/form-data"))
				return;
			record.Worker=(HttpWorkerRequest) ((IServiceProvider) context).GetService(typeof(HttpWorkerRequest));
			record.Total=request.ContentLength;
			record.Start=DateTime.Now;
			record.Status=Progress.UploadStatusEnum.Uploading;
			//receive the body
			HttpFileCollection files=request.Files;
			for(int i=0;i<files.Count;i++)
			{
				if(files[i].FileName.Length>0)
				{
					record.FileCount++;
					record.FileName=files[i].FileName;
				}
			}
			// Received is set only after the whole body has been read, so Percent stays 0 while
			// uploading and then jumps to 100 in this stub, unlike AspnetUpload, which counts
			// bytes as they arrive.
			record.Received=request.InputStream.Length;
			record.End=DateTime.Now;
			record.Worker=null;
			record.Status=Progress.UploadStatusEnum.Completed;
		}
	}
}
