/*
 * A named tag on publications; ToString gives its Name, so a tag prints as its name.
 */
namespace RalmeZa.Domain.Entities
{
    public class Tag
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
