/*
 * Delegate type for handlers that receive image-search updates as ImageSearchEventArgs.
 */
namespace RalmeZa.Web.Helpers.ImageSearchHelpers
{
    public delegate void OnUpdateProgress(object sender, ImageSearchEventArgs eventArgs);
}
