/*
 * Which signal edges a device input reacts to, and the kinds of payment method.
 */
namespace GaldaRex.Model
{
    public enum DeviceFlankDetectionEnum
    {
        Falling,
        Rising,
        FallingAndRising
    }

    public enum PaymentMethodEnum
    {
        Undefined,
        Card,
        CreditCard,
        Device,
        Pinpas
    }
}
