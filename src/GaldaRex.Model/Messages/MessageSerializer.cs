namespace GaldaRex.Model.Messages
{
    public class MessageSerializer
    {
    }
}
