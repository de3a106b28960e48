<%@ Page Language="C#" AutoEventWireup="false" Inherits="AspnetUploadDemo.MultipleUpload" %>
<html>
<head><title>Upload several files</title></head>
<body>
<form id="form1" runat="server" enctype="multipart/form-data">
	<h1>Upload several files</h1>
	<p>File 1: <input type="file" name="file1"></p>
	<p>File 2: <input type="file" name="file1"></p>
	<p>File 3: <input type="file" name="file1"></p>
	<p>Description: <asp:TextBox id="box_descript" runat="server"/>
	<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="box_descript" ErrorMessage="Please enter a description."/></p>
	<p><asp:Button id="btn_upload" runat="server" Text="Upload"/></p>
	<asp:Literal id="txt" runat="server"/>
</form>
</body>
</html>
