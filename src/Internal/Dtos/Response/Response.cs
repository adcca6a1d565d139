namespace Calrora.Internal.Dtos.Response
{
}
