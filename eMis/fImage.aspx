<%@ Page language="c#" AutoEventWireup="false" Inherits="eMis.fImage" %>
