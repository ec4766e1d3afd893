/*
 * Adds to the generic tag service a lookup by name that returns the first tag with that name, or
 * null when no tag has it.
 */
namespace RalmeZa.Service
{
    using System.Linq;
    using RalmeZa.Data.Infrastructure;
    using RalmeZa.Domain.Entities;

    public class ServiceTag : Service<Tag>, IServiceTag
    {
        public ServiceTag(IUnitOfWork uow) : base(uow)
        {
        }

        public Tag GetByName(string name)
        {
            return DataContext.Tags.FirstOrDefault(t => t.Name == name);
        }
    }
}
