/*
 * Declares an empty marker attribute that may be placed on any kind of code element.
 */
namespace StatusWebWebsite.App_Code
{
    using System;

    [AttributeUsage(System.AttributeTargets.All)]
    public class NotImplemented : System.Attribute
    {
        public NotImplemented()
        {
        }
    }
}
