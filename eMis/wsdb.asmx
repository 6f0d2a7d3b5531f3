<%@ WebService Language="c#" Class="eMis.wsDB" %>
