/*
 * Pairs a context to work on with a Commit that saves the changes pending on it.
 */
namespace RalmeZa.Data.Infrastructure
{
    public interface IUnitOfWork
    {
        RalmeZaContext DataContext { get; }
        void Commit();
    }
}
