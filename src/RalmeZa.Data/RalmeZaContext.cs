/*
 * Maps the domain entities for Entity Framework 6 on the database named by the RalmeZaDB
 * connection string. The static constructor runs once, before any instance exists, and turns off
 * database initialisation, so EF neither creates nor checks the schema and the tables must already
 * exist. The model builder adds only the publication–tag link.
 */
namespace RalmeZa.Data
{
    using System.Data.Entity;
    using RalmeZa.Domain.Entities;

    public class RalmeZaContext : DbContext
    {
        static RalmeZaContext()
        {
            // the tables come from schema.sql
            Database.SetInitializer<RalmeZaContext>(null);
        }

        /// <summary>
        /// The "name=" form requires a RalmeZaDB entry in the config file; EF throws when it is
        /// missing instead of falling back to a database chosen by convention.
        /// </summary>
        public RalmeZaContext() : base("name=RalmeZaDB")
        {
        }

        public DbSet<Publication> Publications { get; set; }
        public DbSet<Tag> Tags { get; set; }
        public DbSet<PubImage> PubImages { get; set; }
        public DbSet<Commentaire> Commentaires { get; set; }
        public DbSet<ChatThread> ChatThreads { get; set; }
        public DbSet<Message> Messages { get; set; }
        public DbSet<ChatNotification> ChatNotifications { get; set; }
        public DbSet<Profil_Parent> Profils { get; set; }

        /// <summary>
        /// WithMany() with no argument makes the many-to-many link one-way, so Tag has no
        /// collection of publications and EF keeps the pairs in a join table named by its
        /// conventions.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // a tag belongs to many publications; only the publication knows its tags
            modelBuilder.Entity<Publication>().HasMany(p => p.Tags).WithMany();
        }
    }
}
