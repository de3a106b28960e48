<%@ Page Language="C#" AutoEventWireup="false" Inherits="AspnetUploadDemo.FileList" %>
<html>
<head><title>Uploaded files</title></head>
<body>
<form id="form1" runat="server">
	<h1>Uploaded files</h1>
	<asp:DataList id="UploadFileList" runat="server">
		<ItemTemplate>
			<%# Eval("Index") %>.
			<asp:HyperLink id="link" runat="server" Target="_blank" Text='<%# HttpUtility.HtmlEncode(Eval("FileName")) %>'/>
			[<%# Eval("Size") %>&nbsp;Bytes] <%# Eval("Date") %>
			<asp:LinkButton id="btn_delete" runat="server" CommandName="delete" Text="Delete"/>
		</ItemTemplate>
	</asp:DataList>
</form>
</body>
</html>
