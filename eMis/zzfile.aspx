<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.zzFile" %>
<html><head><title>eMis</title></head><body><h3><asp:Literal runat="server">file</asp:Literal></h3>
<form id="Form1" method="post" enctype="multipart/form-data" runat="server">
<asp:Label id="lblDir" runat="server">folder</asp:Label> <asp:DropDownList id="ddlDir" runat="server" AutoPostBack="True" /><br>
<asp:Label id="lblFileList" runat="server">file list</asp:Label>
<asp:CheckBoxList id="clstFile" runat="server" /><br>
<asp:Label id="lblFile" runat="server">file</asp:Label> <input id="iFile" type="file" runat="server" />
<asp:Button id="cmdUpload" runat="server" Text="upload" /> <asp:Button id="cmdDelete" runat="server" Text="delete" />
</form></body></html>
