<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.fRole" %>
<html><head><title>eMis</title></head><body><h3><asp:Literal id="liTitle" runat="server">table</asp:Literal></h3>
<form id="Form1" method="post" runat="server">
<asp:DataGrid id="dgData" runat="server" ShowHeader="False" />
</form></body></html>
