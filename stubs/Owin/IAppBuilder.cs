// Stand-in for Owin.dll (the Owin package, OWIN 1.0): the IAppBuilder interface that the site's Startup,
// Microsoft.Owin and SignalR.Core call. Version 1.0.0.0 is the one they reference.
using System;
using System.Collections.Generic;
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object middleware, params object[] args);

        object Build(Type returnType);

        IAppBuilder New();
    }
}
