/*
 * Static properties holding role-review values that are shared by the whole application rather
 * than by each request.
 */
using RalmeZa.Web.Models;
using System.Collections.Generic;
using System.Web;

namespace RalmeZa.Web.Models
{
    public static class RoleReviewExtensions
    {
        public static string RoleReview { get; set; }
        public static IEnumerable<string> RoleManagerAction { get; set; }
        public static IEnumerable<string> UserRoles { get; set; }

    }
}
