<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.fTableSurveyQuestion" %>
<html><head><title>eMis</title></head><body><h3><asp:Literal id="liTitle" runat="server" /></h3>
<form id="Form1" method="post" runat="server">
<asp:Label id="Label1" runat="server">survey</asp:Label> <asp:DropDownList id="ddlSurvey" runat="server" AutoPostBack="True" />
<asp:Button id="cmdQueryResult" runat="server" Text="query result" /> <asp:Button id="cmdAddUpdate" runat="server" Text="add/update" /><br>
</form></body></html>
