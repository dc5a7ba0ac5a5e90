<%@ Application Codebehind="Global.asax.cs" Inherits="NormeRia.MvcApplication" Language="C#" %>
