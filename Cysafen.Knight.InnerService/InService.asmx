<%@ WebService Language="C#" CodeBehind="src/InService.cs" Class="Cysafen.Knight.InnerService.InService" %>
