<%@ WebService Language="C#" CodeBehind="src/WebServerCtrl.asmx.cs" Class="Cysafen.Knight.InnerService.WebServerManager" %>
