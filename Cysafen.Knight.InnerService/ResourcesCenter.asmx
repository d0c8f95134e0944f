<%@ WebService Language="C#" CodeBehind="src/ResourcesCenter.asmx.cs" Class="Cysafen.Knight.InnerService.ResourcesCenter" %>
