/*
 * A notification for one user: its kind, when it was created, and whether it has been read.
 */
namespace RalmeZa.Domain.Entities
{
    using System;

    public class ChatNotification
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public bool isRead { get; set; }
        public NotificationType Type { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
