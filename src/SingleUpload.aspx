<%@ Page Language="C#" AutoEventWireup="false" Inherits="AspnetUploadDemo.Singleupload" %>
<html>
<head><title>Upload one file</title></head>
<body>
<form id="form1" runat="server" enctype="multipart/form-data">
	<h1>Upload one file</h1>
	<p>File: <input type="file" name="file1"></p>
	<p>Description: <asp:TextBox id="box_descript" runat="server"/></p>
	<p><asp:Button id="btn_upload" runat="server" Text="Upload"/></p>
	<asp:Literal id="txt" runat="server"/>
</form>
</body>
</html>
