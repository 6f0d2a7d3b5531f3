<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.fTable" %>
<html><head><title>eMis</title></head><body><h3><asp:Literal id="liTitle" runat="server" /></h3>
<form id="Form1" method="post" enctype="multipart/form-data" runat="server">
<asp:Label id="lblWelcome" runat="server" /> <asp:LinkButton id="lbLogin" runat="server">login</asp:LinkButton> <asp:LinkButton id="lbExit" runat="server">exit</asp:LinkButton><br>
<asp:CheckBoxList id="clstVColumn" runat="server" RepeatDirection="Horizontal" RepeatColumns="10" />
<asp:DropDownList id="ddlFColumn" runat="server" AutoPostBack="True" /> <asp:DropDownList id="ddlFormula" runat="server" />
<asp:TextBox id="txtFValue" runat="server" /> <asp:DropDownList id="ddlFValue" runat="server" /> <asp:DropDownList id="ddlFMode" runat="server" AutoPostBack="True" />
<asp:Button id="cmdAddFilter" runat="server" Text="add filter" /><br>
<asp:ListBox id="lstFilter" runat="server" Rows="3" /> <asp:Button id="cmdDeleteFilter" runat="server" Text="delete filter" /><br>
<asp:Label id="Label1" runat="server">max records</asp:Label> <asp:DropDownList id="ddlMaxRecords" runat="server" AutoPostBack="True" />
<asp:Label id="Label2" runat="server">page size</asp:Label> <asp:DropDownList id="ddlPageSize" runat="server" AutoPostBack="True" />
<asp:Button id="cmdQuery" runat="server" Text="query" /> <asp:Button id="cmdSummary" runat="server" Text="summary" /> <asp:Button id="cmdFunction" runat="server" /><br>
<asp:DataGrid id="dgClass" runat="server" ShowHeader="False" AllowPaging="True" PageSize="10" OnPageIndexChanged="dgClass_PageIndexChanged" />
<asp:DataGrid id="dgData" runat="server" AutoGenerateColumns="True" AllowPaging="True" AllowSorting="True"
 OnItemDataBound="dgData_ItemDataBound" OnItemCommand="dgData_ItemCommand" OnEditCommand="dgData_Edit" OnUpdateCommand="dgData_Update"
 OnCancelCommand="dgData_Cancel" OnDeleteCommand="dgData_Delete" OnPageIndexChanged="dgData_PageIndexChanged" OnSortCommand="dgData_Sort">
<Columns>
<asp:TemplateColumn><ItemTemplate> <asp:CheckBox id="cbSelect" runat="server" /> </ItemTemplate></asp:TemplateColumn>
<asp:EditCommandColumn EditText="edit" UpdateText="update" CancelText="cancel" />
<asp:ButtonColumn Text="delete" CommandName="Delete" />
<asp:TemplateColumn><ItemTemplate> <asp:DropDownList id="ddlFile" runat="server" /> <asp:LinkButton runat="server" CommandName="Open File">open file</asp:LinkButton> <asp:LinkButton runat="server" CommandName="Delete File">delete file</asp:LinkButton> </ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate> <asp:HyperLink runat="server">execute</asp:HyperLink> </ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate> <asp:Label runat="server" /> </ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate> <asp:HyperLink runat="server">refer</asp:HyperLink> </ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate> <asp:HyperLink runat="server">contact</asp:HyperLink> </ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<asp:Label id="lblSort" runat="server" />
<asp:DropDownList id="ddlRTable" runat="server" /> <asp:Button id="cmdApply" runat="server" Text="apply" /> <asp:Button id="cmdInsert" runat="server" Text="insert" /><br>
<asp:DropDownList id="ddlUColumn" runat="server" AutoPostBack="True" /> <asp:TextBox id="txtUValue" runat="server" /> <asp:DropDownList id="ddlUValue" runat="server" />
<asp:DropDownList id="ddlUMode" runat="server" AutoPostBack="True" /> <asp:Button id="cmdUpdate" runat="server" Text="update" />
<asp:Button id="cmdDelete" runat="server" Text="delete" /> <asp:Button id="cmdCopy" runat="server" Text="copy" /><br>
<input id="iFile" type="file" runat="server" /> <asp:Button id="cmdUpload" runat="server" Text="upload" />
<asp:Button id="cmdSelectAll" runat="server" Text="select all" /> <asp:Button id="cmdUnselectAll" runat="server" Text="unselect all" />
</form></body></html>
