/*
 * Contract for a distance measure that compares two double arrays and returns a double.
 */
namespace RalmeZa.Web.Helpers.ImageSearchHelpers
{
    public interface IDistance
    {
        double Run(double[] array1, double[] array2);
    }
}
