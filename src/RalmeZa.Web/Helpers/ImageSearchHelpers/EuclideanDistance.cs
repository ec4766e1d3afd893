/*
 * Straight-line distance between two vectors; Zip stops at the shorter one, so extra entries are
 * ignored.
 */
namespace RalmeZa.Web.Helpers.ImageSearchHelpers
{
    using System;
    using System.Linq;

    public class EuclideanDistance : IDistance
    {
        public double Run(double[] array1, double[] array2)
        {
            return Math.Sqrt(array1.Zip(array2, (a, b) => (a - b) * (a - b)).Sum());
        }
    }
}
