<%@ WebService Language="C#" CodeBehind="src/SecService.cs" Class="Cysafen.Knight.InnerService.SecService" %>
