namespace RalmeZa.Domain.Entities
{
    // what a chat notification tells its user of
    public enum NotificationType
    {
        Message,
        Thread,
        File
    }
}
