<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.fTableSurveyResult" %>
<html><head><title>eMis</title></head><body><h3><asp:Literal id="liTitle" runat="server" /></h3>
<form id="Form1" method="post" runat="server">
<asp:Label id="Label1" runat="server">survey</asp:Label> <asp:DropDownList id="ddlSurvey" runat="server" AutoPostBack="True" />
<asp:Button id="cmdQuery" runat="server" Text="query" /> <asp:Button id="cmdQueryQuestion" runat="server" Text="query question" />
<asp:Button id="cmdAddUpdate" runat="server" Text="add/update" /><br>
<asp:CheckBoxList id="clstClass" runat="server" RepeatDirection="Horizontal" /><br>
</form></body></html>
