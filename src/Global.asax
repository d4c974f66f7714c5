<%@ Application Codebehind="Global.asax.cs" Inherits="WSReport.Web.Global" Language="C#" %>
