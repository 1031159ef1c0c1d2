// Stand-in for Microsoft.Owin.Host.SystemWeb's (Katana's) application builder: the IAppBuilder that the
// Startup class configures. It keeps the middleware in order and builds them, last first, into one OWIN
// application, converting each "next" to the type a middleware takes (the signature conversions that
// Microsoft.Owin registers, or a middleware object's Invoke method).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    /// <summary>
    /// Build wraps the middleware around a 404 end, so the first one Use added runs outermost; a
    /// middleware type is built with its first constructor taking one more parameter than its
    /// arguments. Builders made by New share Properties and the conversion list, so a conversion
    /// registered through either one reaches both.
    /// </summary>
    internal sealed class AppBuilder : IAppBuilder
    {
        // Set in the environment by the end of every pipeline: nothing handled the request.
        internal const string NotFoundKey = "host.stub.NotFound";

        private readonly List<Tuple<object, object[]>> _middleware = new List<Tuple<object, object[]>>();
        private readonly List<Delegate> _conversions;

        public IDictionary<string, object> Properties { get; }

        public AppBuilder() : this(new Dictionary<string, object>(StringComparer.Ordinal), new List<Delegate>())
        {
            Properties["builder.AddSignatureConversion"] = new Action<Delegate>(_conversions.Add);
        }

        private AppBuilder(IDictionary<string, object> properties, List<Delegate> conversions)
        {
            Properties = properties;
            _conversions = conversions;
        }

        public IAppBuilder Use(object middleware, params object[] args)
        {
            _middleware.Add(Tuple.Create(middleware, args ?? new object[0]));
            return this;
        }

        public IAppBuilder New()
        {
            return new AppBuilder(Properties, _conversions);
        }

        public object Build(Type returnType)
        {
            object app = new AppFunc(NotFound);
            for (int i = _middleware.Count - 1; i >= 0; i--)
            {
                object middleware = _middleware[i].Item1;
                object[] args = _middleware[i].Item2;
                Delegate factory = middleware as Delegate;
                if (factory != null)
                {
                    Type next = factory.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;
                    app = factory.DynamicInvoke(new[] { Convert(app, next) }.Concat(args).ToArray());
                }
                else
                {
                    var ctor = ((Type)middleware).GetConstructors().First(c => c.GetParameters().Length == args.Length + 1);
                    app = ctor.Invoke(new[] { Convert(app, ctor.GetParameters()[0].ParameterType) }.Concat(args).ToArray());
                }
            }
            return Convert(app, returnType);
        }

        private object Convert(object app, Type type)
        {
            if (type.IsInstanceOfType(app))
                return app;
            foreach (Delegate conversion in _conversions)
            {
                var invoke = conversion.GetType().GetMethod("Invoke");
                if (invoke.GetParameters()[0].ParameterType.IsInstanceOfType(app) && type.IsAssignableFrom(invoke.ReturnType))
                    return conversion.DynamicInvoke(app);
            }
            return Delegate.CreateDelegate(type, app, "Invoke");
        }

        private static Task NotFound(IDictionary<string, object> environment)
        {
            environment["owin.ResponseStatusCode"] = 404;
            environment[NotFoundKey] = true;
            return Task.CompletedTask;
        }
    }
}
