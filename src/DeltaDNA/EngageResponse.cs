/*
 * Callback type receiving a response string, a status code and an error message.
 */
namespace DeltaDNA
{
    public delegate void EngageResponse(string response, int statusCode, string error);
}
