<%@ Application Codebehind="Global.asax.cs" Inherits="RalmeZa.Web.MvcApplication" Language="C#" %>
