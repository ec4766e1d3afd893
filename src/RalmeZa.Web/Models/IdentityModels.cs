/*
 * An Identity user keyed by int, and the EF context for the Identity and like tables on the
 * RalmeZaDB connection. Like RalmeZaContext it turns database initialisation off, so the tables
 * must already exist.
 */
namespace RalmeZa.Web.Models
{
    using System.Data.Entity;
    using System.Web.Script.Serialization;
    using Microsoft.AspNet.Identity.EntityFramework;

    public class ApplicationUser : IdentityUser<int>
    {
        // the hash stays out of the JSON of each answer that carries a user
        [ScriptIgnore]
        public override string PasswordHash
        {
            // Both accessors pass straight to the base property, so storage and Identity work as
            // they would without the override.
            get { return base.PasswordHash; }
            set { base.PasswordHash = value; }
        }
    }

    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        static ApplicationDbContext()
        {
            // the tables come from RalmeZa.Data's schema.sql
            Database.SetInitializer<ApplicationDbContext>(null);
        }

        /// <summary>
        /// The RalmeZaDB connection string must be in the config file, or EF throws.
        /// </summary>
        public ApplicationDbContext() : base("name=RalmeZaDB")
        {
        }

        /// <summary>
        /// The like rows that ServiceLike queries with raw SQL.
        /// </summary>
        public DbSet<AppreciationModel> AppreciationModels { get; set; }
        public DbSet<AppreciationTagCountModel> AppreciationTagCountModels { get; set; }

        public static ApplicationDbContext Create()
        {
            return new ApplicationDbContext();
        }
    }
}
