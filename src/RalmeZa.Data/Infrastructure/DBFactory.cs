/*
 * Holds the RalmeZaContext it is given and hands out that same instance on every read.
 */
namespace RalmeZa.Data.Infrastructure
{
    public class DBFactory : IDBFactory
    {
        public DBFactory(RalmeZaContext context)
        {
            DataContext = context;
        }

        public RalmeZaContext DataContext { get; private set; }
    }
}
