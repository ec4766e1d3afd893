/*
 * A chat between two users, stored as their two ids with the date it began.
 */
namespace RalmeZa.Domain.Entities
{
    using System;

    public class ChatThread
    {
        public int Id { get; set; }
        public int User1Id { get; set; }
        public int User2Id { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
