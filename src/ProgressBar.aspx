<%@ Page Language="C#" AutoEventWireup="false" Inherits="AspnetUploadDemo.ProgressBar" %>
<html>
<head><title>Upload progress</title></head>
<body>
<form id="form1" runat="server">
	<p>Status: <asp:Label id="txt_progressinfo" runat="server"/></p>
	<p><asp:Label id="txt_filename" runat="server"/></p>
	<div style="width:300px;border:1px solid #888"><div id="bar" style="width:<%= Percentage %>%;height:12px;background:#36c"></div></div>
	<p>Speed: <asp:Label id="txt_speed" runat="server"/></p>
	<p>Time left: <asp:Label id="txt_leftTime" runat="server"/></p>
	<p><asp:Button id="btn_ok" runat="server" Text="OK"/> <asp:Button id="btn_cancle" runat="server" Text="Cancel"/></p>
</form>
</body>
</html>
