<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.fTableSum" %>
<html><head><title>eMis</title></head><body><h3><asp:Literal id="liTitle" runat="server">summary</asp:Literal></h3>
<form id="Form1" method="post" runat="server">
<asp:CheckBoxList id="clstVColumn" runat="server" RepeatDirection="Horizontal" RepeatColumns="10" />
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
