<%@ WebService Language="C#" Class="ObleDor.TVWebService" %>
