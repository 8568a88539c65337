/*
 * Acknowledge and negative-acknowledge bytes, valued as the ASCII ACK and NAK codes.
 */
namespace GaldaRex.Model.Common
{
    public enum Signals : byte
    {
        Ack = 0x06,
        Nak = 0x15
    }
}
