<%@ Application Codebehind="Global.asax.cs" Inherits="VetWebApi.WebApiApplication" Language="C#" %>
