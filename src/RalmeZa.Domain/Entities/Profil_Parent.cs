/*
 * An entity with only a key, which the context exposes as Profils.
 */
namespace RalmeZa.Domain.Entities
{
    public class Profil_Parent
    {
        public int Id { get; set; }
    }
}
