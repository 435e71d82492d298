/*
 * Event type whose subscribers receive an ActivationArgs payload.
 */
using ActivationPayload;
using Devart.Shell;

namespace EventAggregation
{
    internal class ActivationEvent: CompositePresentationEvent<ActivationArgs>
    {
    }
}
