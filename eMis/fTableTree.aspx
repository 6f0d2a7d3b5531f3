<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.fTree" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<html><head><title>eMis</title></head><body><h3><asp:Literal id="liTitle" runat="server">tree</asp:Literal></h3>
<form id="Form1" method="post" runat="server">
<iewc:TreeView id="tv" runat="server" />
</form></body></html>
