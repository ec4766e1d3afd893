/*
 * Adds to the generic service a lookup of a tag by its name.
 */
namespace RalmeZa.Service
{
    using RalmeZa.Domain.Entities;

    public interface IServiceTag : IService<Tag>
    {
        Tag GetByName(string name);
    }
}
