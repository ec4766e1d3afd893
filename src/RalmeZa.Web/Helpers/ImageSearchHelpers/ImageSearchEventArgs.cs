/*
 * An event argument type that carries no data beyond EventArgs.
 */
namespace RalmeZa.Web.Helpers.ImageSearchHelpers
{
    using System;

    public class ImageSearchEventArgs : EventArgs
    {
    }
}
