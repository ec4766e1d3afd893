/*
 * Passes the factory's context through and saves it on Commit. Every service built on the same
 * unit gets that one context, so a single Commit writes what all of them have added, changed or
 * removed.
 */
namespace RalmeZa.Data.Infrastructure
{
    public class UnitOfWork : IUnitOfWork
    {
        private readonly IDBFactory _dbFactory;

        public UnitOfWork(IDBFactory dbFactory)
        {
            _dbFactory = dbFactory;
        }

        public RalmeZaContext DataContext
        {
            get { return _dbFactory.DataContext; }
        }

        public void Commit()
        {
            DataContext.SaveChanges();
        }
    }
}
