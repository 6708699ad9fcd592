<%@ WebService Language="C#" Class="AldaTec.CopyMove.SoapServer.CopyMoveService, AldaTec.CopyMove" %>
