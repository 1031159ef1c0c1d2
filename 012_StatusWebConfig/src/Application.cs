namespace StatusWebConfig
{
    public partial class Application : System.Windows.Application
    {
    }
}
