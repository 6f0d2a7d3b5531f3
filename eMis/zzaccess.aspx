<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.zzAccess" %>
<html><head><title>eMis</title></head><body><h3><asp:Literal runat="server">access</asp:Literal></h3>
<form id="Form1" method="post" runat="server">
<asp:Label id="Label1" runat="server">scope</asp:Label> <asp:DropDownList id="ddlScope" runat="server" AutoPostBack="True" />
<asp:Label id="Label2" runat="server">permission</asp:Label> <asp:DropDownList id="ddlPermission" runat="server" AutoPostBack="True" /><br>
<asp:Label id="Label3" runat="server">table</asp:Label>
<asp:CheckBoxList id="clstTable" runat="server" RepeatDirection="Horizontal" RepeatColumns="6" />
<asp:Button id="cmdApply" runat="server" Text="apply" /> <asp:Button id="cmdSelectAll" runat="server" Text="select all" /> <asp:Button id="cmdUnselectAll" runat="server" Text="unselect all" />
</form></body></html>
