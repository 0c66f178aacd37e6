<%@ Application Codebehind="Global.asax.cs" Inherits="ActiveDirectoryLogin.MvcApplication" Language="C#" %>
