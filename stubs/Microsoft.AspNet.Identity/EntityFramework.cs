// Stand-in for Microsoft.AspNet.Identity.EntityFramework: users kept through EF in the table AspNetUsers of the
// application's IdentityDbContext.
namespace Microsoft.AspNet.Identity.EntityFramework
{
    using System.Data.Entity;
    using System.Linq;

    public class IdentityUser<TKey>
    {
        public TKey Id { get; set; }
        public string UserName { get; set; }
        public virtual string PasswordHash { get; set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : class
    {
        public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        public virtual IDbSet<TUser> Users { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Only the users table is mapped here, whereas the public IdentityDbContext also maps
            // roles, user roles, claims and logins to their own AspNet tables.
            modelBuilder.Entity<TUser>().ToTable("AspNetUsers");
        }
    }

    public class UserStore<TUser, TKey> : IUserStore<TUser, TKey> where TUser : IdentityUser<TKey>
    {
        private readonly DbContext _context;

        public UserStore(DbContext context)
        {
            _context = context;
        }

        public TUser FindById(TKey userId)
        {
            return _context.Set<TUser>().Find(userId);
        }

        public TUser FindByName(string userName)
        {
            return _context.Set<TUser>().FirstOrDefault(u => u.UserName == userName);
        }

        public void Create(TUser user)
        {
            _context.Set<TUser>().Add(user);
            _context.SaveChanges();
        }

        public void Dispose()
        {
        }
    }
}
