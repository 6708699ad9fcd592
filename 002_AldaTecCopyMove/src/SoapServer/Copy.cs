namespace AldaTec.CopyMove.SoapServer 
{
}
