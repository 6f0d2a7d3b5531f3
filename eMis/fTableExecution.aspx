<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.fTableExecution" %>
<html><head><title>eMis</title></head><body><h3><asp:Literal id="liTitle" runat="server">application</asp:Literal></h3>
<form id="Form1" method="post" runat="server"></form></body></html>
