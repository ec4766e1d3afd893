/*
 * Exposes a RalmeZaContext, which UnitOfWork reads through this contract on each access.
 */
namespace RalmeZa.Data.Infrastructure
{
    public interface IDBFactory
    {
        RalmeZaContext DataContext { get; }
    }
}
