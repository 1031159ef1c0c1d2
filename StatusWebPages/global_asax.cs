namespace ASP
{
    // The class ASP.NET generates for Global.asax; the precompiled pages cast the application
    // instance to it.
    public class global_asax : StatusWebWebsite.MvcApplication
    {
    }
}
