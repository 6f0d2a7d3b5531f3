<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.fTableBook" %>
<html><head><title>eMis</title></head><body><h3><asp:Literal id="liTitle" runat="server" /></h3>
<form id="Form1" method="post" runat="server">
<asp:Label id="Label3" runat="server">year</asp:Label> <asp:DropDownList id="ddlYY" runat="server" />
<asp:Label id="Label4" runat="server">month</asp:Label> <asp:DropDownList id="ddlMM" runat="server" AutoPostBack="True" />
<asp:Label id="Label5" runat="server">day</asp:Label> <asp:DropDownList id="ddlDD" runat="server" /><br>
<asp:DropDownList id="ddlFColumn" runat="server" AutoPostBack="True" /> <asp:DropDownList id="ddlFormula" runat="server" />
<asp:TextBox id="txtFValue" runat="server" /> <asp:DropDownList id="ddlFValue" runat="server" /> <asp:DropDownList id="ddlFMode" runat="server" AutoPostBack="True" />
<asp:Button id="cmdAddFilter" runat="server" Text="add filter" /><br>
<asp:ListBox id="lstFilter" runat="server" Rows="3" /> <asp:Button id="cmdDeleteFilter" runat="server" Text="delete filter" /><br>
<asp:Label id="Label1" runat="server">max records</asp:Label> <asp:DropDownList id="ddlMaxRecords" runat="server" />
<asp:Label id="Label2" runat="server">page size</asp:Label> <asp:DropDownList id="ddlPageSize" runat="server" />
<asp:Button id="cmdQuery" runat="server" Text="query" /> <asp:Button id="cmdAddUpdate" runat="server" Text="add/update" /><br>
<asp:DataGrid id="dgData" runat="server" AutoGenerateColumns="True" AllowPaging="True" OnPageIndexChanged="dgData_PageIndexChanged" />
<asp:Label id="lblSort" runat="server" />
</form></body></html>
