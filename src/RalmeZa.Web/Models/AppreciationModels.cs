namespace RalmeZa.Web.Models
{
    // a like of a publication
    public class AppreciationModel
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int PublicationId { get; set; }
    }

    // how many publications with this tag the user liked
    public class AppreciationTagCountModel
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int TagId { get; set; }
        public int Count { get; set; }
    }
}
