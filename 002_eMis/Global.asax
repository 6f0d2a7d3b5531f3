<%@ Application Inherits="eMis.Global" %>
