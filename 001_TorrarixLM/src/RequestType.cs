/*
 * Request kinds with implicit values 0 to 2; default(RequestType) is generateCapabilityRequest.
 */
namespace Torrarix.LM
{
    public enum RequestType
    {
        generateCapabilityRequest,
        processCapabilityResponse,
        sendCapabilityRequest
    }
}
