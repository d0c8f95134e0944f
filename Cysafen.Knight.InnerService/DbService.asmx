<%@ WebService Language="C#" CodeBehind="src/DbService.asmx.cs" Class="Cysafen.Knight.InnerService.DbService" %>
