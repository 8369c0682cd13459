/*
 * Marker attribute that lets an action or controller bypass the UI version check.
 */
namespace DalroTo.BriteLio.Service.Attribute.Filter
{
    using System;

    public class AllowAnyVersionAttribute : Attribute
    {
    }
}
