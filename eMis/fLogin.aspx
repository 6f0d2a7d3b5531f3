<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.fLogin" %>
<html><head><title>eMis</title></head><body><h3><asp:Literal id="liTitle" runat="server">login</asp:Literal></h3>
<form id="Form1" method="post" runat="server">
<asp:Label id="Label1" runat="server">company</asp:Label> <asp:TextBox id="txtC" runat="server" /><br>
<asp:Label id="Label2" runat="server">e-mail</asp:Label> <asp:TextBox id="txtE" runat="server" /><br>
<asp:Label id="Label3" runat="server">password</asp:Label> <asp:TextBox id="txtPWD" runat="server" TextMode="Password" /><br>
<asp:Button id="cmdLogin" runat="server" Text="login" /> <asp:Button id="cmdRegister" runat="server" Text="register" />
</form></body></html>
