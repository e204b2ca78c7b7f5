<%@ Application Codebehind="Global.asax.cs" Inherits="ChatSystem.MvcApplication" Language="C#" %>
