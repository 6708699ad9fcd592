<%@ WebHandler Language="C#" Class="AldaTec.CopyMove.ZipFileHandler, AldaTec.CopyMove" %>
