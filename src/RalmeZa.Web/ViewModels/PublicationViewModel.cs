namespace RalmeZa.Web.ViewModels
{
    using System.ComponentModel.DataAnnotations;
    using RalmeZa.Domain.Entities;
    using RalmeZa.Web.Models;

    public enum Importance
    {
        VeryWeak,
        Weak,
        Medium,
        High,
        VeryHigh,
        ExtremelyHigh
    }
}
