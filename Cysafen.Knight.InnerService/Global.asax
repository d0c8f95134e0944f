<%@ Application Codebehind="src/Global.asax.cs" Inherits="Cysafen.Knight.InnerService.Global" Language="C#" %>
