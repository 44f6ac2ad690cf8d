<%@ WebService Language="C#" Class="ObleDor.Service1" %>
